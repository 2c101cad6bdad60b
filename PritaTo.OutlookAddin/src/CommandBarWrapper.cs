/*
 * Serves as the base for wrappers that add add-in controls to Office command bars. Callers use
 * original tags, which subclasses map to and from unique tags through GetUniqueTag, NextUniqueTag
 * and GetOriginalTag. FindControl and btn_Click translate in each direction. DeleteOldControls
 * removes controls whose tag starts with PT_TAG_PREFIX, and subclasses supply creation, images,
 * click dispatch and deletion policy.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Core;
using PritaTo.Client.Common;

namespace PritaTo.OutlookAddin
{
    abstract partial class CommandBarWrapper : DisposableBase
    {
        /// <summary>
        /// Every add-in control tag carries this prefix, which lets DeleteOldControls recognise the
        /// add-in's controls on a bar.
        /// </summary>
        protected const string PT_TAG_PREFIX = "CalnoRel";

        protected abstract bool TryGetControl(string tag, out CommandBarControl ctrl);
        protected abstract void OnCommandBarControlCreated(string tag, CommandBarControl ctrl, Action clickHandler);
        protected abstract void OnCommandBarButtonClick(string tag);

        public CommandBarControl CreateControl(
            CommandBar commandBar,
            MsoControlType controlType, string tag, object before, string caption,
            MsoButtonStyle style,
            bool beginGroup, System.Drawing.Bitmap image, Action clickHandler,
            string tooltip = null)
        {
            // Places the control directly on the bar by passing the bar as both owner and parent.
            return CreateControl(
                commandBar, commandBar,
                controlType, tag, before, caption,
                style,
                beginGroup, image, clickHandler,
                tooltip);
        }

        public CommandBarControl CreateControlOnPopup(
            CommandBar commandBar, CommandBarPopup popup,
            MsoControlType controlType, string tag, object before, string caption,
            MsoButtonStyle style,
            bool beginGroup, System.Drawing.Bitmap image, Action clickHandler,
            string tooltip = null)
        {
            // Same as CreateControl, except the control is added inside the given popup while the
            // bar is still passed as its owner.
            return CreateControl(
                commandBar, popup,
                controlType, tag, before, caption,
                style,
                beginGroup, image, clickHandler,
                tooltip);
        }

        public abstract void SetButtonImage(CommandBarButton btn, string commandBarName, string buttonName, System.Drawing.Bitmap image);

        protected abstract bool CreateControlsAsTemporary { get; }

        protected abstract string NextUniqueTag(string originalTag);
        protected abstract string GetUniqueTag(string orignalTag);
        protected abstract string GetOriginalTag(string uniqueTag);

        public T FindControl<T>(CommandBar commandBar, string tag) where T : class
        {
            var uniqueTag = GetUniqueTag(tag);

            // The tag is converted to its unique form before searching. The final true searches
            // nested popups too. The result is null when nothing matches or when the control is
            // not a T.
            var ctrl = commandBar.FindControl(Type.Missing, Type.Missing, uniqueTag, Type.Missing, true);
            return ctrl as T;
        }

        public abstract void DeleteControls(CommandBar commandBar);

        protected static void DeleteOldControls(CommandBar commandBar)
        {
            try
            {
                var ctrls = new List<CommandBarControl>();

                // Matching controls are collected first and deleted in a second loop, so the bar's
                // Controls collection is not changed while it is being enumerated.
                foreach (CommandBarControl ctrl in commandBar.Controls)
                {
                    //~ the folder context menu has some weird controls which don't have a tag.
                    if (ctrl.Tag != null && ctrl.Tag.StartsWith(PT_TAG_PREFIX))
                    {
                        ctrls.Add(ctrl);
                    }
                }

                foreach (var ctrl in ctrls)
                {
                    ctrl.Delete(Type.Missing);
                }
            }
            catch (Exception ex)
            {
                // The static flag limits logging to the first deletion failure across all
                // instances. Later failures are swallowed silently.
                if (!_deleteErrorLogged)
                {
                    ErrorHandling.Log(ex, false);
                    _deleteErrorLogged = true;
                }
            }
        }

        protected abstract void OnDeleteOldControlsIfNeeded(CommandBar commandBar);

        static bool _deleteErrorLogged;

        private void btn_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // Clicks whose tag does not map back to an original tag, with GetOriginalTag returning
            // null, are ignored.
            var tag = GetOriginalTag(Ctrl.Tag);
            if (tag != null)
                OnCommandBarButtonClick(tag);
        }
    }
}
