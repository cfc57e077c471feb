/*
 * Keeps an int with the same scheme: Set splits the value into offset quarters, Get sums them
 * back, and the arithmetic helpers go through Get then Set.
 */
using System;

namespace SOLNOZO.Helpers
{
	public class IntProtected
	{
		static Random rnd = new Random();
		static ushort [] randomArr = null;
		
		ushort index;
		int [] variableArr = new int[4];
		
		public IntProtected (int val)
		{
			if(randomArr == null) {
				randomArr = new ushort[4];
				for(int i=0; i < 4; i++) {
					randomArr[i] = (ushort)rnd.Next(0x7FFF);
				}
			}
			
			Set(val);
		}
		
		public int Get() { 
			int retVal = 0;
			for(int i=0; i<4; i++) {
				retVal += variableArr[i]-randomArr[i];
			}
			
			return retVal;
		}
		
		public void Set(int val) {
			index = (ushort)((index+1) % 4);
			
			int tmpVal = val/4;
			
			for(int i=0; i<4; i++) {
				variableArr[i] = tmpVal + randomArr[index];
				index = (ushort)((index+1) % 4);
			}
			
			// Division truncates, so the remainder goes to slot 3: 10 stores quarters of 2 plus 2,
			// and -7 stores quarters of -1 plus -3.
			val -= tmpVal*4;
			variableArr[3] += val;
		}
		
		public void Incr() {
			this.Set(Get() + 1);
		}
		
		public void Decr() {
			this.Set(Get() - 1);
		}
		
		public void Add(int value) {
			this.Set(Get() + value);
		}
		
		public void Substract(int value) {
			this.Set(Get() - value);
		}
	}
}
