using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Names a known type of a data contract together with the first version that knows it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class KnownTypeMinVersionAttribute : Attribute
    {
        public KnownTypeMinVersionAttribute(string minVersion, Type type)
        {
        }
    }
}
