/*
 * A one-cell grid that stacks the view of the current round (RevisionControl) and the archive view
 * (RevisionArchiveControl) in the same cell. updateContent shows exactly one of them, chosen by
 * the project's request type. setProject hands the project to both children and then refreshes the
 * view; it must come before any updateContent, because that method reads m_irasproject. A refresh
 * happens whenever the container becomes visible, when the revision state changes, and when the
 * archive reports a tap.
 */
using ZenteRen;
using ZenteRen.Api;
using ZenteRen.IrasBasicCommon.Utility;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace XamarinTest
{
    class RevisionContainer : Grid
    {
        RevisionControl m_revisionControl;
        RevisionArchiveControl m_revisionArchiveControl;
        IrasProject m_irasproject;

        public RevisionContainer()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            m_revisionControl = new RevisionControl(this);
            m_revisionArchiveControl = new RevisionArchiveControl(this);
            Children.Add(m_revisionControl, 0, 0);
            // Both children share cell 0,0, so only their IsVisible flags decide which one is
            // seen.
            Children.Add(m_revisionArchiveControl, 0, 0);
            PropertyChanged +=RevisionContainer_PropertyChanged;
        }

        /// <summary>
        /// Wenn der Container beim anzeigen ist => Auffrischen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RevisionContainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to IsVisible that ends in true triggers a refresh; hiding the
            // container changes nothing.
            if(e.PropertyName == "IsVisible")
            {
                if (this.IsVisible)
                {
                    updateContent();
                }
            }
        }

        public void openRevisionNoteDialog(IRevItem _revovitem)
        {
            m_revisionControl.OpenNoteDialog(_revovitem);
        }

        internal void setProject(IrasProject _proj)
        {
            m_irasproject = _proj;
            m_revisionControl.setProject(_proj);
            m_revisionArchiveControl.setProject(_proj);
            //Umschalter laden
            updateContent();
        }

        public void updateContent()
        {
            // A box that keeps its rounds but has none yet (no state, no round to poll) offers
            // only the archive, whose button starts the first round.
            if (m_irasproject.AlarmModel.Requesttype == RevisionRequestType_e.Events && m_irasproject.Api.RevisionPollID == 0 && m_irasproject.Api.GetRevisionState() == RevisionState.None && m_irasproject.Api.BoxFeatures.HasRevisionHistory())
            {
                // Switching to History makes the switch below show the archive view instead of an
                // empty events view.
                m_irasproject.Api.SetRevisionPollMode(RevisionRequestType_e.History);
            }
            switch (m_irasproject.AlarmModel.Requesttype)
            {
                case ZenteRen.RevisionRequestType_e.History:
                    m_revisionControl.IsVisible = false;
                    m_revisionArchiveControl.IsVisible = true;
                    break;
                case RevisionRequestType_e.Events:
                    m_revisionControl.IsVisible = true;
                    m_revisionArchiveControl.IsVisible = false;
                    // The events view is refreshed only when it becomes the visible one.
                    m_revisionControl.updateContent();
                    break;
                // Any other request type leaves both visibility flags as they were.
                default:
                    break;
            }
        }

        /// <summary>
        /// A new state may change the view (a round started from the archive shows its events).
        /// </summary>
        public void RevisionStateChanged()
        {
            updateContent();
            // The revision buttons are updated after updateContent, so they reflect the view that
            // was just chosen.
            m_revisionControl.RightSide.UpdateRevisionButtons();
        }

        public void UiChanged()
        {
            // Updates only the revision buttons and leaves the choice of view unchanged.
            m_revisionControl.RightSide.UpdateRevisionButtons();
        }
    }
}
