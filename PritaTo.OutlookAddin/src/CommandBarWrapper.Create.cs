using System;
using Microsoft.Office.Core;

namespace PritaTo.OutlookAddin
{
    abstract partial class CommandBarWrapper
    {
        /// <summary>
        /// Adds a control to parent (commandBar itself or a popup on it), or reuses the one the
        /// wrapper already knows under tag, and registers clickHandler for it. A before of null
        /// or 0 puts the control last.
        /// </summary>
        public CommandBarControl CreateControl(
            CommandBar commandBar, object parent,
            MsoControlType controlType, string tag, object before, string caption,
            MsoButtonStyle style,
            bool beginGroup, System.Drawing.Bitmap image, Action clickHandler,
            string tooltip)
        {
            OnDeleteOldControlsIfNeeded(commandBar);

            CommandBarControl ctrl;
            if (!TryGetControl(tag, out ctrl))
            {
                CommandBarControls controls = parent is CommandBarPopup popup ? popup.Controls : ((CommandBar)parent).Controls;
                if (before == null || (before is int && (int)before <= 0))
                    before = Type.Missing;

                ctrl = controls.Add(controlType, Type.Missing, Type.Missing, before, CreateControlsAsTemporary);
                ctrl.Tag = NextUniqueTag(tag);
                ctrl.Caption = caption;
                ctrl.BeginGroup = beginGroup;
                if (tooltip != null)
                    ctrl.TooltipText = tooltip;

                var btn = ctrl as CommandBarButton;
                if (btn != null)
                {
                    btn.Style = style;
                    if (image != null)
                        SetButtonImage(btn, commandBar.Name, caption, image);
                    btn.Click += btn_Click;
                }
            }

            OnCommandBarControlCreated(tag, ctrl, clickHandler);
            return ctrl;
        }
    }
}
