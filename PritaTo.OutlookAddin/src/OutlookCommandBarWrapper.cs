/*
 * Manages command bar controls for one wrapper instance, keeping them apart from other wrappers'
 * controls by prefixing every tag with a per-instance key. Overridden hooks store each created
 * control and its click handler under its tag, dispatch clicks by tag lookup, and delete old
 * controls once per bar name. Controls are always created as temporary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PritaTo.Client.Common;
using Microsoft.Office.Core;
using Task = System.Threading.Tasks.Task;

namespace PritaTo.OutlookAddin
{
    internal class OutlookCommandBarWrapper : CommandBarWrapper
    {
        /// <summary>
        /// Shared by all instances and incremented in each constructor, so the first wrapper gets
        /// key "OL1" and the second "OL2".
        /// </summary>
        private static int s_lastWrapperIndex = 0;
        private string _wrapperKey;

        private Dictionary<string, CommandBarControl> _controls = new Dictionary<string, CommandBarControl>();
        private Dictionary<string, Action> _clickHandlers = new Dictionary<string, Action>();
        /// <summary>
        /// Per-instance, so each new wrapper deletes old controls once for every command bar it
        /// touches.
        /// </summary>
        private List<string> _commandBarsWithOldControlsDeleted = new List<string>();

        public OutlookCommandBarWrapper() : base()
        {
            s_lastWrapperIndex++;
            _wrapperKey = "OL" + s_lastWrapperIndex.ToString();
        }

        protected override bool TryGetControl(string tag, out CommandBarControl ctrl)
        {
            return _controls.TryGetValue(tag, out ctrl);
        }

        protected override void OnCommandBarControlCreated(string tag, CommandBarControl ctrl, Action clickHandler)
        {
            // Dictionary.Add throws if the same tag is registered twice on one wrapper.
            _controls.Add(tag, ctrl);
            _clickHandlers.Add(tag, clickHandler);
        }

        protected override void OnCommandBarButtonClick(string tag)
        {
            // Clicks whose tag has no registered handler are ignored.
            if (_clickHandlers.TryGetValue(tag, out var handler))
            {
                handler();
            }
        }

        public override void SetButtonImage(CommandBarButton btn, string commandBarName, string buttonName, Bitmap image)
        {
            // Picture gets the image with its white background treated by RemoveMask, and Mask is
            // built from the alpha channel, because command bar buttons take transparency from a
            // separate mask picture.
            btn.Picture = PictureHelper.ConvertToIPictureDisp(PictureHelper.RemoveMask(image, Color.White));
            btn.Mask = PictureHelper.ConvertToIPictureDisp(PictureHelper.GetMaskFromAlpha(image));
        }

        /// <summary>
        /// Tags look like "CalnoRelOLCBW_OL3_Send", keeping controls of different wrappers apart on
        /// the same bar.
        /// </summary>
        private string TagPrefix => "CalnoRelOLCBW_" + _wrapperKey + "_";

        protected override bool CreateControlsAsTemporary
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the same value as GetUniqueTag, so repeated calls with one tag give the same
        /// unique tag.
        /// </summary>
        protected override string NextUniqueTag(string originalTag)
        {
            return TagPrefix + originalTag;
        }

        protected override string GetUniqueTag(string orignalTag)
        {
            return TagPrefix + orignalTag;
        }

        /// <summary>
        /// Strips the prefix wherever it occurs, for example "CalnoRelOLCBW_OL3_Send" becomes
        /// "Send".
        /// </summary>
        protected override string GetOriginalTag(string uniqueTag)
        {
            return uniqueTag.Replace(TagPrefix, "");
        }

        public override void DeleteControls(CommandBar commandBar)
        {
            // The keys are copied first because entries are removed from the dictionaries inside
            // the loop.
            var allControlTags = _controls.Keys.ToList();
            foreach (var controlTag in allControlTags)
            {
                var uniqueTag = GetUniqueTag(controlTag);
                // Keys are treated as original tags and prefixed before searching. The final true
                // makes the search include nested controls.
                CommandBarControl existingControl = commandBar.FindControl(Type.Missing, Type.Missing, uniqueTag, Type.Missing, true);
                // Only controls actually found on this bar are forgotten. Tags for controls on
                // other bars stay registered.
                if (existingControl != null)
                {
                    existingControl.Delete();
                    _controls.Remove(controlTag);
                    _clickHandlers.Remove(controlTag);
                }
            }
        }

        protected override void OnDeleteOldControlsIfNeeded(CommandBar commandBar)
        {
            var commandBarName = commandBar.Name;

            if (!_commandBarsWithOldControlsDeleted.Contains(commandBarName))
            {
                DeleteOldControls(commandBar);
                _commandBarsWithOldControlsDeleted.Add(commandBarName);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // After disposal both maps are null, so no hook may run on this wrapper again.
                _controls = null;
                _clickHandlers = null;
            }
        }
    }
}
