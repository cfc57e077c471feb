using System;

namespace SOLNOZO.Helpers
{
    public class ShortProtected
    {
        private static System.Random rnd = new System.Random();

        // random values are shared between instances, so splitted value cannot be selected from multiple values because
        // it additionally require to have only a single instance that is not shared outside
        private static ushort[] randomArr;
        private ushort	index;		// index in randomArr
        private short[]	variableArr = new short[4];
        public ShortProtected(short val)
        {
            // shared
            if ( randomArr == null )
            {
                randomArr = new ushort[4];
                for ( int i = 0; i < 4; ++i )
                    randomArr[i] = (ushort)rnd.Next(short.MaxValue);
            }

            Set(val);
        }

        public short Get()
        {
            short sum = 0;
            for ( int i = 0; i < 4; ++i )
                sum += (short)(variableArr[i] - randomArr[i]);
            return sum;
        }

        public void Set(short val)
        {
            index = (ushort)( (index+1) % 4 );
            short firstVal = (short)(val / 4);
            for ( int i = 0; i < 4; ++i)
            {
                variableArr[i] = (short)(firstVal + randomArr[index]);
                index = (ushort)( (index+1) % 4 );
            }

            val -= (short)(firstVal*4);
            variableArr[3] += val;
        }
    }
}
