// Stand-in for the Unity engine: four-component vectors and 4x4 matrices (real math).
namespace UnityEngine
{
	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		internal float this[int i]
		{
			// An index outside 0 to 3 gives w here, unlike Unity, which throws an
			// IndexOutOfRangeException.
			get { return i == 0 ? x : i == 1 ? y : i == 2 ? z : w; }
		}
	}

	/// <summary>A 4x4 matrix, rows by columns; a new one is all zeros.</summary>
	public struct Matrix4x4
	{
		float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		float this[int row, int column]
		{
			get
			{
				switch (row * 4 + column)
				{
					case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
					case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
					case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
					// Any index past 14 maps to m33, so a row or column outside 0 to 3 reads or
					// writes that element instead of throwing as Unity does; the indexer is also
					// private, unlike Unity's public one.
					case 12: return m30; case 13: return m31; case 14: return m32; default: return m33;
				}
			}
			set
			{
				switch (row * 4 + column)
				{
					case 0: m00 = value; break; case 1: m01 = value; break; case 2: m02 = value; break; case 3: m03 = value; break;
					case 4: m10 = value; break; case 5: m11 = value; break; case 6: m12 = value; break; case 7: m13 = value; break;
					case 8: m20 = value; break; case 9: m21 = value; break; case 10: m22 = value; break; case 11: m23 = value; break;
					case 12: m30 = value; break; case 13: m31 = value; break; case 14: m32 = value; break; default: m33 = value; break;
				}
			}
		}

		public void SetRow(int index, Vector4 row)
		{
			for (int c = 0; c < 4; c++)
				this[index, c] = row[c];
		}

		/// <summary>The direction transformed by the upper 3x3 part (no translation).</summary>
		public Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
						sum += a[i, k] * b[k, j];
					r[i, j] = sum;
				}
			return r;
		}

		/// <summary>The inverse by Gauss-Jordan elimination; all zeros when the matrix has none.</summary>
		public Matrix4x4 inverse
		{
			get
			{
				var m = new double[4, 8];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++)
						m[i, j] = this[i, j];
					m[i, 4 + i] = 1.0;
				}
				for (int col = 0; col < 4; col++)
				{
					int pivot = col;
					for (int r = col + 1; r < 4; r++)
						if (System.Math.Abs(m[r, col]) > System.Math.Abs(m[pivot, col]))
							pivot = r;
					if (System.Math.Abs(m[pivot, col]) < 1e-12)
						return zero;
					for (int j = 0; j < 8; j++)
					{
						double t = m[col, j];
						m[col, j] = m[pivot, j];
						m[pivot, j] = t;
					}
					double p = m[col, col];
					for (int j = 0; j < 8; j++)
						m[col, j] /= p;
					for (int r = 0; r < 4; r++)
					{
						if (r == col || m[r, col] == 0.0)
							continue;
						double f = m[r, col];
						for (int j = 0; j < 8; j++)
							m[r, j] -= f * m[col, j];
					}
				}
				var inv = new Matrix4x4();
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++)
						inv[i, j] = (float)m[i, 4 + j];
				return inv;
			}
		}
	}
}
