using System.Runtime.InteropServices;

namespace PritaTo.Client.API
{
    /// <summary>
    /// Exposes the bootstrapper to COM clients.
    /// </summary>
    [Guid("E8A7F3B2-5C1D-4E9A-B6D8-2F4A9C3E7B15")]
    public interface IComBootstrapper
    {
        /// <summary>
        /// Returns whether the assembly resolver has been registered.
        /// </summary>
        bool IsInitialized();
    }
}
