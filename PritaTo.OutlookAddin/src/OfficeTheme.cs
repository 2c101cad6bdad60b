/*
 * Supplies per-window colors and boolean flags that follow the Office theme the user picked, and
 * falls back to the base Theme for anything not covered. GetColor and GetFlag read through the
 * Colors and Flags properties, which call LoadTheme first. LoadTheme reads the host's major
 * version and the theme number stored under that version's Common registry key, and replaces a
 * zero with a per-version default. It then sends the number to one color loader and one flag
 * loader for that version. The two resulting maps are cached together and rebuilt at most once a
 * minute, so a theme switch in Office shows up after a short delay.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace PritaTo.OutlookAddin
{
	/// <summary>
	/// Each instance keeps its own cache and timer, so two instances read the registry
	/// independently.
	/// </summary>
	class OfficeTheme : Theme
	{
		#region Private Fields / Constants
		/// <summary>
		/// Registry theme numbers used for major versions below 14, passed only to Load2007Theme.
		/// They reuse 1 to 3, like the 2010 set, so a number means nothing without knowing which
		/// loader receives it.
		/// </summary>
		const int THEME_2007_BLUE = 1;
		const int THEME_2007_SILVER = 2;
		const int THEME_2007_BLACK = 3;

		/// <summary>
		/// Theme numbers for major version 14, passed only to Load2010Theme and Load2010Flags.
		/// </summary>
		const int THEME_2010_BLUE = 1;
		const int THEME_2010_SILVER = 2;
		const int THEME_2010_BLACK = 3;

		/// <summary>
		/// "UI Theme" numbers for major version 15. White is 0, so the zero-means-default step in
		/// LoadTheme leaves a 0 unchanged for this version.
		/// </summary>
		const int THEME_2013_WHITE = 0;
		const int THEME_2013_LIGHT_GRAY = 1;
		const int THEME_2013_DARK_GRAY = 2;

		/// <summary>
		/// "UI Theme" numbers for version 16 and above, which are not consecutive. Load2016Theme
		/// gives 3 its own table and sends 0, 5 and every other number to the same light table.
		/// </summary>
		const int THEME_2016_COLORFUL = 0;
		const int THEME_2016_DARK_GRAY = 3;
		const int THEME_2016_WHITE = 5;

		/// <summary>
		/// Moment after which LoadTheme reads the registry again. MinValue makes the first access
		/// load, though the null maps would force that anyway.
		/// </summary>
		DateTime _nextThemeCheck = DateTime.MinValue;
		/// <summary>
		/// Map from window to element to color, built by the last LoadTheme and null until the
		/// first load. Each reload replaces the whole map with new dictionaries rather than editing
		/// the old ones.
		/// </summary>
		Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>> _colors = null;
		/// <summary>
		/// Map from window to flag to value, replaced together with _colors on every reload.
		/// </summary>
		Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>> _flags = null;

		#endregion
		#region Public Methods
		/// <summary>
		/// Looks up the cached table for the window, then the element inside it. If the window has
		/// no table, or the table lacks the element, the base theme decides. A table lacks an
		/// element, for example, when an unrecognized registry number left a 2007, 2010 or 2013
		/// table empty. Reading Colors may trigger a registry reload before the lookup.
		/// </summary>
		public override Color GetColor(ThemeElement element, ThemeWindow window)
		{
			Dictionary<ThemeElement, Color> windowColors;
			Color result;

			// The && means the element lookup runs only when the window table was found, so
			// windowColors is never read unassigned.
			if (Colors.TryGetValue(window, out windowColors) &&
				windowColors.TryGetValue(element, out result))
			{
				return result;
			}

			return base.GetColor(element, window);
		}

		/// <summary>
		/// Same two-level lookup as GetColor, against the flag cache. A missing window or flag
		/// defers to the base theme, which happens for example when Load2013Flags got a number
		/// outside 0 to 2.
		/// </summary>
		public override bool GetFlag(ThemeFlag flag, ThemeWindow window)
		{
			Dictionary<ThemeFlag, bool> windowFlags;
			bool result;

			// The flag tables always hold the window keys, but they can be empty, which makes the
			// inner TryGetValue fail.
			if (Flags.TryGetValue(window, out windowFlags) &&
				windowFlags.TryGetValue(flag, out result))
			{
				return result;
			}

			return base.GetFlag(flag, window);
		}
		#endregion

		#region Private Methods
		#region Properties
		/// <summary>
		/// Every read calls LoadTheme, so the map returned is never more than about a minute old. A
		/// read can also cost a registry access when the timer has run out.
		/// </summary>
		private Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>> Colors
		{
			get
			{
				LoadTheme();

				return _colors;
			}
		}

		/// <summary>
		/// Mirrors Colors. Because LoadTheme refreshes both caches at once, a flag read can also
		/// refresh the colors.
		/// </summary>
		private Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>> Flags
		{
			get
			{
				LoadTheme();

				return _flags;
			}
		}
		#endregion
		#region Theme Loading
		/// <summary>
		/// Rebuilds both caches from the registry when they are missing or the one-minute timer has
		/// passed. Otherwise it returns without touching anything. The major version chooses both
		/// the registry value name and the loader pair: 16 and up uses the 2016 loaders, 15 the
		/// 2013 ones, 14 the 2010 ones, and anything lower the 2007 ones.
		/// </summary>
		private void LoadTheme()
		{
			// Skip only while both maps exist and the timer has not expired. If either map is
			// null, the load happens regardless of the time.
			if (_colors != null && _flags != null && DateTime.UtcNow < _nextThemeCheck)
			{
				return;
			}
			int selectedTheme;

			// The major version comes from ApplicationWrapper.Current and drives every later
			// branch in this method.
			int majorVersion = ApplicationWrapper.Current.MajorVersion;

			// Versions 15 and up keep the choice in "UI Theme", older ones in "Theme". Both sit
			// under HKEY_CURRENT_USER\Software\Microsoft\Office\<major>.0\Common\, so major
			// version 16 reads ...\Office\16.0\Common\.
			if (majorVersion >= 15)
			{
				// Registry.GetValue returns null when the key is missing and the supplied default
				// 0 when only the value is missing. The ?? 0 turns both cases into 0 before the
				// value is unboxed to int.
				selectedTheme = (int)(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + majorVersion.ToString() + ".0" + @"\Common\", "UI Theme", 0) ?? 0);
			}
			else
			{
				// Same lookup as above, under the older value name "Theme".
				selectedTheme = (int)(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Office\" + majorVersion.ToString() + ".0" + @"\Common\", "Theme", 0) ?? 0);
			}

			// Zero stands for no stored choice, so each version gets its default. For 15 and 16
			// the default constant is itself 0, which leaves the number unchanged. For 14 a 0
			// becomes 2, and for lower versions it becomes 1.
			if (selectedTheme == 0)
			{
				// Defaults
				if (majorVersion >= 16) {
					selectedTheme = THEME_2016_COLORFUL;
				}
				else if (majorVersion >= 15) {
					selectedTheme = THEME_2013_WHITE;
				}
				else if (majorVersion >= 14) {
					selectedTheme = THEME_2010_SILVER;
				}
				else
				{
					selectedTheme = THEME_2007_BLUE;
				}
			}

			// Colors and flags come from the same branch and the same number, so the two caches
			// always describe one theme.
			if (majorVersion >= 16)
			{
				// Version 16 and above: any number is accepted here, because Load2016Theme has a
				// default block.
				_colors = Load2016Theme(selectedTheme);
				_flags = Load2016Flags(selectedTheme);
			}
			else if (majorVersion >= 15)
			{
				// Version 15: a number outside 0 to 2 leaves both the color and flag tables empty.
				_colors = Load2013Theme(selectedTheme);
				_flags = Load2013Flags(selectedTheme);
			}
			else if (majorVersion >= 14)
			{
				// Version 14: a number outside 1 to 3 leaves the color tables empty, while the
				// flags are still filled.
				_colors = Load2010Theme(selectedTheme);
				_flags = Load2010Flags(selectedTheme);
			}
			else
			{
				// Every major version below 14 ends up here.
				_colors = Load2007Theme(selectedTheme);
				_flags = Load2007Flags(selectedTheme);
			}

			// The timer restarts only after both loaders have returned. If the registry read or a
			// loader throws, the old deadline stays in the past and the next access tries again.
			_nextThemeCheck = DateTime.UtcNow.AddMinutes(1);
		}

		/// <summary>
		/// Builds inspector and reading pane color tables for theme numbers 1 to 3. Any other
		/// number leaves both tables empty, and GetColor then falls back to the base theme for both
		/// windows. Several entries copy an earlier entry through the indexer, so each such Add
		/// must come after the entry it reads, or the indexer throws KeyNotFoundException. Adding
		/// the same element twice would throw ArgumentException.
		/// </summary>
		private static Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>> Load2007Theme(int selectedTheme)
		{
			Dictionary<ThemeElement, Color> inspectorColors = new Dictionary<ThemeElement, Color>();
			Dictionary<ThemeElement, Color> readingPaneColors = new Dictionary<ThemeElement, Color>();

			switch (selectedTheme)
			{
				// In this table Text, TextHover and SelectedText all resolve to the Label color,
				// and MessageBarBorder resolves to MessageBarBackground.
				case THEME_2007_BLUE:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#E3EFFF"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#000000"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#C2D9F0"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#15428B"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#FFD86B"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#3B3B3B"));
						// Reads the MessageBarBackground entry added three lines above.
						inspectorColors.Add(ThemeElement.MessageBarBorder, inspectorColors[ThemeElement.MessageBarBackground]);
						inspectorColors.Add(ThemeElement.Text, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.TextHover, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#AEC4E8"));
						// Reads Text, which was itself copied from Label, so SelectedText ends up
						// equal to Label.
						inspectorColors.Add(ThemeElement.SelectedText, inspectorColors[ThemeElement.Text]);
                        inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#6593CF"));

                        // The reading pane table copies the inspector's highlight entries, which
                        // is why the inspector table is filled first in each case.
                        readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#6F9DD9"));
						readingPaneColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#C2D9F0"));
						readingPaneColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#15428B"));
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, inspectorColors[ThemeElement.MessageBarHighlight]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, inspectorColors[ThemeElement.MessageBarHighlighText]);
						readingPaneColors.Add(ThemeElement.MessageBarBorder, readingPaneColors[ThemeElement.MessageBarBackground]);
						// Text comes from the Color.Black constant rather than a parsed literal,
						// and TextHover and SelectedText then copy it.
						readingPaneColors.Add(ThemeElement.Text, Color.Black);
                        readingPaneColors.Add(ThemeElement.TextHover, readingPaneColors[ThemeElement.Text]);
                        readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#AEC4E8"));
						readingPaneColors.Add(ThemeElement.SelectedText, readingPaneColors[ThemeElement.Text]);
                        readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
                        break;
					}
				// Differs from the blue case in the inspector Background, message bar colors and
				// Separator, and in the reading pane Label and message bar colors. The
				// SelectedBackground values are the same.
				case THEME_2007_SILVER:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#F0F1F2"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#000000"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#D2D6E1"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#4C535C"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#FFD86B"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#3B3B3B"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, inspectorColors[ThemeElement.MessageBarBackground]);
						inspectorColors.Add(ThemeElement.Text, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.TextHover, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#AEC4E8"));
						inspectorColors.Add(ThemeElement.SelectedText, inspectorColors[ThemeElement.Text]);
                        inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#4C535C"));

                        readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#9B9AB3"));
						readingPaneColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#D2D6E1"));
						readingPaneColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#4C535C"));
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, inspectorColors[ThemeElement.MessageBarHighlight]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, inspectorColors[ThemeElement.MessageBarHighlighText]);
						readingPaneColors.Add(ThemeElement.MessageBarBorder, readingPaneColors[ThemeElement.MessageBarBackground]);
						readingPaneColors.Add(ThemeElement.Text, Color.Black);
						readingPaneColors.Add(ThemeElement.TextHover, readingPaneColors[ThemeElement.Text]);
						readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#AEC4E8"));
						readingPaneColors.Add(ThemeElement.SelectedText, readingPaneColors[ThemeElement.Text]);
                        readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
                        break;
					}
				// Shares the silver Background and message bar background. It changes the message
				// bar text in both windows and the inspector Separator, and its reading pane Label
				// equals the blue case's.
				case THEME_2007_BLACK:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#F0F1F2"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#000000"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#D2D6E1"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#464646"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#FFD86B"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#3B3B3B"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, inspectorColors[ThemeElement.MessageBarBackground]);
						inspectorColors.Add(ThemeElement.Text, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.TextHover, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#AEC4E8"));
						inspectorColors.Add(ThemeElement.SelectedText, inspectorColors[ThemeElement.Text]);
                        inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#464646"));

                        readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#6F9DD9"));
						readingPaneColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#D2D6E1"));
						readingPaneColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#464646"));
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, inspectorColors[ThemeElement.MessageBarHighlight]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, inspectorColors[ThemeElement.MessageBarHighlighText]);
						readingPaneColors.Add(ThemeElement.MessageBarBorder, readingPaneColors[ThemeElement.MessageBarBackground]);
						readingPaneColors.Add(ThemeElement.Text, Color.Black);
						readingPaneColors.Add(ThemeElement.TextHover, readingPaneColors[ThemeElement.Text]);
						readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#AEC4E8"));
						readingPaneColors.Add(ThemeElement.SelectedText, readingPaneColors[ThemeElement.Text]);
                        readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
                        break;
					}
			}

			// Both window keys are always present, even when the tables are empty, so GetColor
			// finds the window and then misses on the element.
			return new Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>>()
			{
				{ ThemeWindow.Inspector, inspectorColors },
				{ ThemeWindow.ReadingPane, readingPaneColors },
			};
		}

		/// <summary>
		/// Same structure as Load2007Theme for version 14's numbers 1 to 3. Here
		/// MessageBarBackground and MessageBarText copy the window's own Background and Label. Any
		/// other number leaves both tables empty.
		/// </summary>
		private static Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>> Load2010Theme(int selectedTheme)
		{
			Dictionary<ThemeElement, Color> inspectorColors = new Dictionary<ThemeElement, Color>();
			Dictionary<ThemeElement, Color> readingPaneColors = new Dictionary<ThemeElement, Color>();

			switch (selectedTheme)
			{
				case THEME_2010_BLUE:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#CFDDEE"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#1E395B"));
						// MessageBarBorder below copies MessageBarBackground, which copies
						// Background, so all three end up equal. The copies depend on this Add
						// order.
						inspectorColors.Add(ThemeElement.MessageBarBackground, inspectorColors[ThemeElement.Background]);
						inspectorColors.Add(ThemeElement.MessageBarText, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#FFD86B"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#3B3B3B"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, inspectorColors[ThemeElement.MessageBarBackground]);
						inspectorColors.Add(ThemeElement.Text, inspectorColors[ThemeElement.Label]);
						// TextHover and SelectedText use a fixed literal instead of copying Label.
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#A7CDF0"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#003DB2"));
                        inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#849DBD"));

                        readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#6F9DD9"));
						// Same chain in the reading pane: Background feeds MessageBarBackground,
						// which then feeds MessageBarBorder.
						readingPaneColors.Add(ThemeElement.MessageBarBackground, readingPaneColors[ThemeElement.Background]);
						readingPaneColors.Add(ThemeElement.MessageBarText, readingPaneColors[ThemeElement.Label]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, inspectorColors[ThemeElement.MessageBarHighlight]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, inspectorColors[ThemeElement.MessageBarHighlighText]);
						readingPaneColors.Add(ThemeElement.MessageBarBorder, readingPaneColors[ThemeElement.MessageBarBackground]);
						readingPaneColors.Add(ThemeElement.Text, Color.Black);
						readingPaneColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#A7CDF0"));
						readingPaneColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#003DB2"));
                        readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
                        break;
					}
				// Same pattern as the blue case, with a different inspector Background, Label and
				// Separator and a different reading pane Label.
				case THEME_2010_SILVER:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#E9EDF1"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#3B3B3B"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, inspectorColors[ThemeElement.Background]);
						inspectorColors.Add(ThemeElement.MessageBarText, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#FFD86B"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#3B3B3B"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, inspectorColors[ThemeElement.MessageBarBackground]);
						inspectorColors.Add(ThemeElement.Text, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#A7CDF0"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#003DB2"));
                        inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#A5ACB5"));

                        readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#9B9AB3"));
						readingPaneColors.Add(ThemeElement.MessageBarBackground, readingPaneColors[ThemeElement.Background]);
						readingPaneColors.Add(ThemeElement.MessageBarText, readingPaneColors[ThemeElement.Label]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, inspectorColors[ThemeElement.MessageBarHighlight]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, inspectorColors[ThemeElement.MessageBarHighlighText]);
						readingPaneColors.Add(ThemeElement.MessageBarBorder, readingPaneColors[ThemeElement.MessageBarBackground]);
						readingPaneColors.Add(ThemeElement.Text, Color.Black);
						readingPaneColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#A7CDF0"));
						readingPaneColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#003DB2"));
                        readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
                        break;
					}
				// The inspector SelectedText is a literal equal to its Label rather than the hover
				// color used by the other two cases. The reading pane values match the blue case
				// entry for entry.
				case THEME_2010_BLACK:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#838383"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, inspectorColors[ThemeElement.Background]);
						inspectorColors.Add(ThemeElement.MessageBarText, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#FFD86B"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#3B3B3B"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, inspectorColors[ThemeElement.MessageBarBackground]);
						inspectorColors.Add(ThemeElement.Text, inspectorColors[ThemeElement.Label]);
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#A7CDF0"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#FFFFFF"));
                        inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));

                        readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#6F9DD9"));
						readingPaneColors.Add(ThemeElement.MessageBarBackground, readingPaneColors[ThemeElement.Background]);
						readingPaneColors.Add(ThemeElement.MessageBarText, readingPaneColors[ThemeElement.Label]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, inspectorColors[ThemeElement.MessageBarHighlight]);
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, inspectorColors[ThemeElement.MessageBarHighlighText]);
						readingPaneColors.Add(ThemeElement.MessageBarBorder, readingPaneColors[ThemeElement.MessageBarBackground]);
						readingPaneColors.Add(ThemeElement.Text, Color.Black);
						readingPaneColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#A7CDF0"));
						readingPaneColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#003DB2"));
                        readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
                        break;
					}
			}

			return new Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>>()
			{
				{ ThemeWindow.Inspector, inspectorColors },
				{ ThemeWindow.ReadingPane, readingPaneColors },
			};
		}

		/// <summary>
		/// Version 15 tables for numbers 0 to 2. Each color is parsed from its own literal rather
		/// than copied, so the order of Add calls does not matter here. Any other number leaves
		/// both tables empty.
		/// </summary>
		private static Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>> Load2013Theme(int selectedTheme)
		{
			Dictionary<ThemeElement, Color> inspectorColors = new Dictionary<ThemeElement, Color>();
			Dictionary<ThemeElement, Color> readingPaneColors = new Dictionary<ThemeElement, Color>();

			switch (selectedTheme)
			{
				case THEME_2013_WHITE:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#CDE6F7"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.Text, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#88C3FF"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
						// Both windows now point at one dictionary instance, and the empty reading
						// pane dictionary created above is dropped. Any change to one window's
						// table would show in the other.
						readingPaneColors = inspectorColors;
						break;
					}
				// Light gray and dark gray differ only in the inspector Background,
				// MessageBarBackground and MessageBarBorder. Their reading pane tables are
				// identical.
				case THEME_2013_LIGHT_GRAY:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#F1F1F1"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#F1F1F1"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#CDE6F7"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, ColorTranslator.FromHtml("#F1F1F1"));
						inspectorColors.Add(ThemeElement.Text, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#88C3FF"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#A5ACB5"));

						// This reading pane table repeats the white case's values entry for entry,
						// but as a separate dictionary.
						readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#CDE6F7"));
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.MessageBarBorder, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Text, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#88C3FF"));
						readingPaneColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
						break;
					}
				case THEME_2013_DARK_GRAY:
					{
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#DEDEDE"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#DEDEDE"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#CDE6F7"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, ColorTranslator.FromHtml("#DEDEDE"));
						inspectorColors.Add(ThemeElement.Text, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#88C3FF"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#A5ACB5"));

						// Same reading pane values as the light gray and white cases.
						readingPaneColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#CDE6F7"));
						readingPaneColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.MessageBarBorder, ColorTranslator.FromHtml("#FFFFFF"));
						readingPaneColors.Add(ThemeElement.Text, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						readingPaneColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#88C3FF"));
						readingPaneColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#444444"));
						readingPaneColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));
						break;
					}
			}

			// When the white case ran, both entries reference the same dictionary.
			return new Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>>()
			{
				{ ThemeWindow.Inspector, inspectorColors },
				{ ThemeWindow.ReadingPane, readingPaneColors },
			};
		}

		/// <summary>
		/// Tables for version 16 and above. Only number 3 gets its own table; 0, 5 and any other
		/// number reach the default block, so this loader never returns empty tables. In both
		/// branches the two windows share one dictionary.
		/// </summary>
		private static Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>> Load2016Theme(int selectedTheme)
		{
			Dictionary<ThemeElement, Color> inspectorColors = new Dictionary<ThemeElement, Color>();
			Dictionary<ThemeElement, Color> readingPaneColors = new Dictionary<ThemeElement, Color>();

			switch (selectedTheme)
			{
				case THEME_2016_DARK_GRAY:
					{ 
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#6A6A6A"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#F0F0F0"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#6A6A6A"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#0072C6"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#FFFFFF"));
						// Unlike the other tables, MessageBarBorder here equals
						// MessageBarHighlight rather than MessageBarBackground.
						inspectorColors.Add(ThemeElement.MessageBarBorder, ColorTranslator.FromHtml("#0072C6")); 
						inspectorColors.Add(ThemeElement.Text, ColorTranslator.FromHtml("#F0F0F0"));
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#4985C0"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#444444"));

						// The reading pane uses the same instance as the inspector, so both
						// windows always agree.
						readingPaneColors = inspectorColors;
						break;
					}
				// The two named cases sit beside default, so 0 and 5 behave exactly like an
				// unrecognized number. This block's values match the 2013 white table entry for
				// entry.
				case THEME_2016_COLORFUL:
				case THEME_2016_WHITE:
				default:
					{ 
						inspectorColors.Add(ThemeElement.Background, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.Label, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBackground, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.MessageBarText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarHighlight, ColorTranslator.FromHtml("#CDE6F7"));
						inspectorColors.Add(ThemeElement.MessageBarHighlighText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.MessageBarBorder, ColorTranslator.FromHtml("#FFFFFF"));
						inspectorColors.Add(ThemeElement.Text, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.TextHover, ColorTranslator.FromHtml("#003DB2"));
						inspectorColors.Add(ThemeElement.SelectedBackground, ColorTranslator.FromHtml("#88C3FF"));
						inspectorColors.Add(ThemeElement.SelectedText, ColorTranslator.FromHtml("#444444"));
						inspectorColors.Add(ThemeElement.Separator, ColorTranslator.FromHtml("#E5E5E5"));

						readingPaneColors = inspectorColors;
						break;
					}
			}

			return new Dictionary<ThemeWindow, Dictionary<ThemeElement, Color>>()
			{
				{ ThemeWindow.Inspector, inspectorColors },
				{ ThemeWindow.ReadingPane, readingPaneColors },
			};
		}
		#endregion
		#region Theme Flags
		/// <summary>
		/// Flags for versions below 14: the inspector body has a border and the reading pane's does
		/// not. Separators are solid in both windows.
		/// </summary>
		private Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>> Load2007Flags(int selectedTheme)
		{
			Dictionary<ThemeFlag, bool> inspectorFlags = new Dictionary<ThemeFlag, bool>();
			Dictionary<ThemeFlag, bool> readingPaneFlags = new Dictionary<ThemeFlag, bool>();

			// Both flag keys are added for each window, so GetFlag never falls back for these two
			// flags on this path.
			inspectorFlags.Add(ThemeFlag.SeparatorLineDashed, false);
			inspectorFlags.Add(ThemeFlag.BodyHasBorder, true);

			readingPaneFlags.Add(ThemeFlag.SeparatorLineDashed, false);
			readingPaneFlags.Add(ThemeFlag.BodyHasBorder, false);

			// Two separate dictionaries, so the windows can hold different BodyHasBorder values.
			return new Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>>()
			{
				{ ThemeWindow.Inspector, inspectorFlags },
				{ ThemeWindow.ReadingPane, readingPaneFlags },
			};
		}

		/// <summary>
		/// Produces the same values as Load2007Flags: a border on the inspector body only, and
		/// solid separators everywhere.
		/// </summary>
		private Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>> Load2010Flags(int selectedTheme)
		{
			Dictionary<ThemeFlag, bool> inspectorFlags = new Dictionary<ThemeFlag, bool>();
			Dictionary<ThemeFlag, bool> readingPaneFlags = new Dictionary<ThemeFlag, bool>();

			inspectorFlags.Add(ThemeFlag.SeparatorLineDashed, false);
			inspectorFlags.Add(ThemeFlag.BodyHasBorder, true);

			readingPaneFlags.Add(ThemeFlag.SeparatorLineDashed, false);
			readingPaneFlags.Add(ThemeFlag.BodyHasBorder, false);

			return new Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>>()
			{
				{ ThemeWindow.Inspector, inspectorFlags },
				{ ThemeWindow.ReadingPane, readingPaneFlags },
			};
		}

		/// <summary>
		/// The white theme turns off the inspector body border, while the two gray themes keep it.
		/// Any number outside 0 to 2 leaves both flag tables empty, so GetFlag falls back to the
		/// base theme for every flag.
		/// </summary>
		private Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>> Load2013Flags(int selectedTheme)
		{
			Dictionary<ThemeFlag, bool> inspectorFlags = new Dictionary<ThemeFlag, bool>();
			Dictionary<ThemeFlag, bool> readingPaneFlags = new Dictionary<ThemeFlag, bool>();

			switch (selectedTheme)
			{
				case THEME_2013_WHITE:
					{
						inspectorFlags.Add(ThemeFlag.SeparatorLineDashed, false);
						inspectorFlags.Add(ThemeFlag.BodyHasBorder, false);

						readingPaneFlags.Add(ThemeFlag.SeparatorLineDashed, false);
						readingPaneFlags.Add(ThemeFlag.BodyHasBorder, false);
						break;
					}
				// Light gray and dark gray share one block through the stacked case labels.
				case THEME_2013_LIGHT_GRAY:
				case THEME_2013_DARK_GRAY:
					{
						inspectorFlags.Add(ThemeFlag.SeparatorLineDashed, false);
						inspectorFlags.Add(ThemeFlag.BodyHasBorder, true);

						readingPaneFlags.Add(ThemeFlag.SeparatorLineDashed, false);
						readingPaneFlags.Add(ThemeFlag.BodyHasBorder, false);
						break;
					}
			}

			// The window keys are present even when no case matched, so the fallback happens at
			// the flag lookup.
			return new Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>>()
			{
				{ ThemeWindow.Inspector, inspectorFlags },
				{ ThemeWindow.ReadingPane, readingPaneFlags },
			};
		}

		/// <summary>
		/// Version 16 and above: both flags are false, and both windows share this one dictionary.
		/// </summary>
		private Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>> Load2016Flags(int selectedTheme)
		{
			Dictionary<ThemeFlag, bool> inspectorFlags = new Dictionary<ThemeFlag, bool>();
			Dictionary<ThemeFlag, bool> readingPaneFlags = new Dictionary<ThemeFlag, bool>();

			inspectorFlags.Add(ThemeFlag.SeparatorLineDashed, false);
			inspectorFlags.Add(ThemeFlag.BodyHasBorder, false);

			// readingPaneFlags now refers to the same instance as inspectorFlags, replacing the
			// dictionary created above.
			readingPaneFlags = inspectorFlags;

			// Both window keys map to one dictionary, so a change through either window would
			// affect both.
			return new Dictionary<ThemeWindow, Dictionary<ThemeFlag, bool>>()
			{
				{ ThemeWindow.Inspector, inspectorFlags },
				{ ThemeWindow.ReadingPane, readingPaneFlags },
			};
		}
		#endregion
		#endregion
	}
}
