/*
 * Shows a detector pollution list under a header row with a status label, a refresh icon and an
 * export icon. setProject must run before any tap or scroll, because each handler reads m_project
 * and the status label and list only get data from it. Scrolling to the last shown item asks the
 * model for more items, so the list grows in pages.
 */
using ZenteRen;
using System;
using Xamarin.Forms;

namespace XamarinTest
{
	class DetectorPollutionControl : Grid
	{
		/// <summary>
		/// Its ItemsSource is set only in setProject.
		/// </summary>
		ListView m_listviewDetectorPollution;
		IrasProject m_project;
		/// <summary>
		/// Kept so setProject can give the status label its binding context.
		/// </summary>
		Label m_statuslbl;


		public DetectorPollutionControl()
		{

			// settings
			this.ColumnSpacing = 0;
			this.BackgroundColor = IrasColors.GliederungselementBackground;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.RowSpacing = -5;

			// rows
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
			// This is the only star row, so it takes all height left after the 55-unit header,
			// whatever its weight.
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(90, GridUnitType.Star) }); // ListView

			// columns
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(150, GridUnitType.Absolute) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55, GridUnitType.Absolute) });

			Image exportImage = new Image
			{
				HeightRequest = 50,
				WidthRequest = 50,
				Source = App.GetResourceIMG("export.png"),
				VerticalOptions = LayoutOptions.End,
			};

			Image refrechImage = new Image
			{
				HeightRequest = 50,
				WidthRequest = 50,
				Source = App.GetResourceIMG("refresh.png"),
				VerticalOptions = LayoutOptions.End,
			};

			//Create an TapGestureRecognizer.
			var tgrExport = new TapGestureRecognizer();
			tgrExport.Tapped += Export_Clicked;
			exportImage.GestureRecognizers.Add(tgrExport);
			//Create an TapGestureRecognizer.
			var tgrFresh = new TapGestureRecognizer();
			tgrFresh.Tapped += Refreshtap_Tapped;
			refrechImage.GestureRecognizers.Add(tgrFresh);

			Label label_state = new Label
			{
				HeightRequest = 50,
				WidthRequest = 50,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
			};
			// The path is resolved against the project's Api once setProject sets the binding
			// context, so the label stays empty until then.
			label_state.SetBinding(Label.TextProperty, "DetectorPollutionSateText");
			m_statuslbl = label_state;

			Label label = new Label
			{
				HeightRequest = 50,
				WidthRequest = 50,
				VerticalTextAlignment = TextAlignment.Center,
				Text = Txt.Get(Text.PollutionTextState) + " ",
				HorizontalTextAlignment = TextAlignment.End,
			};

			m_listviewDetectorPollution = new ListView(GlobalSettings.ListViewCachingStrategy)
			{
				ItemTemplate = new DataTemplate(typeof(DetectorPollutionListCell)),
				RowHeight = 35,
				Margin = new Thickness(5),
			};

			m_listviewDetectorPollution.ItemAppearing += M_listviewDetectorPollution_ItemAppearing;

			// The counter goes up by one with each header control placed. It ends at 5, which
			// matches the five columns, and that value is passed along with the list.
			int row = 0;
			this.AddChild(new BoxView { BackgroundColor = IrasColors.GliederungselementBackground }, 0, row++, 1, 5);

			Help.CreateHelper(this, label, "Pollution_status", row++, 0);

			Help.CreateHelper(this, label_state, "Pollution_status", row++, 0);
			Help.CreateHelper(this, refrechImage, "Pollution_refreshicon", row++, 0);
			Help.CreateHelper(this, exportImage, "Pollution_exporticon", row++, 0);

			Help.CreateHelper(this, m_listviewDetectorPollution, "Pollution_detectorlist", 0, 1, row, 1);
		}

		private void M_listviewDetectorPollution_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			if (e.Item != null)
			{
				// Paging only starts once at least one full step is shown. For example, with
				// ItemsPerStep 20 and 20 shown items, reaching the 20th item calls AddMore. With
				// 15 shown items nothing more is requested.
				if (m_project.AlarmModel.DetectorPollution.ShownItems.Count >= m_project.AlarmModel.DetectorPollution.ItemsPerStep)
				{
					// Matching on ID rather than position means only the last shown element
					// triggers AddMore.
					if ((e.Item as DetectorPollutionElement).ID == m_project.AlarmModel.DetectorPollution.ShownItems[m_project.AlarmModel.DetectorPollution.ShownItems.Count - 1].ID)
					{
						m_project.AlarmModel.DetectorPollution.AddMore();
					}
				}
			}
		}

		private void Refreshtap_Tapped(object sender, EventArgs e)
		{
			m_project.Api.DetectorPollutionRefresh();
		}

		internal void setProject(IrasProject _proj)
		{
			m_project = _proj;

			// Binding to the Api lets the status text update itself through
			// DetectorPollutionSateText.
			m_statuslbl.BindingContext = _proj.Api;
			m_listviewDetectorPollution.ItemsSource = _proj.AlarmModel.DetectorPollution.ShownItems;
		}

		void Export_Clicked(object sender, EventArgs e)
		{

			// URL
			var url = m_project.Api.GetDetectorPollutionExportRequest();
			// dateiname file
			string filename = Txt.Get(Text.ExportPollutionFilePrefix) + DateTime.Now.ToString("yyyy_MM_dd_HHmmss") + ".csv";
			ZenteRen.Utility.Download.downloadExport(url, filename, "text/csv", m_project, null);
		}
	}
}
