using System;

namespace PritaTo.Client.Common
{
    /// <summary>
    /// What the serializer records about the client writing a package.
    /// </summary>
    public class ClientContext
    {
        public Uri ServerUrl { get; set; }
    }
}
