/*
 * Keeps numbers in memory only in encoded form. Each Secure* struct wraps an InternalValue4 or
 * InternalValue8 whose bits are XORed with a fixed constant and then have each pair of
 * neighbouring bytes swapped. Writes go through the constructor, SetValue or the implicit
 * conversion from the plain type; each stores the raw bits and encodes them at once. Reads copy
 * the wrapper, decode the copy and return it, so the stored field is never left decoded. Integer
 * and floating-point types share one wrapper per size because explicit layout overlays both views
 * on the same bytes, and encoding always runs on the integer view.
 */
using System;
using System.Runtime.InteropServices;

namespace DalviVan.SecureTypes
{
	/// <summary>
	/// Both fields sit at offset 0, so writing the float view changes the int view bit for bit.
	/// This is what lets Encode handle float values through m_internalIntValue.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	struct InternalValue4
	{
		/// <summary>
		/// Encode and Decode use this same constant, so the two directions always agree.
		/// </summary>
		public const int XOR_MAGIC = 1704967341;

		[FieldOffset(0)]
        public int m_internalIntValue;
		[FieldOffset(0)]
        public float m_internalFloatValue;

		/// <summary>
		/// A struct constructor must assign every field. Because both fields share storage, the
		/// other view is zeroed first and the real value is written last; the reverse order would
		/// wipe the value.
		/// </summary>
		public InternalValue4(int value)
		{
			this.m_internalFloatValue = 0.0f;
			this.m_internalIntValue = value;
		}

		public InternalValue4(float value)
		{
			this.m_internalIntValue = 0;
			this.m_internalFloatValue = value;
		}

		public void SetValue(int value)
		{
			this.m_internalIntValue = value;
		}

		public void SetValue(float value)
		{
			this.m_internalFloatValue = value;
		}

		/// <summary>
		/// Exchanges the all-zero code with the code of 0, so never-encoded zero bits decode to 0.
		/// </summary>
		private static int SwapZeroCode(int value)
		{
			int zeroCode = (int)((XOR_MAGIC & 0xFF00FF00L) >> 8) | ((XOR_MAGIC & 0x00FF00FF) << 8);
			return value == 0 ? zeroCode : (value == zeroCode ? 0 : value);
		}

		public void Encode()
		{
			// XOR first, then swap bytes 0 and 1 and bytes 2 and 3, so 0x11223344 becomes
			// 0x22114433 after the swap. The mask is a long, so the half being shifted down is a
			// non-negative value and no sign bit is copied into the top byte.
			this.m_internalIntValue = this.m_internalIntValue ^ XOR_MAGIC;
			this.m_internalIntValue = (int)((this.m_internalIntValue & 0xFF00FF00L) >> 8) | ((this.m_internalIntValue & 0x00FF00FF) << 8);
			this.m_internalIntValue = SwapZeroCode(this.m_internalIntValue);
		}

		public void Decode()
		{
			// Each step undoes itself, since swapping twice or XORing twice restores the input, so
			// Decode runs the steps in the reverse order of Encode.
			this.m_internalIntValue = SwapZeroCode(this.m_internalIntValue);
			this.m_internalIntValue = (int)((this.m_internalIntValue & 0xFF00FF00L) >> 8) | ((this.m_internalIntValue & 0x00FF00FF) << 8);
			this.m_internalIntValue = this.m_internalIntValue ^ XOR_MAGIC;
		}
	}

	/// <summary>
	/// The 8-byte counterpart of InternalValue4: long and double overlay the same bytes, and the
	/// encoding swaps the bytes within each of the four 16-bit lanes.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	struct InternalValue8
	{
		public const long XOR_MAGIC = 7322778974013880662;

		[FieldOffset(0)]
        public long m_internalLongValue;
		[FieldOffset(0)]
        public double m_internalDoubleValue;

		public InternalValue8(long value)
		{
			// Same ordering as InternalValue4: zero the other view first, then write the value.
			this.m_internalDoubleValue = 0.0d;
			this.m_internalLongValue = value;
		}

		public InternalValue8(double value)
		{
			this.m_internalLongValue = 0;
			this.m_internalDoubleValue = value;
		}

		public void SetValue(long value)
		{
			this.m_internalLongValue = value;
		}

		public void SetValue(double value)
		{
			this.m_internalDoubleValue = value;
		}

		/// <summary>
		/// Exchanges the all-zero code with the code of 0, so never-encoded zero bits decode to 0.
		/// </summary>
		private static long SwapZeroCode(long value)
		{
			long zeroCode = (long)((ulong)(XOR_MAGIC & unchecked((long)0xFF00FF00FF00FF00L)) >> 8) | ((XOR_MAGIC & 0x00FF00FF00FF00FF) << 8);
			return value == 0 ? zeroCode : (value == zeroCode ? 0 : value);
		}

		public void Encode()
		{
			this.m_internalLongValue ^= XOR_MAGIC;
			// 0xFF00FF00FF00FF00 is above long.MaxValue, so it needs unchecked to become a long.
			// The masked value is shifted as ulong so that zeros, not sign bits, fill from the
			// left.
			this.m_internalLongValue = (long)((ulong)(this.m_internalLongValue & unchecked((long)0xFF00FF00FF00FF00L)) >> 8) | ((this.m_internalLongValue & 0x00FF00FF00FF00FF) << 8);
			this.m_internalLongValue = SwapZeroCode(this.m_internalLongValue);
		}

		public void Decode()
		{
			// Exchange the zero code, swap, then XOR, reversing the order of Encode.
			this.m_internalLongValue = SwapZeroCode(this.m_internalLongValue);
			this.m_internalLongValue = (long)((ulong)(this.m_internalLongValue & unchecked((long)0xFF00FF00FF00FF00L)) >> 8) | ((this.m_internalLongValue & 0x00FF00FF00FF00FF) << 8);
			this.m_internalLongValue ^= XOR_MAGIC;
		}
	}

