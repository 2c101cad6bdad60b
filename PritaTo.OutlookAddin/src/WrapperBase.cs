using System;
using System.Collections.Generic;
using System.Linq;

namespace PritaTo.OutlookAddin
{
    /// <summary>
    /// Base class for wrappers that keeps track of live instances and disposes the oldest ones.
    /// </summary>
    abstract class WrapperBase<T> : IDisposable
    {
        public static IEnumerable<T> Wrappers { get { return _wrappers.Cast<T>(); } }

        static List<WrapperBase<T>> _wrappers = new List<WrapperBase<T>>();

        protected WrapperBase()
        {
        }

        /// <summary>
        /// Append itself to the list of wrappers, and dispose of old wrappers
        /// </summary>
        protected void TrackWrapper()
        {
            _wrappers.Add(this);
            // Caps tracked wrappers of this T at 100 by disposing from the front of the list,
            // which holds the earliest tracked.
            while (_wrappers.Count > 100)
            {
                var oldest = _wrappers[0];
                oldest.Dispose();
                // Dispose already removes the wrapper from the list. This second Remove finds
                // nothing there unless an override skipped the base Dispose, and without it the
                // loop would never end.
                _wrappers.Remove(oldest);
            }
        }

        public virtual void Dispose()
        {
            _wrappers.Remove(this);
        }

        /// <summary>
        /// Disposes all instances of this type, and removes all of them from the list.
        /// This has no effect on any wrappers of a different type.
        /// </summary>
        public static void DisposeAll()
        {
            // Iterates over a copy because each Dispose removes its wrapper from _wrappers while
            // the loop runs.
            var wrappers = new List<WrapperBase<T>>();
            wrappers.AddRange(_wrappers);
            foreach (var wrapper in wrappers)
            {
                wrapper.Dispose();
            }
            _wrappers.Clear();
        }
    }
}
