/*
 * Holds a private copy of the given lines, so later changes to the caller's array don't show;
 * GetLine throws for an index outside it.
 */
using System;

namespace NoRA.Controller
{
	public class TextLineDisplay : ITextLineDisplay
	{
		private string[] lines;

		public TextLineDisplay(string[] lines)
		{
			this.lines = new string[lines.Length];
			Array.Copy(lines, this.lines, lines.Length);
		}

		public string GetLine(int index)
		{
			return lines[index];
		}
	}
}
