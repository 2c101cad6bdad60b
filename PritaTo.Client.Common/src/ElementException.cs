using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Thrown by <see cref="PropertyBag"/> for a missing or malformed element.
    /// </summary>
    [Serializable()]
    public class ElementException : Exception
    {
        public ElementException(string message) : base(message)
        {
        }

        public ElementException(string message, int elementId) : base(message + " (element " + elementId + ")")
        {
        }
    }
}
