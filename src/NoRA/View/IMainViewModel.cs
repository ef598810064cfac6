/*
 * Defines the bindable state of a main screen: connection text and colour, visibility switches for
 * the logo, the text lines and the input area, fixed display lines, two input fields with their
 * own visibility and colours, summary status colours and a lock image. Every property is settable,
 * so a controller writes values into it and then calls UpdateCommandsCanExecute to have command
 * enablement re-evaluated.
 */
using Xamarin.Forms;
using NoRA.Controller;

namespace NoRA.View
{
    public interface IMainViewModel
    {
		string ConnectionText { get; set; }
		Color ConnectionColor { get; set; }

		bool DisplayShowLogo { get; set; }
		bool DisplayShowTextlines { get; set; }
		bool DisplayShowInput { get; set; }

		/// <summary>
		/// The interface holds six separate line properties, so at most six lines can be shown and
		/// any source has to be mapped onto them.
		/// </summary>
		string DisplayZeile1 { get; set; }
		string DisplayZeile2 { get; set; }
		string DisplayZeile3 { get; set; }
		string DisplayZeile4 { get; set; }
		string DisplayZeile5 { get; set; }
		string DisplayZeile6 { get; set; }

		string InputTitle { get; set; }
		string InputLabel1 { get; set; }
		string InputLabel2 { get; set; }

		string InputEntryText1 { get; set; }
		bool EntryIsVisible1 { get; set; }

		string InputEntryText2 { get; set; }
		bool EntryIsVisible2 { get; set; }

		Color EntryBgColor1 { get; set; }
		Color EntryBgColor2 { get; set; }

		Color EntryTxtColor1 { get; set; }
		Color EntryTxtColor2 { get; set; }

		Color SammelFeuerColor { get; set; }
		Color SammelStoerungColor { get; set; }
		Color SammelAbschaltungColor { get; set; }
		Color SammelTestColor { get; set; }
		Color BetriebColor { get; set; }

		ImageSource StatusLockImg { get; set; }
		bool ShowProjectSettingsButton { get; set; }
		void UpdateCommandsCanExecute();

    }

}
