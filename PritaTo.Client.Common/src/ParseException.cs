using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Thrown when a message package stream is truncated or malformed.
    /// </summary>
    [Serializable()]
    public class ParseException : Exception
    {
        public ParseException(string message) : base(message)
        {
        }
    }
}
