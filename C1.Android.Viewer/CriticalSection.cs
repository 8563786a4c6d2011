using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace C1.Android.Viewer
{
    /// <summary>
    /// Monitors critical sections, supported on Android for now
    /// </summary>
    /// <remarks>
    /// To be used when entering a critical section that's expected to be released quickly.
    /// <para>
    /// Instead of relaying on Windows (when running on Win platforms) to track the critical section,
    /// itesentially does a "spinlock" by directly calling into nanosleep till the instance is ready to enter.
    /// The waiting has a difference of 0.5milliseconds per loop (via nanosleep).
    /// </para>
    /// </remarks>
    internal class CriticalSection
    {
        /// <summary>
        /// Resolved once per process in the static constructor and shared by all instances.
        /// </summary>
        private static nanosleep pTo_nanosleep;

        // 4 bytes long in Java
        private int locker = 0;

        /// <summary>
        /// 0 s plus 500000 ns, which is 0.5 ms per wait.
        /// </summary>
        private timespec halfMillisecond;

        [DllImport("libdl", CharSet = CharSet.Ansi)]
        private static extern IntPtr dlopen(string filename, int flags);

        [DllImport("libdl", CharSet = CharSet.Ansi)]
        private static extern IntPtr dlsym(IntPtr handle, string name);

        [DllImport("libdl")]
        private static extern int dlclose(IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void nanosleep(ref timespec req, int rem);

        /// <summary>
        /// IntPtr fields follow the pointer width of the process, as the C long members of timespec
        /// do.
        /// </summary>
        public struct timespec
        {
            public IntPtr tv_sec;
            public IntPtr tv_nsec;
        }

        /// <summary>
        /// Looks up nanosleep from libc by name through dlopen/dlsym. The handle is kept open for
        /// the delegate's lifetime.
        /// </summary>
        static CriticalSection()
        {
            // Full list of Android libs: https://developer.android.com/ndk/guides/stable_apis#stable_interfaces
            // Actual solution: https://github.com/xamarin/Xamarin.Android/issues/2256#issuecomment-463115263
            IntPtr ldHandle = dlopen("libc.so", 0x00000002);
            var ptrNanosleep = dlsym(ldHandle, "nanosleep");
            pTo_nanosleep = Marshal.GetDelegateForFunctionPointer<nanosleep>(ptrNanosleep);
        }

        public CriticalSection()
        {
            halfMillisecond = new timespec
            {
                tv_sec = new IntPtr(0),
                tv_nsec = new IntPtr(500000)
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryEnter()
        {
            // Takes the lock only when it is free (0 to 1). Returns false at once when it is held,
            // without waiting.
            return Interlocked.CompareExchange(ref locker, 1, 0) == 0;
        }

        /// <summary>
        /// Sleeps before every attempt, so even an uncontended Enter waits at least 0.5 ms.
        /// </summary>
        public void Enter()
        {
            do
            {
                pTo_nanosleep(ref halfMillisecond, 0);
            }
            while (!TryEnter());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Leave()
        {
            // Resets only from 1 to 0. Calling it when the lock is not held changes nothing.
            Interlocked.CompareExchange(ref locker, 0, 1);
        }
    }
}
