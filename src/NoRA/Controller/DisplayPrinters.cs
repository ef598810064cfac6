/*
 * Turns a single event or one menu level into lines of text for the display; each printer takes
 * its data in the constructor and returns a TextLineDisplay from PrintDisplay. The event printer
 * fills slots 1 to 5 with a summary line, a type and group/detector line, detector text and group
 * text, with arrows marking whether more events lie above or below. The menu printer puts the menu
 * name in slot 1 and a window of at most four subitems in slots 2 to 5, scrolled so the selected
 * entry stays visible.
 */
using System;
using System.Collections.Generic;
using NoRA.Controller;
using NoRA.Model;
using ZenteRen;

namespace NoRA.Controller
{
    public class EventDisplayPrinter : INotifierDisplayPrinter
    {
        NoraEreignis ereignis;
        int countEreignisse;
        int countGruppen;
        int countDisplayCols;
        int index;

        public EventDisplayPrinter(NoraEreignis ereignis, int index, int nEreignisse, int nGruppen, int nDisplayCols)
        {
            this.ereignis = ereignis;
            this.index = index;
            this.countEreignisse = nEreignisse;
            this.countGruppen = nGruppen;
            this.countDisplayCols = nDisplayCols;
        }

        public TextLineDisplay PrintDisplay()
        {
            // Slot 0 is never set and stays null; slots 1 to 5 carry the text.
            string[] lines = new string[6];

            // The up arrow appears unless this is the first event and the down arrow unless it is
            // the last; otherwise a soft hyphen and tab keep the column aligned. With 3 events,
            // index 0 gets only the down arrow and index 2 only the up arrow.
            string pfeilOberhalb = (index > 0) ? "▲\t" : "\u00AD\t";
            string pfeilUnterhalb = (index < (countEreignisse - 1)) ? "▼\t" : "\u00AD\t";
            string dummyPfeil = "\u00AD\t";

            lines[1] = BuildLine1();
            lines[2] = pfeilOberhalb + " " + BuildLine2();
            lines[3] = dummyPfeil + " " + BuildLine3();
            lines[4] = dummyPfeil + " " + BuildLine4();
            lines[5] = pfeilUnterhalb + " " + BuildLine5();

            return new TextLineDisplay(lines);
        }

        /// <summary>
        /// Upper-cases the first letter, so "alarm" becomes "Alarm"; a one-letter name is left as
        /// is.
        /// </summary>
        string GetCodeName()
        {
            string codename = ereignis.Codename;
            if (codename.Length > 1)
            {
                codename = String.Format("{0}{1}", codename.ToUpper()[0], codename.Remove(0, 1));
            }
            return codename;
        }

        string BuildLine1()
        {
            return String.Format("{0}: GRUPPEN: {1}; EREIGNISSE: {2}", GetCodeName(), countGruppen, countEreignisse);
        }

        string BuildLine2()
        {
            string codename = GetCodeName();
            string ereignisTyp = DeviceTypeToString.Get(ereignis.Typ);
            string objectText = GetObjectText();

            return codename + ": " + ereignisTyp + " " + objectText;
        }

        string BuildLine3()
        {
            return GetTrimmedText(ereignis.MelderText);
        }

        /// <summary>
        /// Group is padded to four digits and detector to two: group 12 with detector 3 gives
        /// "0012/03", with detector 0 just "0012". Types that fail IsGruppe give an empty string.
        /// </summary>
        string GetObjectText()
        {
            int zentrale= ereignis.Zentrale;
            string gruppe = String.Format("{0:0000}", ereignis.Gruppe);
            string melder = String.Format("{0:00}", ereignis.Melder);

            if (!IsGruppe())
                return "";

            return (ereignis.Melder == 0) ? gruppe : gruppe + "/" + melder;
        }

        /// <summary>
        /// True for group, group-detector and detector types when group or detector is nonzero.
        /// </summary>
        bool IsGruppe()
        {
            return (((ereignis.Gruppe != 0 || ereignis.Melder != 0) && (ereignis.Typ == DeviceType.DEV_GRPMELD || ereignis.Typ == DeviceType.DEV_GRP || ereignis.Typ == DeviceType.DEV_MELD)));
        }

        string BuildLine4()
        {
            return GetTrimmedText(ereignis.GruppenText);
        }

        string BuildLine5()
        {
            return "";
        }

        /// <summary>
        /// Line breaks become spaces so the text stays on one display line; null or blank text
        /// gives "".
        /// </summary>
        string GetTrimmedText(string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                return text.Replace('\n', ' ').Trim();

            return "";
        }
    }

    public class MenuDisplayPrinter : INotifierDisplayPrinter
    {
        TextMenuItem menuItem;
        int index;

        /// <summary>
        /// Number of menu rows that fit below the title line.
        /// </summary>
        const int MENUZEILEN_SICHTBAR = 4;

        public MenuDisplayPrinter(TextMenuItem menuItem, int index)
        {
            this.menuItem = menuItem;
            this.index = index;
        }

        public TextLineDisplay PrintDisplay()
        {
            int start = 0;
            int count = 0;
            // Seven slots, all set to empty; slot 1 holds the title and slots 2 to 5 the visible
            // items.
            string[] lines = new string[7];
            InitLines(lines);
            CalcMenuPosition(ref start, ref count);
            PrintMenu(lines, start, count);
            return new TextLineDisplay(lines);
        }

        // *********************************************************************
        // Hilfsmethoden
        // *********************************************************************

        static void InitLines(string[] lines)
        {
            for (int i = 0; i < lines.Length; i++)
                lines[i] = "";
        }

        /// <summary>
        /// Picks the visible window so the selection stays on screen. With 10 items, index 1 shows
        /// items 0 to 3; index 5 gives start 5 - 3 + 1 = 3, showing 3 to 6; index 8 or 9 shows the
        /// last four, 6 to 9.
        /// </summary>
        void CalcMenuPosition(ref int start, ref int count)
        {
            int maxrows = MENUZEILEN_SICHTBAR;
            int lastValidRowIndex = maxrows - 1;
            int itemCount = menuItem.Subitems.Count;

            if (itemCount <= maxrows)
            {
                start = 0;
                count = itemCount;
            }
            else if (index < lastValidRowIndex)
            {
                start = 0;
                count = Math.Min(itemCount, MENUZEILEN_SICHTBAR);
            }
            else if (index < itemCount - 2)
            {
                start = index - lastValidRowIndex + 1;
                count = MENUZEILEN_SICHTBAR;
            }
            else
            {
                start = itemCount - maxrows;
                count = MENUZEILEN_SICHTBAR;
            }
        }

        void PrintMenu(string[] lines, int start, int count)
        {
            lines[1] = menuItem.Name + ":";

            for (int i = 0; i < count; i++)
            {
                // The selection marker is set last and wins over the scroll arrows, so a selected
                // first or last row hides its up or down arrow.
                var arrow = "\u00AD\t";
                if (i == 0 && start > 0)
                    arrow = "▲\t";

                if (i == count - 1 && count + start < menuItem.Subitems.Count)
                    arrow = "▼\t";

                if (start + i == index)
                    arrow = "►\t";

                var item = menuItem.Subitems[start + i];
                // Numbers are 1-based, matching the digit keys that select item digit minus one in
                // the menu.
                string nummer = item.ShowNumber ? String.Format("{0}: ", start + i + 1) : "";

                lines[2 + i] = arrow + " " + nummer + item.Name;
            }
        }
    }
}
