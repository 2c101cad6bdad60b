/*
 * Manages command bar controls for Word mail editors, where several wrapper instances, each
 * holding a Word application reference, share one control per tag through static state. Each
 * instance gets a key such as "WM1" or "WM2", and static registrations pair wrappers with tags, so
 * a control stays in the shared map while any wrapper still uses it. A click on a tag runs the
 * handler of the active wrapper that registered that tag. Tags are made unique with a counter, and
 * two maps convert between original and unique tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PritaTo.Client.Common;
using Microsoft.Office.Core;

namespace PritaTo.OutlookAddin
{
    internal class WordMailCommandBarWrapper : CommandBarWrapper
    {
        /// <summary>
        /// Counter behind unique tags: if the third tag created is for "Send", NextUniqueTag
        /// returns "CalnoRel_3_Send".
        /// </summary>
        private static int s_lastTagIndex = 0;
        /// <summary>
        /// NextUniqueTag overwrites this entry, so only the latest unique tag per original tag is
        /// kept, while the reverse map keeps every unique tag created.
        /// </summary>
        private static Dictionary<string, string> s_mapOrigTagToUniqueTag = new Dictionary<string, string>();
        private static Dictionary<string, string> s_mapUniqueTagToOriginalTag = new Dictionary<string, string>();

        private static int s_lastWrapperIndex = 0;
        /// <summary>
        /// Static, so at most one wrapper across all instances is active at a time.
        /// </summary>
        private static string s_activeWrapperKey = null;
        private dynamic _wordApp = null;
        private string _wrapperKey = null;

        /// <summary>
        /// Names of bars already cleaned by DeleteOldControls, so each bar name is cleaned only
        /// once while these statics live.
        /// </summary>
        private static List<string> s_commandBarsWithOldControlsDeleted = new List<string>();
        /// <summary>
        /// One entry per wrapper and tag registration; it decides which shared controls are still
        /// in use and whose handler a click reaches.
        /// </summary>
        private static List<CustomControlKey> s_customControlKeys = new List<CustomControlKey>();

        private static Dictionary<string, CommandBarControl> s_sharedControls = new Dictionary<string, CommandBarControl>();    // Tag is key

        /// <summary>
        /// Keyed by original tag; a second registration of the same tag on one wrapper makes Add
        /// throw.
        /// </summary>
        private Dictionary<string, Action> _clickHandlers = new Dictionary<string, Action>();
        
        private class CustomControlKey
        {
            public WordMailCommandBarWrapper Wrapper { get; set; }
            public string Tag { get; set; }
        }

        public WordMailCommandBarWrapper(object wordApp)
        {
            if (wordApp == null)
            {
                throw new ArgumentNullException("wordApp", "Must have object reference to Word Application.");
            }

            _wordApp = wordApp;

            // Static counter, so the first wrapper gets "WM1" and the second gets "WM2".
            s_lastWrapperIndex++;
            _wrapperKey = "WM" + s_lastWrapperIndex.ToString();
        }

        public bool IsActive 
        { 
            get 
            {
                return s_activeWrapperKey == _wrapperKey; 
            }
            set
            {
                if (value)
                {
                    s_activeWrapperKey = _wrapperKey;
                }
                else
                {
                    // Clearing only when this wrapper is active keeps an inactive wrapper from
                    // deactivating another one.
                    if (IsActive)
                    {
                        s_activeWrapperKey = null;
                    }
                }
            }
        }

        public override void DeleteControls(CommandBar commandBar)
        {
            // Use shared controls, but only delete ones not used by another Word wrapper
            var toDelete = s_sharedControls.Keys
                .Where(tag => !s_customControlKeys.Any(k => k.Tag == tag && k.Wrapper._wrapperKey != _wrapperKey))
                .ToList();
            
            List<CommandBarControl> cbctrlList = new List<CommandBarControl>();
            foreach (string tag in toDelete)
            {
                string curTag = GetUniqueTag(tag);
                CommandBarControl ctrl = commandBar.FindControl(Type.Missing, Type.Missing, curTag, Type.Missing, true);
                if (ctrl != null)
                {
                    cbctrlList.Add(ctrl);
                    s_sharedControls.Remove(tag);

                    s_customControlKeys.RemoveAll(k => k.Tag == tag && k.Wrapper._wrapperKey == _wrapperKey);
                }
            }

            // Deletion runs after the search loop, and errors from Delete or release are swallowed
            // so the remaining controls are still processed.
            foreach (var ctrl in cbctrlList)
            {
                try
                {
                    ctrl.Delete(Type.Missing);
                    Marshal.ReleaseComObject(ctrl);
                }
                catch (System.Exception)
                {
                }            
            }
        }

        protected override void OnDeleteOldControlsIfNeeded(CommandBar commandBar)
        {
            string commandBarName = commandBar.Name;
            if (!s_commandBarsWithOldControlsDeleted.Contains(commandBarName))
            {
                DeleteOldControls(commandBar);
                s_commandBarsWithOldControlsDeleted.Add(commandBarName);
            }
        }

        protected override bool TryGetControl(string tag, out CommandBarControl ctrl)
        {
            return s_sharedControls.TryGetValue(tag, out ctrl);
        }

        protected override void OnCommandBarControlCreated(string tag, CommandBarControl ctrl, Action clickHandler)
        {
            _clickHandlers.Add(tag, clickHandler);
            s_customControlKeys.Add(new CustomControlKey() { Wrapper = this, Tag = tag });

            // If a control is already stored for the tag, the stored one is kept and the new one
            // is not added.
            if (!s_sharedControls.ContainsKey(tag))
            {
                s_sharedControls.Add(tag, ctrl);
            }
        }

        protected override void OnCommandBarButtonClick(string tag)
        {
            OnCommandBarButtonClick_Static(tag);
        }

        private static void OnCommandBarButtonClick_Static(string tag)
        {
            // If no wrapper is active or the active one lacks the tag, ck is null and nothing
            // runs.
            CustomControlKey ck = s_customControlKeys.FirstOrDefault(k => k.Wrapper.IsActive && k.Tag == tag);   // NOTE: Wonder if this could fail if two mail drafts are open. So I check IsActive as well.
            Action clickHandler;
            if (ck != null && ck.Wrapper._clickHandlers.TryGetValue(ck.Tag, out clickHandler))
            {
                clickHandler();
            }
        }

        public override void SetButtonImage(CommandBarButton btn, string commandBarName, string buttonName, System.Drawing.Bitmap image)
        {
            // The picture is set through WordMailHelper using the bar and button names rather than
            // the button object.
            WordMailHelper.SetPicture(_wordApp, commandBarName, buttonName, image);
        }

        protected override bool CreateControlsAsTemporary
        {
            get { return false; }
        }
        
        protected override string NextUniqueTag(string originalTag)
        {
            s_lastTagIndex++;
            string uniqueTag = "CalnoRel_" + s_lastTagIndex.ToString() + "_" + originalTag;
            s_mapOrigTagToUniqueTag[originalTag] = uniqueTag;
            s_mapUniqueTagToOriginalTag[uniqueTag] = originalTag;
            return uniqueTag;
        }

        protected override string GetUniqueTag(string orignalTag)
        {
            string uniqueTag;
            // Returns null for a tag that NextUniqueTag never produced.
            if (s_mapOrigTagToUniqueTag.TryGetValue(orignalTag, out uniqueTag))
            {
                return uniqueTag;
            }
            else
            {
                return null;
            }
        }

        protected override string GetOriginalTag(string uniqueTag)
        {
            string origTag;
            if (s_mapUniqueTagToOriginalTag.TryGetValue(uniqueTag, out origTag))
            {
                return origTag;
            }
            else
            {
                return null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Remove existing control keys for this item
                s_customControlKeys.RemoveAll(k => string.Equals(k.Wrapper._wrapperKey, this._wrapperKey, StringComparison.InvariantCultureIgnoreCase));

                // Remove unused shared controls
                var toDelete = s_sharedControls.Keys
                    .Where(tag => !s_customControlKeys.Any(k => k.Tag == tag)).ToList();

                // Only tags with no registration left from any wrapper are released and removed
                // here. Their controls are not deleted from the bar.
                foreach (string tag in toDelete)
                {
                    Marshal.ReleaseComObject(s_sharedControls[tag]);
                    s_sharedControls.Remove(tag);
                }
            }
        }
    }
}
