// Stand-in for the add-in host libraries Extensibility (IDTExtensibility2), stdole (IUnknown,
// IPictureDisp) and Microsoft.Vbe.Interop.Forms (a form region's UserForm), as far as the add-in
// uses them.
using System;
using System.Runtime.InteropServices;

namespace Extensibility
{
    public enum ext_ConnectMode
    {
        ext_cm_AfterStartup = 0,
        ext_cm_Startup = 1,
    }

    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1,
    }

    public interface IDTExtensibility2
    {
        void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}

namespace stdole
{
    /// <summary>
    /// Declared with its COM identity, so a managed object passed to native code as IUnknown
    /// gets a COM wrapper answering QueryInterface (as MAPIOBJECTs reach MapiNet).
    /// </summary>
    [Guid("00000000-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUnknown
    {
    }

    public interface IPictureDisp
    {
    }
}

namespace Microsoft.Vbe.Interop.Forms
{
    public interface UserForm
    {
        Controls Controls { get; }
    }

    public interface Controls
    {
        dynamic Item(object varg);
    }
}
