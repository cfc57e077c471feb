/*
 * Tests that each Secure numeric type keeps its value through implicit conversion, arithmetic,
 * SetValue and an explicit cast back. It also checks by reflection that a SecureInt does not store
 * its plain value.
 */
using DalviVan.SecureTypes;
using Xunit;

namespace Game.Tests
{
	public class SecureTypesTests
	{
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(-1)]
		[InlineData(0x11223344)]
		[InlineData(int.MaxValue)]
		[InlineData(int.MinValue)]
		public void IntegersKeepTheirValueThroughArithmetic(int v)
		{
			SecureInt i = v;
			i = i + 7;
			// The addition wraps like plain int, so int.MaxValue + 7 must give int.MinValue + 6.
			Assert.Equal(unchecked(v + 7), (int)i);
			i.SetValue(v);
			Assert.Equal(v, i.GetValue());

			SecureUInt u = unchecked((uint)v);
			u = u * 3u;
			Assert.Equal(unchecked((uint)v * 3u), (uint)u);

			// Even int.MinValue shifted left 20 bits is -2^51, which fits in a long.
			SecureLong l = (long)v << 20;
			l = l - 5;
			Assert.Equal(((long)v << 20) - 5, (long)l);

			SecureULong ul = unchecked((ulong)v * 0x0102030405060708UL);
			Assert.Equal(unchecked((ulong)v * 0x0102030405060708UL), (ulong)ul);
		}

		[Theory]
		[InlineData(0f)]
		[InlineData(-0.5f)]
		[InlineData(3.14159f)]
		[InlineData(1e30f)]
		[InlineData(float.NegativeInfinity)]
		public void FloatsKeepTheirValueThroughArithmetic(float v)
		{
			SecureFloat f = v;
			f = f * 2f + 1f;
			// Infinity must survive the arithmetic: negative infinity times 2 plus 1 stays
			// negative infinity.
			Assert.Equal(v * 2f + 1f, (float)f);

			SecureDouble d = (double)v / 3.0;
			d.SetValue(d + 0.25);
			Assert.Equal((double)v / 3.0 + 0.25, (double)d);
		}

		[Fact]
		public void StoredBitsAreNotThePlainValue()
		{
			object boxed = new SecureInt(12345);
			// Reads the private m_internalValue field, then its m_internalIntValue, which must
			// differ from 12345.
			object inner = boxed.GetType().GetField("m_internalValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(boxed);
			int stored = (int)inner.GetType().GetField("m_internalIntValue").GetValue(inner);
			Assert.NotEqual(12345, stored);
		}
	}
}
