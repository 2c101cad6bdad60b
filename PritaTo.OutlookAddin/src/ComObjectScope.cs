/*
 * Wraps one object so that a COM reference can be released in two ways. Dispose drops a single
 * reference count through Marshal.ReleaseComObject, while FinalReleaseComObject drops every count
 * and clears the held object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;

namespace PritaTo.OutlookAddin
{
    internal class ComObjectScope : IDisposable
    {
        private bool _isDisposed = false;
        private object _obj = null;

        public ComObjectScope(object obj)
        {
            _obj = obj;
        }

        public object Object => _obj;

        public void FinalReleaseComObject()
        {
            if (_obj != null)
            {
                if (Marshal.IsComObject(_obj))
                    Marshal.FinalReleaseComObject(_obj);
                // Clearing the field makes a later Dispose skip the release and only mark the
                // scope as disposed.
                _obj = null;
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                // A second Dispose throws instead of being ignored.
                throw new ObjectDisposedException(GetType().ToString());
            }

            // Objects that are not COM objects are held but never released.
            if (_obj != null && Marshal.IsComObject(_obj))
            {
                Marshal.ReleaseComObject(_obj);
            }
            _isDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
