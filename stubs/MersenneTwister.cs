// Stand-in for CenterSpace.Free.MersenneTwister: the MT19937 generator.
using System;

namespace CenterSpace.Free
{
    public class MersenneTwister
    {
        private const int N = 624;
        private const int M = 397;
        private readonly uint[] mt = new uint[N];
        private int mti;

        public MersenneTwister(int seed)
        {
            mt[0] = (uint)seed;
            for (mti = 1; mti < N; mti++)
            {
                mt[mti] = 1812433253U * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
            }
        }

        private uint nextUInt()
        {
            if (mti >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (mt[k] & 0x80000000U) | (mt[(k + 1) % N] & 0x7fffffffU);
                    mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1U) != 0 ? 0x9908b0dfU : 0U);
                }
                mti = 0;
            }
            uint x = mt[mti++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680U;
            x ^= (x << 15) & 0xefc60000U;
            x ^= x >> 18;
            return x;
        }

        /// <summary>A number from min to max, max included.</summary>
        public int Next(int min, int max)
        {
            if (max < min)
            {
                throw new ArgumentOutOfRangeException("max");
            }
            ulong range = (ulong)((long)max - min + 1);
            return (int)(min + (long)((nextUInt() * range) >> 32));
        }
    }
}
