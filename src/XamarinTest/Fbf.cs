/*
 * Draws a panel with a title and eight labelled buttons, each with an LED, and keeps it at a fixed
 * 13:16 shape centred in whatever space the layout gives it. The base layout sizes a red frame
 * around an inner grid, and the derived view fills that grid with the title, white divider lines
 * and the buttons, keyed by cell id. After setProject links the view to the project's model, the
 * model calls KeyChanged, LedChanged and TextsChanged, and these copy colours and texts into each
 * button. Each button stacks a placeholder image under a real image for its LED and its key.
 * Tapping a visible key asks the user to confirm, then passes the cell id to the model's PressKey.
 */
using System;
using Xamarin.Forms;
using ZenteRen;
using ZenteRen.Api;
using Plugin.TextToSpeech;
using XamarinTest.Controls;
using System.Collections.Generic;
using SkiaSharp;
using System.Resources;
using System.Runtime.InteropServices.ComTypes;
using Xamarin.Essentials;




namespace XamarinTest
{
	/// <summary>
	/// Black outer layout holding one red, padded StackLayout, which in turn holds m_innerGrid;
	/// derived classes put their content into m_innerGrid only.
	/// </summary>
	class FatFbfBase : StackLayout
	{
		/// <summary>
		/// Protected so the derived view can define rows and columns and add children.
		/// </summary>
		protected Grid m_innerGrid;

		/// <summary>
		/// The red frame whose margin and padding are recomputed on each size change, giving the
		/// 13:16 box.
		/// </summary>
		private StackLayout m_red;

		public FatFbfBase()
		{

			// this m_red component is the basis, the rest gets added...

			m_red = new StackLayout
			{
				BackgroundColor = Color.Red, //dummy color 
				Padding = new Thickness(20)
			};


			this.BackgroundColor = Color.Black;
			this.VerticalOptions = LayoutOptions.FillAndExpand;
			this.HorizontalOptions = LayoutOptions.FillAndExpand;


			m_red.VerticalOptions = LayoutOptions.FillAndExpand;
			m_red.HorizontalOptions = LayoutOptions.FillAndExpand;

			this.Children.Add(m_red);

			m_innerGrid = new Grid { BackgroundColor = Color.Black };

			m_innerGrid.VerticalOptions = LayoutOptions.FillAndExpand;
			m_innerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;


			m_red.Children.Add(m_innerGrid);

			// Sizing happens only when SizeChanged fires; the constructor does not compute it.
			SizeChanged += Fat_SizeChanged;
		}

		void Fat_SizeChanged(object sender, EventArgs e)
		{
			UpdateLayout();
		}

		/// <summary>
		/// Picks the largest unit so that 13 units fit the width and 16 units fit the height.
		/// Example: Width 650, Height 1000 gives Height/16 = 62.5 and Width/13 = 50, so puffer =
		/// 50; the box is 650 by 800.
		/// </summary>
		private void UpdateLayout()
		{

			double puffer;
			if ((Height / 16) >= (Width / 13))
			{
				puffer = Width / 13;
			}
			else
			{
				puffer = Height / 16;
			}
			double newWidth = puffer * 13;
			double newHeight = puffer * 16;
			// Splits the leftover space equally on both sides to centre the box; in the example
			// the margin is 0 horizontally and 100 vertically.
			m_red.Margin = new Thickness((Width - newWidth) / 2, (Height - newHeight) / 2);
			// Half a unit of red shows around the inner grid, 25 in the example.
			m_red.Padding = new Thickness(puffer * 0.5);



		}
	}






	/// <summary>
	/// Panel view that the model drives through IFbfModelView; it maps model states to the colours
	/// and texts of its buttons.
	/// </summary>
	class Fbf : FatFbfBase, IFbfModelView
	{
		private FbfModel m_fbfModel;
		/// <summary>
		/// One button per cell id; the update methods loop over these keys, so only ids listed here
		/// are ever refreshed.
		/// </summary>
		private Dictionary<FBFCellID_e, FbfButton> m_cells;
		private IrasProject m_project;
		private Label m_title;


		public Fbf() : base()
		{


			// Row 0 holds the title (49 parts); the 1-part rows 1, 3, 5 and 7 hold white lines;
			// the 24-part rows 2, 4, 6 and 8 hold the button pairs, 149 parts in total.
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(49, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24, GridUnitType.Star) });

