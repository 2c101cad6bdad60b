using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Thrown by <see cref="StreamHelper.CopyStream"/>; isWrite tells a destination failure from a source failure.
    /// </summary>
    [Serializable()]
    public class CopyStreamException : Exception
    {
        public CopyStreamException(bool isWrite, string message, Exception inner) : base(message, inner)
        {
        }
    }
}
