/*
 * Implements the dispose pattern for subclasses. Dispose runs the subclass's Dispose(true) at most
 * once. The finalizer passes false, which DisposeInternal ignores, so subclasses clean up only on
 * explicit disposal.
 */
using System;

namespace PritaTo.OutlookAddin
{
    public abstract class DisposableBase : IDisposable
    {
        bool _disposed;

        protected abstract void Dispose(bool disposing);

        protected DisposableBase()
        {
        }

        public void Dispose()
        {
            DisposeInternal(true);
            GC.SuppressFinalize(this);
        }

        ~DisposableBase()
        {
            DisposeInternal(false);
        }

        void DisposeInternal(bool disposing)
        {
            if (_disposed || !disposing)
                return;

            _disposed = true;

            Dispose(disposing);
        }
    }
}
