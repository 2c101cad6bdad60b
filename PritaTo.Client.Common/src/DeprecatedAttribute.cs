using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// Marks a data contract member or service contract that is kept only for older clients.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    public sealed class DeprecatedAttribute : Attribute
    {
        public DeprecatedAttribute(string reason)
        {
        }
    }
}
