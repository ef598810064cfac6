/*
 * Builds one text line for a display of fixed width: a field for each level that has events, a
 * menu field, and the current time right-aligned in the columns left over. Each PrintLine call
 * reads the events and state passed to the constructor and the clock at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NoRA.Model;
using System.Text;
using System.Globalization;

namespace NoRA.Controller
{
	public class StatusLinePrinter
	{
		private bool menuActive;
		private int activeLevel;
		private int countDisplayCols;
		private List<NoraEreignis> allEvents;
		private List<NoraAnzeigeEbene> allLevels;

		public StatusLinePrinter(List<NoraEreignis> allEvents, List<NoraAnzeigeEbene> allLevels, int activeLevel, bool menuActive, int nDisplayCols)
		{
			this.allEvents = allEvents;
			this.allLevels = allLevels;
			this.activeLevel = activeLevel;
			this.menuActive = menuActive;
			countDisplayCols = nDisplayCols;

			// Workaround for SettingsPage Layout-Design-View
			this.allEvents = this.allEvents ?? new List<NoraEreignis>();
			this.allLevels = this.allLevels ?? new List<NoraAnzeigeEbene>();
		}

    public string PrintLine() 
    {
      var displayString = new StringBuilder("|");
      AppendCategories(displayString);
      AppendMenu(displayString);
      AppendDateTime(displayString);
      return displayString.ToString();
    }

		/// <summary>
		/// A level's name is shown only when some event has that level. Levels without events add
		/// nothing, because AppendItem skips empty text.
		/// </summary>
		private void AppendCategories(StringBuilder str)
		{
			foreach (var level in allLevels)
			{
				bool activeCategory = allEvents.Where(e => e.Ebene == level.Id).Any();
				bool activeLevel = this.activeLevel == level.Id;
				string levelName = activeCategory ? level.Name : "";
				AppendItem(str, levelName, activeLevel, activeCategory);
			}
		}

		private void AppendMenu(StringBuilder str)
		{
			AppendItem(str, "Menü", menuActive, true);
		}

		/// <summary>
		/// Markers wrap the active item; otherwise a soft hyphen stands on each side, so both cases
		/// add the same number of characters. For example, an active level "A" with events gives
		/// "►A◄|".
		/// </summary>
		private void AppendItem(StringBuilder str, string text, bool marker, bool separator)
		{
			if (!string.IsNullOrWhiteSpace(text))
			{
				str.Append(marker ? "►" : "\u00AD");
				str.Append(text);
				str.Append(marker ? "◄" : "\u00AD");
				if (separator)
				{
					str.Append("|");
				}
			}
		}

		private void AppendDateTime(StringBuilder str)
		{
			int lenLongDate = "Donnerstag, 16. September 2016 13:44:28".Length;
			int lenShortDate = "16.10.2016 13:44:28".Length;
			// Remaining columns never go below 0, so a full line gets no date; levels beyond the
			// display width are cut off.
			int remaining = Math.Max(0, countDisplayCols - str.Length);
			str.Length = Math.Min(str.Length, countDisplayCols);
			DateTime dt = DateTime.Now;
			string format = string.Empty;
			CultureInfo culture = new CultureInfo("de-DE");

			// The two sample strings are 39 and 19 characters long. With 80 columns and 30 used,
			// remaining is 50 and the full date is written; with 25 the short form is used, with
			// 10 only the time, and below 8 just spaces.
			if (remaining >= lenLongDate) format = "F";
			else if (remaining >= lenShortDate) format = "G";
			else if (remaining >= 8) format = "HH:mm:ss";

			// PadLeft fills remaining, so a line that was not cut off ends exactly at
			// countDisplayCols.
			str.Append((format.Length > 0 ? dt.ToString(format, culture) : string.Empty).PadLeft(remaining));
		}
	}
}
