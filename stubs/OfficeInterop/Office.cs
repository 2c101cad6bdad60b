// Stand-in for the Office shared interop assembly (office.dll, Microsoft.Office.Core): command
// bars, COM add-ins and the ribbon interfaces the add-in uses, as plain interfaces.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public interface _CommandBars
    {
        CommandBar ActiveMenuBar { get; }
        CommandBarControl FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible);
    }

    public interface CommandBars : _CommandBars
    {
    }

    public interface CommandBar
    {
        string Name { get; }
        CommandBarControls Controls { get; }
        CommandBarControl FindControl([Optional] object Type, [Optional] object Id, [Optional] object Tag, [Optional] object Visible, [Optional] object Recursive);
    }

    public interface CommandBarControls : IEnumerable
    {
        CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary);
    }

    public interface CommandBarControl
    {
        string Tag { get; set; }
        string Caption { get; set; }
        bool Visible { get; set; }
        bool BeginGroup { get; set; }
        string TooltipText { get; set; }
        void Delete([Optional] object Temporary);
    }

    public interface _CommandBarButton : CommandBarControl
    {
        stdole.IPictureDisp Picture { get; set; }
        stdole.IPictureDisp Mask { get; set; }
        MsoButtonStyle Style { get; set; }
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public interface _CommandBarButtonEvents_Event
    {
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarButton : _CommandBarButton, _CommandBarButtonEvents_Event
    {
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlPopup = 10,
    }

    public enum MsoButtonStyle
    {
        msoButtonCaption = 2,
    }

    public interface COMAddIns : IEnumerable
    {
    }

    public interface COMAddIn
    {
        string Description { get; }
        string ProgId { get; }
        bool Connect { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
        void InvalidateControl(string ControlID);
    }

    public interface IRibbonControl
    {
        string Id { get; }
        dynamic Context { get; }
        string Tag { get; }
    }

    /// <summary>
    /// The real office.dll interface carries Office's COM IID, which Office uses to ask an add-in
    /// for its ribbon XML. This stub declares no Guid or ComImport, so only managed code sees it.
    /// </summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }
}