	/// <summary>
	/// DalviVan.SecureTypes.SecureInt
	/// represents an int that's safe to use in memory. it's
	/// encoded at runtime to prevent memory sniffers to sniff
	/// and modify it.
	/// </summary>
	public struct SecureInt
	{
		/// <summary>
		/// Holds encoded bits. Only the constructor and SetValue write this field, and both encode
		/// at once. A field left at default(SecureInt) holds zero bits that were never encoded, and
		/// GetValue decodes them to 0.
		/// </summary>
		InternalValue4 m_internalValue;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DalviVan.SecureTypes.SecureInt"/> struct.
		/// </summary>
		/// <param name="value">
		/// <see cref="System.Int32"/>
		/// </param>
		public SecureInt(int value)
		{
			// Encoding a local and then assigning it means the field never holds the plain value.
			InternalValue4 iv = new InternalValue4(value);
			iv.Encode();
			this.m_internalValue = iv;
		}

		/// <summary>
		/// SetValue the specified value.
		/// </summary>
		/// <param name="value">
		/// <see cref="System.Int32"/>
		/// </param>
		public void SetValue(int value)
		{
			// The value is written raw and then encoded in place. Without the Encode call,
			// GetValue would decode the plain bits into a different number.
			this.m_internalValue.SetValue(value);
			this.m_internalValue.Encode();
		}

		/// <summary>
		/// GetValue this instance.
		/// </summary>
		public int GetValue()
		{
			// Copying the struct into a local leaves the stored value encoded; only the copy is
			// decoded.
			InternalValue4 iv = this.m_internalValue;
			iv.Decode();
			return iv.m_internalIntValue;
		}

		public static implicit operator int(SecureInt v)
		{
			// Every read decodes afresh, so arithmetic on a SecureInt works on a plain int, and
			// assigning the result back re-encodes it through the conversion below.
			return v.GetValue();
		}

		public static implicit operator SecureInt(int v)
		{
			return new SecureInt(v);
		}
	}

	/// <summary>
	/// DalviVan.SecureTypes.SecureUInt
	/// represents an unsigned int thats safe to use in memory.
	/// it's encoded at runtime to prevent memory sniffers to sniff
	/// and modify it.
	/// </summary>
	public struct SecureUInt
	{
		/// <summary>
		/// Stores the uint in the shared 4-byte wrapper. In the default unchecked context the cast
		/// keeps the bits, so 4294967295 is held as -1 and read back as 4294967295.
		/// </summary>
		InternalValue4 m_internalValue;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DalviVan.SecureTypes.SecureUInt"/> struct.
		/// </summary>
		/// <param name="value">
		/// A 4-byte <see cref="System.UInt32"/>
		/// </param>
		public SecureUInt(uint value)
		{
			InternalValue4 iv = new InternalValue4((int)value);
			iv.Encode();
			this.m_internalValue = iv;
		}

