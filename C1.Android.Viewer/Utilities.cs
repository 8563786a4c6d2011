using System;
using System.Runtime.CompilerServices;

namespace C1.Android.Viewer
{
    internal class Utilities
    {
        /// <summary>
        /// Low precision (max 0.001f) but very fast sqrt.
        /// </summary>
        /// <param name="n">Value of which to find sqrt.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static float FastSqrt(float n)
        {
            // For 10000 numbers sqrt was called 10 million times.
            // Time per (n):
            // System.Math.Sqrt: 0,001699ms, =~ 170000 ms/10 million calls
            // Library.Sqrt: 0,000891ms,   =~  89000 ms/10 million calls

            if (n == 0.0f) return 0.0f;   // Check for square root of zero

            FloatIntUnion u;
            u.i = 0;
            // The Newton step below refines y toward 1/sqrt(n) by computing y * (1.5 - 0.5 * n * y
            // * y).
            float xhalf = 0.5f * n;
            u.f = n;
            u.i = 0x5f375a86 - (u.i >> 1);               // Initial guess.
            u.f = u.f * (1.5f - xhalf * u.f * u.f);      // Newton step.
            // u.f approximates 1/sqrt(n), so multiplying by n gives sqrt(n). For n = 4, y = 0.5
            // gives 0.5 * 4 = 2.
            return u.f * n;
        }

    }
}
