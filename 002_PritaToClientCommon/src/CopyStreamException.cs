using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Thrown by <see cref="StreamHelper.CopyStream"/>; IsWrite tells a destination failure from a source failure.
    /// </summary>
    [Serializable()]
    public class CopyStreamException : Exception
    {
        private bool _isWrite;

        public CopyStreamException(bool isWrite, string message, Exception inner) : base(message, inner)
        {
            _isWrite = isWrite;
        }

        public bool IsWrite
        {
            get
            {
                return _isWrite;
            }
        }
    }
}