		/// <summary>
		/// Sets the value of the current
		/// <see cref="DalviVan.SecureTypes.SecureUInt"/> to value
		/// </summary>
		/// <param name="value">
		/// A <see cref="System.UInt32"/>
		/// </param>
		public void SetValue(uint value)
		{
			this.m_internalValue.SetValue((int)value);
			this.m_internalValue.Encode();
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>
		/// The <see cref="System.UInt32"/>
		/// </returns>
		public uint GetValue()
		{
			InternalValue4 iv = this.m_internalValue;
			iv.Decode();
			// The cast back to uint restores the original bit pattern.
			return (uint)iv.m_internalIntValue;
		}

		/// <summary>
		/// Converts a <see cref="DalviVan.SecureTypes.SecureUInt"/> to
		/// a System.UInt32
		/// </summary>
		/// <param name='v'>
		/// a <see cref="DalviVan.SecureTypes.SecureUInt"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator uint(SecureUInt v)
		{
			return v.GetValue();
		}

		/// <summary>
		/// Converts a <see cref="System.UInt32"/> to a
		/// <see cref="DalviVan.SecureTypes.SecureUInt"/>
		/// </summary>
		/// <param name='v'>
		/// a <see cref="System.UInt32"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator SecureUInt(uint v)
		{
			return new SecureUInt(v);
		}
	}

	/// <summary>
	/// DalviVan.SecureTypes.SecureLong
	/// represents a 8-byte long integer that's safe to use 
	/// in memory. it's encoded at runtime to prevent memory 
	/// sniffers to sniff and modify it.
	/// </summary>
	public struct SecureLong
	{
		/// <summary>
		/// Same pattern as SecureInt, applied to the 8-byte wrapper.
		/// </summary>
		InternalValue8 m_internalValue;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DalviVan.SecureTypes.SecureLong"/> struct.
		/// </summary>
		/// <param name="value">
		/// A 8-byte <see cref="System.Int64"/>
		/// </param>
		public SecureLong(long value)
		{
			InternalValue8 iv = new InternalValue8(value);
			iv.Encode();
			this.m_internalValue = iv;
		}

		/// <summary>
		/// Sets the value of the current
		/// <see cref="DalviVan.SecureTypes.SecureLong"/> to value
		/// </summary>
		/// <param name="value">
		/// A <see cref="System.Int64"/>
		/// </param>
		public void SetValue(long value)
		{
			this.m_internalValue.SetValue(value);
			// Written raw, then encoded in place, as in SecureInt.SetValue.
			this.m_internalValue.Encode();
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>
		/// The <see cref="System.Int64"/>
		/// </returns>
		public long GetValue()
		{
			// Decodes a copy, so the stored field stays encoded.
			InternalValue8 iv = this.m_internalValue;
			iv.Decode();
			return iv.m_internalLongValue;
		}

		/// <summary>
		/// Converts a <see cref="DalviVan.SecureTypes.SecureLong"/> to
		/// a System.Int64
		/// </summary>
		/// <param name='v'>
		/// a <see cref="DalviVan.SecureTypes.SecureLong"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator long(SecureLong v)
		{
			return v.GetValue();
		}

		/// <summary>
		/// Converts a <see cref="System.Int64"/> to a
		/// <see cref="DalviVan.SecureTypes.SecureLong"/>
		/// </summary>
		/// <param name='v'>
		/// a <see cref="System.Int64"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator SecureLong(long v)
		{
			return new SecureLong(v);
		}
	}

	/// <summary>
	/// DalviVan.SecureTypes.SecureULong
	/// represents a 8-byte unsigned long integer that's safe 
	/// to use in memory. it's encoded at runtime to prevent 
	/// memory sniffers to sniff and modify it.
	/// </summary>
	public struct SecureULong
	{
		/// <summary>
		/// Reuses the long wrapper through a bit-preserving cast, as SecureUInt does with int.
		/// </summary>
		InternalValue8 m_internalValue;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DalviVan.SecureTypes.SecureULong"/> struct.
		/// </summary>
		/// <param name="value">
		/// A 8-byte <see cref="System.UInt64"/>
		/// </param>
		public SecureULong(ulong value)
		{
			InternalValue8 iv = new InternalValue8((long)value);
			iv.Encode();
			this.m_internalValue = iv;
		}

		/// <summary>
		/// Sets the value of the current
		/// <see cref="DalviVan.SecureTypes.SecureULong"/> to value
		/// </summary>
		/// <param name="value">
		/// A <see cref="System.UInt64"/>
		/// </param>
		public void SetValue(ulong value)
		{
			this.m_internalValue.SetValue((long)value);
			this.m_internalValue.Encode();
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>
		/// The <see cref="System.UInt64"/>
		/// </returns>
		public ulong GetValue()
		{
			InternalValue8 iv = this.m_internalValue;
			iv.Decode();
			// The cast back to ulong restores the original bits, so values above long.MaxValue
			// survive the round trip.
			return (ulong)iv.m_internalLongValue;
		}

		/// <summary>
		/// Converts a <see cref="DalviVan.SecureTypes.SecureULong"/> to
		/// a System.UInt64
		/// </summary>
		/// <param name='v'>
		/// a <see cref="DalviVan.SecureTypes.SecureULong"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator ulong(SecureULong v)
		{
			return v.GetValue();
		}

		/// <summary>
		/// Converts a <see cref="System.UInt64"/> to a
		/// <see cref="DalviVan.SecureTypes.SecureULong"/>
		/// </summary>
		/// <param name='v'>
		/// a <see cref="System.UInt64"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator SecureULong(ulong v)
		{
			return new SecureULong(v);
		}
	}

