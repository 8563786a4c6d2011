// Stand-in for Java.Lang.Object, the base of the Android framework's classes: here only a disposable object.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
