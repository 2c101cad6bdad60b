/*
 * Supplies colours and boolean flags for themed UI elements through one shared instance that can
 * be swapped out. The base class maps each element to a Windows system colour and turns both flags
 * off, whatever window asks; subclasses can override either lookup and be installed through
 * Current.
 */
using System;
using System.Drawing;

namespace PritaTo.OutlookAddin
{
    public class Theme
    {
        /// <summary>
        /// Guards reads and writes of _current across threads.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Starts as the base theme, so Current is non-null unless it is explicitly set to null.
        /// </summary>
        private static Theme _current = new Theme();

        public static Theme Current
        {
            get
            {
                lock (_lock)
                {
                    return _current;
                }
            }
            set
            {
                lock (_lock)
                {
                    _current = value;
                }
            }
        }

        /// <summary>
        /// An element not listed below throws ArgumentOutOfRangeException instead of falling back
        /// to a default colour.
        /// </summary>
        public virtual Color GetColor(ThemeElement element, ThemeWindow window)
        {
            switch (element)
            {
                case ThemeElement.Background: return SystemColors.Control;
                case ThemeElement.Label: return SystemColors.ControlText;
                case ThemeElement.MessageBarBackground: return SystemColors.ControlDark;
                case ThemeElement.MessageBarHighlight: return SystemColors.ControlLight;
                case ThemeElement.MessageBarText: return SystemColors.ControlText;
                case ThemeElement.MessageBarHighlighText: return SystemColors.ControlText;
                case ThemeElement.MessageBarBorder: return SystemColors.ControlDark;
                case ThemeElement.Text: return SystemColors.WindowText;
                case ThemeElement.Separator: return SystemColors.ControlDark;
                default: throw new ArgumentOutOfRangeException("element", "Invalid theme element lookup.");
            }
        }

        /// <summary>
        /// A flag not listed below throws ArgumentOutOfRangeException.
        /// </summary>
        public virtual bool GetFlag(ThemeFlag flag, ThemeWindow window)
        {
            switch (flag)
            {
                case ThemeFlag.SeparatorLineDashed: return false;
                case ThemeFlag.BodyHasBorder: return false;
                default: throw new ArgumentOutOfRangeException("flag", "Invalid theme flag lookup.");
            }
        }
    }
}
