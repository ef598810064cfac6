/*
 * Builds the event content area, registers itself as the static Instance and starts on the first
 * navigation entry with an empty project. When the tab or content mode changes,
 * Instance_TabChanged shows only the view for the current mode, turns history and
 * detector-pollution polling on or off, and starts or stops the elevated FBF and revision
 * activities on the project Api.
 */
using ZenteRen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ZenteRen.EventItem;

namespace XamarinTest
{
    partial class Content_Event : StackLayout, IAlarmModelView, ICachedMediaFileProgessListener, XamarinTest.IActiveWBProjChanged
    {
        OverView m_overviewlistsource;
        ListView m_listviewOverview;
        ListView m_listviewEvents;
        Label m_eventtext, m_ebene, m_page;
        XamarinTest.Controls.SkiaImage m_imageview;
        ImageClassUsed m_cambuttonimage;
        ImageClassUsed m_adddocsbuttonimage;
        ImageClassUsed m_printerimage;
        ImageClassUsed m_fingerimage;
        ImageClassUsed m_buttonswitchoverview;
        Entry m_searchtext;
        Grid m_searchgrid, m_rightgrid, m_eventGrid, m_naviGrid;
        RevisionContainer m_revisioncontainer;
        HistoryControl m_historyControl;
        DetectorPollutionControl m_detectorPollutionControl;
        XamarinTest.Controls.GeneratedDocsControl m_generatedDocsControl;
        Fat m_fat;
        Fbf m_fbf;
        /// <summary>
        /// Holds one view per content mode; Instance_TabChanged makes only the entry whose key
        /// equals ContentMode visible.
        /// </summary>
        Dictionary<ContentMode_e, View> m_contentviews;
        IrasProject m_irasproject;
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed Content_Event.
        /// </summary>
        public static Content_Event Instance;
        /// <summary>
        /// The constructor assigns this field directly, which bypasses the ContentMode setter and
        /// so does not call UiChanged during construction.
        /// </summary>
        ContentMode_e m_contentMode;
        /// <summary>
        /// Only these modes trigger UiChanged when set; switching to Alert does not.
        /// </summary>
        public ContentMode_e ContentMode { get { return m_contentMode; } set { if (m_contentMode != value) { m_contentMode = value; switch (m_contentMode) { case ContentMode_e.History: case ContentMode_e.DetectorPollution: case ContentMode_e.Revision: case ContentMode_e.Fbf: case ContentMode_e.Files: case ContentMode_e.Fat: case ContentMode_e.GeneratedDocs: case ContentMode_e.Events: UiChanged(); break; } } } }
        /// <summary>
        /// Together with m_lastMode, this records the tab and mode last applied by
        /// Instance_TabChanged, so repeated calls with no change do nothing.
        /// </summary>
        int m_lastTab;
        ContentMode_e m_lastMode;
        EventInfoDetail m_lastselectevent;
        View m_webcambuttonhelp;
        View m_adddochsbuttonhelp;
        View m_printerbuttonhelp;
        View m_fingerbuttonhelp;
        CancellationTokenSource m_webcamtokensource;
        private volatile Boolean _isShowingCamaeraImage;
        private string _currentCam;
        string m_oldEventsearchtext;
        int m_searchEventIndex;
        EventItem m_selectedEvent;


        public Content_Event()
        {
            // Events is the starting mode, so the Events view is the one Instance_TabChanged shows
            // at first.
            this.m_contentMode = ContentMode_e.Events;
            PerformLayout();
            Margin = new Thickness(25, 0, 0, 0);
            Instance = this;

            NavBar.Instance.SelectElement(0); //this must be after contentview is created

            // Until a real project replaces this, the AlarmModel and Api calls in
            // Instance_TabChanged go to the empty project.
            m_irasproject = IrasProject.Empty;
        }


        private void Instance_TabChanged()
        {
            if(m_irasproject.AlarmModel.CurrentTab != m_lastTab || ContentMode != m_lastMode)
            {
                m_lastTab = m_irasproject.AlarmModel.CurrentTab;
                m_lastMode = ContentMode;
                // All is used only for its side effect; the lambda returns true every time, so
                // every view is visited.
                m_contentviews.All(c => { c.Value.IsVisible = c.Key == ContentMode; return true; });
                // Each poll receives true only in its own mode, and false in every other mode.
                m_irasproject.AlarmModel.PollHistory(ContentMode_e.History == ContentMode);
                m_irasproject.AlarmModel.PollDetectorPollution(ContentMode_e.DetectorPollution == ContentMode);


                // FBF activity also stays running while the single-launch FBF page is shown, even
                // in another mode.
                if (ContentMode == ContentMode_e.Fbf || XamarinTest.Controls.SingleLaunchPage.FBFIsShown)
                {
                    m_irasproject.Api.StartElevatedFBFActivity();
                }
                else
                {
                    m_irasproject.Api.StopElevatedFBFActivity();
                }

                if (ContentMode == ContentMode_e.Revision)
                {
                    // bearbeitungsmodus editing notify Api
                    m_irasproject.Api.StartRevisionActivity();
                }
                else
                {
                    m_irasproject.Api.StopRevisionActivity();
                }
            }
        }

    }
}
