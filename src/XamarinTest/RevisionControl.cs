/*
 * A grid that splits the revision view into a left panel and a right panel, separated by a
 * draggable divider. A transparent box over the three narrow middle columns picks up pan gestures
 * and changes the left column's width. setProject stores the project and then notifies the right
 * side before the left. updateContent and OpenNoteDialog forward to one side each.
 */
using ZenteRen;
using System;
using Xamarin.Forms;


using XamarinTest.Controls;

using ZenteRen.Api;


using Xamarin.Essentials;
using ZenteRen.IrasBasicCommon.Utility;

namespace XamarinTest
{
	class RevisionControl : Grid
	{
		private IrasProject m_project;
		private RevisionContainer m_revisioncontainer;
		private RevisionControlLeftSide m_leftsidecontrol;
		private RevisionControlRightSide m_rightsidecontrol;
		private double m_panstartwidth;

		public IrasProject Project { get { return m_project; } }
		public RevisionContainer Container { get { return m_revisioncontainer; } }
		public RevisionControlLeftSide LeftSide { get { return m_leftsidecontrol; } }
		public RevisionControlRightSide RightSide { get { return m_rightsidecontrol; } }

		public RevisionControl( RevisionContainer _container )
		{
			this.m_revisioncontainer = _container;

			VerticalOptions = LayoutOptions.FillAndExpand;
			HorizontalOptions = LayoutOptions.FillAndExpand;

			RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) } );

			// The 25:75 star ratio divides whatever width the 15 absolute units leave. For
			// example, a total width of 1015 leaves 1000, giving 250 to the left panel and 750 to
			// the right.
			ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 25, GridUnitType.Star ) } );
			ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 6, GridUnitType.Absolute ) } );
			ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 3, GridUnitType.Absolute ) } );
			ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 6, GridUnitType.Absolute ) } );
			ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 75, GridUnitType.Star ) } );

			m_leftsidecontrol = new RevisionControlLeftSide( this );
			m_rightsidecontrol = new RevisionControlRightSide( this );
			var pangest = new BoxView { BackgroundColor = Color.Transparent };
			var pgr = new PanGestureRecognizer();
			pgr.PanUpdated += Pgr_PanUpdated;
			pangest.GestureRecognizers.Add( pgr );

			Children.Add( m_leftsidecontrol, 0, 0 );
			// The drag box covers row 0 and columns 1–3: gap, line, gap. This gives a 15-unit-wide
			// handle around the divider.
			this.AddChild( pangest, 0, 1, 1, 3);
			// The grey 3-unit line is added after the drag box and so sits above it.
			// InputTransparent lets touches pass through to the box beneath.
			Children.Add(new BoxView { BackgroundColor = Color.DarkGray, InputTransparent = true }, 2, 0);
			Children.Add( m_rightsidecontrol, 4, 0 );
		}

		private void Pgr_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
			// Every pan event, including each Running update, is logged with its status and total
			// offsets.
			Systemtools.ConsoleWriteLine(e.StatusType.ToString() + " -> " + e.TotalX.ToString() + " " + e.TotalY.ToString() );
			switch (e.StatusType)
			{
				case GestureStatus.Started:
					// The panel's rendered width is recorded once, as the base that every Running
					// update adds TotalX to.
					m_panstartwidth = m_leftsidecontrol.Width;
					break;
				case GestureStatus.Running:
					// TotalX counts from the start of the pan, so it is added to the width the left
					// panel had then; the width becomes absolute and is clamped to between 1 and the
					// control width minus 25; for example width 200, TotalX 30 gives 230.
					ColumnDefinitions[0].Width =  Math.Min(Math.Max(1, e.TotalX + m_panstartwidth), this.Width - 25);
					break;
				// Completed and Canceled change nothing, so the last width set during Running
				// stays in place.
				case GestureStatus.Completed:
					break;
				case GestureStatus.Canceled:
					break;
			}
		}

		/// <summary>
		/// The project is stored before the sides are notified. A side that reads Project through
		/// this control during ProjectChanged therefore sees the new value.
		/// </summary>
		public void setProject( IrasProject _project )
		{
			m_project = _project;
			m_rightsidecontrol.ProjectChanged();
			m_leftsidecontrol.ProjectChanged();		
		}

		public void updateContent()
		{
			m_leftsidecontrol.updateContent();
		}

		public void OpenNoteDialog(IRevItem _item)
		{
			RightSide.OpenNoteDialog(_item);
		}
	}
}
