/*
 * A stack layout that shows a project's revision history list, with a button above it for starting
 * a new round. The constructor only builds the button grid and the list. setProject must run
 * before a tap or a button click, because both read m_project; it also binds the list to the
 * project's observable history collection. Tapping an entry while help mode is off switches the
 * poll mode to Events for that revision id and asks the owning RevisionContainer to refresh. The
 * button asks for confirmation first and then calls revisionStart on the alarm model.
 */
using ZenteRen;
using Rg.Plugins.Popup.Contracts;
using System;
using Xamarin.Forms;
using Plugin.Settings;
using ZenteRen.IrasBasicCommon.Utility;
using XamarinTest.Controls;

namespace XamarinTest
{
    class RevisionArchiveControl : StackLayout, IListTap
    {


        ListView m_listviewRevArchiveItems;
        Grid m_buttonGrid;
        IrasProject m_project;
        RevisionContainer m_container;


        public RevisionArchiveControl(RevisionContainer _container)
        {
            // Kept so a tapped entry can make the container re-evaluate which view to show.
            m_container = _container;
            BackgroundColor = IrasColors.GliederungselementBackground;
            VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            m_buttonGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition(){Height = new Xamarin.Forms.GridLength( Sizes.RevArchiveButtonNewHeight ) }
                }
            };

            var buttonNew = new Button()
            {
                BackgroundColor = IrasColors.ButtonColor,
                Text = Txt.Get(Text.RevArchiveButtonNew),
                TextColor = IrasColors.ButtonTextColor,
                FontSize = Sizes.RevArchiveButtonNewFontSize,
                Margin = new Thickness(Sizes.RevArchiveButtonNewMargin),
                Padding = new Thickness(0),
            };
            buttonNew.Clicked += ButtonNew_Clicked;

            // Each cell comes from RevHistoryListCell, bound to the entries of the collection set
            // in setProject.
            m_listviewRevArchiveItems = new ListView(GlobalSettings.ListViewCachingStrategy)
            {
                RowHeight = Sizes.RevArchiveListCellHeight,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                ItemTemplate = new DataTemplate(typeof(RevHistoryListCell)),
                Margin = new Thickness(5),
            };


            // Places the button in the single grid row (cell 0,0, span 1x1) under the help key
            // "RevArchiveButtonNew".
            Help.CreateHelper(m_buttonGrid, buttonNew, "RevArchiveButtonNew", 0, 0, 1, 1);
            Children.Add(m_buttonGrid);
            // The list's helper grid takes Star height, so it fills the space left under the
            // button row.
            Children.Add(Help.CreateHelperGrid(m_listviewRevArchiveItems, "RevisionArchiveList", GridUnitType.Star));
        }

        public void ItemTapped(object Sender)
        {
            // In help mode a tap does nothing here, so a tap meant for help does not change the
            // poll mode.
            if (!Help.Instance.IsHelping)
            {
                var item = Sender as RevHistoryElement;
                // Events mode with the tapped revision id means updateContent in the container
                // will show the events view for that revision.
                m_project.Api.SetRevisionPollMode(ZenteRen.RevisionRequestType_e.Events, Convert.ToInt32(item.RevID));
                m_container.updateContent();
            }
        }

        async void ButtonNew_Clicked(object sender, EventArgs e)
        {
            string warnung = "";
            // Projects whose API version is below 13 get their own warning text; any version from
            // 13 on gets the standard warning.
            if (m_project.Api.ApiVersion < 13)
            {
                warnung = Txt.Get(Text.DialogNeueWartungWarnungApiAlt);
            }
            else
            {
                warnung = Txt.Get(Text.DialogNeueWartungWarnung);
            }


            var answer = await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung),
                        warnung,
                        Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonNein));
            // Only the Ja button returns true; Nein leaves the project untouched.
            if (answer)
            {
                m_project.AlarmModel.revisionStart();
            }
        }

        /// <summary>
        /// Projekt setzen => Revision lesen und Eventliste bilden
        /// </summary>
        /// <param name="_project"></param>
        public void setProject(IrasProject _project)
        {
            m_project = _project;
            // The list shows the project's collection directly, so changes to that collection
            // appear without another call here.
            m_listviewRevArchiveItems.ItemsSource = _project.Api.ObservableRevisionHistoryElements.Collection;
        }


    }
}