	/// <summary>
	/// DalviVan.SecureTypes.SecureFloat
	/// represents a 4-byte floating point value that's safe
	/// to use in memory. it's encoded at runtime to prevent memory sniffers
	/// to sniff and modify it.
	/// </summary>
	public struct SecureFloat
	{
		/// <summary>
		/// The float is written through m_internalFloatValue but encoded through the overlaid int
		/// view, so the stored bits read as a float mean nothing until they are decoded.
		/// </summary>
		InternalValue4 m_internalValue;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DalviVan.SecureTypes.SecureFloat"/> struct.
		/// </summary>
		/// <param name="value">
		/// A 4-byte <see cref="System.Single"/>
		/// </param>
		public SecureFloat(float value)
		{
			InternalValue4 iv = new InternalValue4(value);
			iv.Encode();
			this.m_internalValue = iv;
		}

		/// <summary>
		/// Sets the value of the current
		/// <see cref="DalviVan.SecureTypes.SecureFloat"/> to value
		/// </summary>
		/// <param name="value">
		/// A <see cref="System.Single"/>
		/// </param>
		public void SetValue(float value)
		{
			this.m_internalValue.SetValue(value);
			this.m_internalValue.Encode();
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>
		/// The <see cref="System.Single"/>
		/// </returns>
		public float GetValue()
		{
			InternalValue4 iv = this.m_internalValue;
			iv.Decode();
			// After decoding restores the int bits, reading the float view of the same bytes gives
			// back the original float.
			return iv.m_internalFloatValue;
		}

		/// <summary>
		/// Converts a <see cref="DalviVan.SecureTypes.SecureFloat"/> to
		/// a System.Single
		/// </summary>
		/// <param name='v'>
		/// a <see cref="DalviVan.SecureTypes.SecureFloat"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator float(SecureFloat v)
		{
			return v.GetValue();
		}

		/// <summary>
		/// Converts a <see cref="System.Single"/> to a
		/// <see cref="DalviVan.SecureTypes.SecureFloat"/>
		/// </summary>
		/// <param name='v'>
		/// a <see cref="System.Single"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator SecureFloat(float v)
		{
			return new SecureFloat(v);
		}
	}

	/// <summary>
	/// DalviVan.SecureTypes.SecureDouble
	/// represents a 8-byte floating point value that's
	/// safe to use in memory. it's encoded at runtime to prevent memory
	/// sniffers from sniffing and modifying it.
	/// </summary>
	public struct SecureDouble
	{
		/// <summary>
		/// Same as SecureFloat on the 8-byte wrapper: encoded through the long view and read back
		/// through the double view.
		/// </summary>
		InternalValue8 m_internalValue;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="DalviVan.SecureTypes.SecureDouble"/> struct.
		/// </summary>
		/// <param name="value">
		/// A 8-byte <see cref="System.Double"/>
		/// </param>
		public SecureDouble(double value)
		{
			InternalValue8 iv = new InternalValue8(value);
			iv.Encode();
			this.m_internalValue = iv;
		}

		/// <summary>
		/// Sets the value of the current
		/// <see cref="DalviVan.SecureTypes.SecureDouble"/> to value
		/// </summary>
		/// <param name="value">
		/// A <see cref="System.Double"/>
		/// </param>
		public void SetValue(double value)
		{
			this.m_internalValue.SetValue(value);
			this.m_internalValue.Encode();
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <returns>
		/// The <see cref="System.Double"/>
		/// </returns>
		public double GetValue()
		{
			InternalValue8 iv = this.m_internalValue;
			iv.Decode();
			return iv.m_internalDoubleValue;
		}

		/// <summary>
		/// Converts a <see cref="DalviVan.SecureTypes.SecureDouble"/> to
		/// a System.Double
		/// </summary>
		/// <param name='v'>
		/// a <see cref="DalviVan.SecureTypes.SecureDouble"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator double(SecureDouble v)
		{
			return v.GetValue();
		}

		/// <summary>
		/// Converts a <see cref="System.Double"/> to a
		/// <see cref="DalviVan.SecureTypes.SecureDouble"/>
		/// </summary>
		/// <param name='v'>
		/// a <see cref="System.Double"/>
		/// </param>
		/// <returns>
		/// The operator value.
		/// </returns>
		public static implicit operator SecureDouble(double v)
		{
			return new SecureDouble(v);
		}
	}
}