			// Two equal 595-part button columns with a 10-part column between them for the
			// vertical line.
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(595, GridUnitType.Star) });
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(595, GridUnitType.Star) });

			// Undef as the initial LedColor or ButtonColor hides that image, so a cell can start
			// with no LED or no key.
			m_cells = new Dictionary<FBFCellID_e, FbfButton>
			{
				{FBFCellID_e.BedienfeldInBetrieb, new FbfButton {CellId = FBFCellID_e.BedienfeldInBetrieb, ParentFBF = this,
					Text = Txt.Get(Text.FbfInBetrieb), LedColor = LedColor_e.Grün, ButtonColor = LedColor_e.Undef } },
				{FBFCellID_e.LoeschanlageAusgeloest, new FbfButton {CellId = FBFCellID_e.LoeschanlageAusgeloest, ParentFBF = this,
					Text = Txt.Get(Text.FbfLoeschanlAusgel), LedColor = LedColor_e.Weiss, ButtonColor = LedColor_e.Undef } },
				{FBFCellID_e.AkustischeSignaleAb, new FbfButton {CellId = FBFCellID_e.AkustischeSignaleAb, ParentFBF = this,
					Text = Txt.Get(Text.FbfAkustikAb), LedColor = LedColor_e.Weiss, ButtonColor = LedColor_e.Weiss } },
				{FBFCellID_e.UEEAb, new FbfButton {CellId = FBFCellID_e.UEEAb, ParentFBF = this,
					Text = Txt.Get(Text.FbfUEEAb), LedColor = LedColor_e.Weiss, ButtonColor = LedColor_e.Weiss } },
				{FBFCellID_e.UEEAusgeloest, new FbfButton {CellId = FBFCellID_e.UEEAusgeloest, ParentFBF = this,
					Text = Txt.Get(Text.FbfUEEAusgeloest), LedColor = LedColor_e.Weiss, ButtonColor = LedColor_e.Undef } },
				{FBFCellID_e.BrandfallSteuerungAb, new FbfButton {CellId = FBFCellID_e.BrandfallSteuerungAb, ParentFBF = this,
					Text = Txt.Get(Text.FbfBrandfallsteuAb), LedColor = LedColor_e.Weiss, ButtonColor = LedColor_e.Weiss } },
				{FBFCellID_e.BMZRueckstellen, new FbfButton {CellId = FBFCellID_e.BMZRueckstellen, ParentFBF = this,
					Text = Txt.Get(Text.FbfBMZRueck), LedColor = LedColor_e.Weiss, ButtonColor = LedColor_e.Weiss } },
				{FBFCellID_e.UEENrPruefen, new FbfButton {CellId = FBFCellID_e.UEENrPruefen, ParentFBF = this,
					Text = Txt.Get(Text.FbfUEENrPruef), LedColor = LedColor_e.Undef, ButtonColor = LedColor_e.Weiss } }

			};

			m_title = new Label
			{
				Text = Txt.Get(Text.FbfTitle),
				TextColor = Color.White,
				FontSize = Sizes.FbfLargeTextSize,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};


			// Going by the spans used here, the arguments read as row, column, row span, column
			// span, so the title fills row 0 across all three columns.
			m_innerGrid.AddChild(m_title, 0, 0, 1, 3);

			// White lines on rows 1, 3, 5 and 7 span all three columns to separate the button
			// pairs.
			m_innerGrid.AddChild(new BoxView { BackgroundColor = Color.White }, 1, 0, 1, 3);

			m_innerGrid.AddChild(new BoxView { BackgroundColor = Color.White }, 3, 0, 1, 3);

			m_innerGrid.AddChild(new BoxView { BackgroundColor = Color.White }, 5, 0, 1, 3);

			m_innerGrid.AddChild(new BoxView { BackgroundColor = Color.White }, 7, 0, 1, 3);

			// Vertical white line in the middle column, running from row 1 through row 8.
			m_innerGrid.AddChild(new BoxView { BackgroundColor = Color.White }, 1, 1, 8, 1);

			m_innerGrid.AddChild(m_cells[FBFCellID_e.BedienfeldInBetrieb], 2, 0, 1, 1);
			m_innerGrid.AddChild(m_cells[FBFCellID_e.UEEAusgeloest], 2, 2, 1, 1);

			m_innerGrid.AddChild(m_cells[FBFCellID_e.LoeschanlageAusgeloest], 4, 0, 1, 1);
			m_innerGrid.AddChild(m_cells[FBFCellID_e.BrandfallSteuerungAb], 4, 2, 1, 1);

			m_innerGrid.AddChild(m_cells[FBFCellID_e.AkustischeSignaleAb], 6, 0, 1, 1);
			m_innerGrid.AddChild(m_cells[FBFCellID_e.BMZRueckstellen], 6, 2, 1, 1);

			m_innerGrid.AddChild(m_cells[FBFCellID_e.UEEAb], 8, 0, 1, 1);
			m_innerGrid.AddChild(m_cells[FBFCellID_e.UEENrPruefen], 8, 2, 1, 1);

		}

		/// <summary>
		/// Registers this view on the project's model so that model callbacks reach it. This must
		/// run before TextsChanged, because UpdateTexts reads m_fbfModel without a null check.
		/// </summary>
		public void setProject(IrasProject _project)
		{
			m_project = _project;
			m_fbfModel = m_project.FbfModel;
			m_fbfModel.FbfModelView = this;
			UpdateTexts();
		}

		#region IFbfModelView

		public FbfModel GetModel()
		{
			return m_fbfModel;
		}

		public void ForceClose()
		{

		}

		/// <summary>
		/// Maps key state to key colour: On gives the model's colour, Off gives white, and
		/// Invisible gives Undef, which hides the key and blocks taps. Any other state leaves the
		/// colour as it is.
		/// </summary>
		public void KeyChanged()
		{
			foreach (FBFCellID_e id in m_cells.Keys)
			{
				if (m_fbfModel != null && m_fbfModel.GetKeyState(id) == LedState_e.On)
				{
					m_cells[id].ButtonColor = m_fbfModel.GetButtonColor(id);
				}
				else if (m_fbfModel != null && m_fbfModel.GetKeyState(id) == LedState_e.Off)
				{
					m_cells[id].ButtonColor = LedColor_e.Weiss;
				}
				else if (m_fbfModel != null && m_fbfModel.GetKeyState(id) == LedState_e.Invisible)
				{
					m_cells[id].ButtonColor = LedColor_e.Undef;
				}
			}

		}

		/// <summary>
		/// Same mapping for the LEDs: On gives the model's LED colour, Off gives white, and
		/// Invisible gives Undef, which hides both LED images.
		/// </summary>
		public void LedChanged()
		{
			foreach (FBFCellID_e id in m_cells.Keys)
			{
				if (m_fbfModel != null && m_fbfModel.GetLedState(id) == LedState_e.On)
				{
					m_cells[id].LedColor = m_fbfModel.GetLedColor(id);
				}
				else if (m_fbfModel.GetLedState(id) == LedState_e.Off)
				{
					m_cells[id].LedColor = LedColor_e.Weiss;
				}
				else if (m_fbfModel.GetLedState(id) == LedState_e.Invisible)
				{
					m_cells[id].LedColor = LedColor_e.Undef;
				}
			}



		}
		public void TextsChanged()
		{
			UpdateTexts();
		}

		/// <summary>
		/// A null text keeps the button's current label. When the config is active (nonzero), the
		/// title becomes the config name; this is set inside the loop, but the result is the same
		/// on every pass.
		/// </summary>
		private void UpdateTexts()
		{
			foreach (FBFCellID_e id in m_cells.Keys)
			{
				string newText = m_fbfModel.GetLedText(id);
				if (newText != null)
				{
					m_cells[id].Text = newText;
				}
				if (m_fbfModel.Config != null && m_fbfModel.Config.active != 0)
				{
					m_title.Text = m_fbfModel.Config.name;
				}
			}
		}

		#endregion


	}



	/// <summary>
	/// One panel cell: a star grid holding a label, an LED and a round key. The colour setters swap
	/// images, and Undef hides an element.
	/// </summary>
	class FbfButton : Grid
	{

		public FBFCellID_e CellId { get; set; }

		public Fbf ParentFBF { get; set; }

		private LedColor_e m_ledColor;

		private LedColor_e m_buttonColor;

		private string m_text;

		private Label m_lbltext;

		/// <summary>
		/// The dummy images are hidden placeholders with a fixed white image; the real image shares
		/// the same grid cell and is drawn over it.
		/// </summary>
		private ImageClassUsed m_dummyled;

		private ImageClassUsed m_realled;

		private ImageClassUsed m_dummybutton;

		private ImageClassUsed m_realbutton;


		// SET all properties
		public LedColor_e LedColor
		{
			get
			{
				return m_ledColor;
			}
			set
			{
				// The setter acts only on a change, so assigning the same colour again does not
				// reload the image or change visibility.
				if (m_ledColor != value)
				{
					m_ledColor = value;
					// Both images are shown first; the Undef case below hides them again.
					m_dummyled.IsVisible = true;
					m_realled.IsVisible = true;

					switch (m_ledColor)
					{

						case LedColor_e.Grün:

							m_realled.Source = App.GetResourceIMG("green_on.png");
							break;
						case LedColor_e.Gelb:

							m_realled.Source = App.GetResourceIMG("yellow_on.png");
							break;
						case LedColor_e.Rot:

							m_realled.Source = App.GetResourceIMG("red_on.png");
							break;
						case LedColor_e.Weiss:

							m_realled.Source = App.GetResourceIMG("white_on.png");
							break;
						case LedColor_e.Undef:

							m_realled.IsVisible = false;
							m_dummyled.IsVisible = false;
							break;

						// Schwarz has no LED image here, so the previous real image stays in place
						// while both images are visible.
						case LedColor_e.Schwarz:

							break;

					}
				}

			}
		}

		public LedColor_e ButtonColor
		{
			get
			{
				return m_buttonColor;
			}
			set
			{
				// Same change-only rule as LedColor; Undef hides both key images, which the tap
				// handler relies on.
				if (m_buttonColor != value)
				{
					m_buttonColor = value;

					m_dummybutton.IsVisible = true;
					m_realbutton.IsVisible = true;

					switch (m_buttonColor)
					{

						case LedColor_e.Gelb:
							m_realbutton.Source = App.GetResourceIMG("button_round_yellow.png");
							break;
						case LedColor_e.Grün:
							m_realbutton.Source = App.GetResourceIMG("button_round_green.png");
							break;
						case LedColor_e.Rot:
							m_realbutton.Source = App.GetResourceIMG("button_round_red.png");
							break;
						case LedColor_e.Schwarz:
							m_realbutton.Source = App.GetResourceIMG("button_round_black.png");
							break;
						case LedColor_e.Weiss:
							m_realbutton.Source = App.GetResourceIMG("button_round_white.png");
							break;
						case LedColor_e.Undef:

							m_realbutton.IsVisible = false;
							m_dummybutton.IsVisible = false;

							break;

					}


				}
			}
		}


		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				// Pushes the new text to the label only when it differs.
				if (m_text != value)
				{
					m_text = value;
					m_lbltext.Text = m_text;
				}
			}
		}

		// Constructor
		public FbfButton()
		{

			// Rows total 24 parts (2, 7.5, 5, 7.5, 2) and columns total 59.5 parts; zero spacing
			// keeps these proportions exact.
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.5, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(7.5, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			ColumnSpacing = 0;
			RowSpacing = 0;



			// Textelement
			m_lbltext = new Label
			{
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = Sizes.FbfSmallTextSize,
				HorizontalTextAlignment = TextAlignment.Center
			};
			this.AddChild(m_lbltext, 1, 3, 3, 1);

			// Led Element dummy
			m_dummyled = new ImageClassUsed()
			{
				Source = App.GetResourceIMG("white_on.png"),
				IsVisible = false
			};

			// Led Element
			m_realled = new ImageClassUsed();
			// The dummy is added first so the real LED draws on top of it in the same cell.
			this.AddChild(m_dummyled, 2, 1, 1, 1);
			this.AddChild(m_realled, 2, 1, 1, 1);

			//Button dummy
			m_dummybutton = new ImageClassUsed()
			{
				Source = App.GetResourceIMG("button_round_white.png"),
				IsVisible = false
			};

			//Button
			m_realbutton = new ImageClassUsed
			{
				Margin = new Thickness(0)
			};


			// Tap Gesture handling
			var tgr_btn = new TapGestureRecognizer();
			tgr_btn.Tapped += TapGestureRecognizerb_Tapped;


			// add ...
			this.AddChild(m_dummybutton, 1, 4, 3, 1);
			this.AddChild(m_realbutton, 1, 4, 3, 1);
			// The tap recognizer sits only on the real key image, which is hidden while
			// ButtonColor is Undef.
			m_realbutton.GestureRecognizers.Add(tgr_btn);



		}

		/// <summary>
		/// Acts only when a model and its Config exist, FBFFunctionComServer is nonzero and the key
		/// is visible. The dialog uses the button text as its title and places it between two
		/// confirmation texts; PressKey is awaited only when the user answers yes.
		/// </summary>
		private async void TapGestureRecognizerb_Tapped(object sender, EventArgs e)
		{
			FbfModel model = ParentFBF.GetModel();
			if (model != null && model.Config != null)
				if (model.Config.FBFFunctionComServer != 0 && ButtonColor != LedColor_e.Undef)
				{
					// Accept KeyPress only if Button is visible

					bool answer = await IRASMainPage.Instance.DisplayAlert(Text, Txt.Get(
					ZenteRen.Text.FbfConfirmationText_1) + " " + Text + " " + Txt.Get(ZenteRen.Text.FbfConfirmationText_2),
						Txt.Get(ZenteRen.Text.DialogButtonJa), Txt.Get(ZenteRen.Text.DialogButtonNein));

					if (answer == true)
					{
						await model.PressKey(CellId);  
					}
				}
		}

	}


}
