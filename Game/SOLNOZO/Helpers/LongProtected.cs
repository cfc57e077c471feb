/*
 * Keeps a long as four quarters, each shifted by a random offset shared by all instances; Set
 * stores them, and Get removes the offsets and sums the quarters.
 */
using System;

namespace SOLNOZO.Helpers
{
	public class LongProtected
	{
		static Random rnd = new Random();
		static ushort [] randomArr = null;
		
		ushort index;
		long [] variableArr = new long[4];
		
		public LongProtected (long val)
		{
			if(randomArr == null) {
				randomArr = new ushort[4];
				for(int i=0; i < 4; i++) {
					randomArr[i] = (ushort)rnd.Next(0x7FFF);
				}
			}
			
			Set(val);
		}
		
		public long Get() { 
			long retVal = 0;
			for(int i=0; i<4; i++) {
				retVal += variableArr[i]-randomArr[i];
			}
			
			return retVal;
		}
		
		public void Set(long val) {
			// Rotating the offset order changes the stored words on every write, and Get still
			// works because each offset is added once and subtracted once.
			index = (ushort)((index+1) % 4);
			
			long tmpVal = val/4;
			
			for(int i=0; i<4; i++) {
				variableArr[i] = tmpVal + randomArr[index];
				index = (ushort)((index+1) % 4);
			}
			
			val -= tmpVal*4;
			variableArr[3] += val;
		}
		
		public void Incr() {
			this.Set(Get() + 1);
		}
		
		public void Decr() {
			this.Set(Get() - 1);
		}
		
		public void Add(long value) {
			this.Set(Get() + value);
		}
		
		public void Substract(long value) {
			this.Set(Get() - value);
		}
	}
}
