/*
 * Shows an on-screen copy of a panel driven by a FatModel: a 136x70 pixel text display drawn with
 * SkiaSharp, four status LEDs and four round touch buttons. setProject binds the view to a
 * project's model and registers it as that model's view. The model then calls LedChanged and
 * DisplayChanged, which swap LED pictures and redraw the display buffer. The buffer m_skbitmap is
 * filled pixel by pixel from FatCharset glyphs and reaches the screen only when InvalidateSurface
 * triggers M_skview_PaintSurface, which scales it to the view and draws a logo on top while the
 * model reports an idle display. The logo comes from the project's database file or else an
 * embedded resource, and m_bmplock keeps loading and painting from touching it at the same time.
 */
using ZenteRen;
using ZenteRen.IrasBasicCommon.Utility;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace XamarinTest
{
	//-------------------------------------------------------------------------
	class Fat : FatFbfBase, IFatModelView
	{
		/// <summary>
		/// Source of the FatModel, user settings and logo URL; while it is null, setLogoBitmap can
		/// only use the embedded logo.
		/// </summary>
		private IrasProject m_project;
		/// <summary>
		/// Model feeding this view; null until setProject, and the paint handler draws nothing
		/// while it is null.
		/// </summary>
		private FatModel m_fatmodel;

		/// <summary>
		/// Per LED or button, the picture layered above a fixed white picture in the grid;
		/// LedChanged swaps its Source. Only these eight keys are shown; FatLed.Blink is read as a
		/// blink phase but has no picture.
		/// </summary>
		private Dictionary<FatModel.FatLed, ImageClassUsed> m_leds;
		/// <summary>
		/// Lit and unlit pictures for every key of m_leds; LedChanged indexes both maps without a
		/// check, so each must hold all eight keys.
		/// </summary>
		private Dictionary<FatModel.FatLed, ImageSource> m_leddrawableon, m_leddrawableoff;

		private SKCanvasView m_skview;
		/// <summary>
		/// Display buffer of 136x70 pixels, written by clearBitMap, printBitMapSpacer and
		/// PrintBitMapLine and stretched over the whole canvas when painted.
		/// </summary>
		private SKBitmap m_skbitmap;		
		/// <summary>
		/// Logo drawn over the idle display; replaced only by setLogoBitmap, under m_bmplock.
		/// </summary>
		private SKBitmap m_logobmp;
		/// <summary>
		/// Margins in buffer pixels: text starts 4 columns from the left and 3 rows from the top,
		/// and the paint handler scales the same margins to place the logo.
		/// </summary>
		private const int DisplayBorderHeight = 3;
		private const int DisplayBorderWidth = 4;
		/// <summary>
		/// Guards m_logobmp, so the paint handler never reads its size or pixels while
		/// setLogoBitmap is replacing it.
		/// </summary>
		private object m_bmplock = new object();

		/// <summary>
		/// Set once the embedded logo has been decoded, so it is not decoded again on every display
		/// update; setProject clears it.
		/// </summary>
		private bool m_staticpicloaded;
		/// <summary>
		/// FatLogoID of the database logo last handled; 0 until one is handled, so any non-zero ID
		/// that differs from it triggers a fetch.
		/// </summary>
		private int m_lastid;

		//-------------------------------------------------------------------------
		public Fat() : base()
		{
			// None of the eight overlay pictures has a Source yet, so the white picture under each
			// one shows until the first LedChanged call.
			m_leds = new Dictionary<FatModel.FatLed, ImageClassUsed>();
			m_leddrawableon = new Dictionary<FatModel.FatLed, ImageSource>();
			m_leddrawableoff = new Dictionary<FatModel.FatLed, ImageSource>();

			m_leds.Add(FatModel.FatLed.Betrieb, new ImageClassUsed());
			m_leds.Add(FatModel.FatLed.Alarm, new ImageClassUsed());
			m_leds.Add(FatModel.FatLed.Stoerung, new ImageClassUsed());
			m_leds.Add(FatModel.FatLed.Abschaltung, new ImageClassUsed());
			m_leds.Add(FatModel.FatLed.ButtonAnzeigeebene, new ImageClassUsed());
			m_leds.Add(FatModel.FatLed.ButtonSummerAb, new ImageClassUsed());
			m_leds.Add(FatModel.FatLed.ButtonWeitereMeldungenTop, new ImageClassUsed());
			m_leds.Add(FatModel.FatLed.ButtonWeitereMeldungenBot, new ImageClassUsed());

			// Buttons use a yellow round picture when lit and the same white round picture that
			// lies beneath them when unlit; Stoerung and Abschaltung share the yellow LED picture.
			m_leddrawableon.Add(FatModel.FatLed.Betrieb, App.GetResourceIMG("green_on.png"));
			m_leddrawableon.Add(FatModel.FatLed.Alarm, App.GetResourceIMG("red_on.png"));
			m_leddrawableon.Add(FatModel.FatLed.Stoerung, App.GetResourceIMG("yellow_on.png"));
			m_leddrawableon.Add(FatModel.FatLed.Abschaltung, App.GetResourceIMG("yellow_on.png"));
			m_leddrawableon.Add(FatModel.FatLed.ButtonAnzeigeebene, App.GetResourceIMG("button_round_yellow.png"));
			m_leddrawableon.Add(FatModel.FatLed.ButtonSummerAb, App.GetResourceIMG("button_round_yellow.png"));
			m_leddrawableon.Add(FatModel.FatLed.ButtonWeitereMeldungenTop, App.GetResourceIMG("button_round_yellow.png"));
			m_leddrawableon.Add(FatModel.FatLed.ButtonWeitereMeldungenBot, App.GetResourceIMG("button_round_yellow.png"));

			m_leddrawableoff.Add(FatModel.FatLed.Betrieb, App.GetResourceIMG("white_on.png"));
			m_leddrawableoff.Add(FatModel.FatLed.Alarm, App.GetResourceIMG("white_on.png"));
			m_leddrawableoff.Add(FatModel.FatLed.Stoerung, App.GetResourceIMG("white_on.png"));
			m_leddrawableoff.Add(FatModel.FatLed.Abschaltung, App.GetResourceIMG("white_on.png"));
			m_leddrawableoff.Add(FatModel.FatLed.ButtonAnzeigeebene, App.GetResourceIMG("button_round_white.png"));
			m_leddrawableoff.Add(FatModel.FatLed.ButtonSummerAb, App.GetResourceIMG("button_round_white.png"));
			m_leddrawableoff.Add(FatModel.FatLed.ButtonWeitereMeldungenTop, App.GetResourceIMG("button_round_white.png"));
			m_leddrawableoff.Add(FatModel.FatLed.ButtonWeitereMeldungenBot, App.GetResourceIMG("button_round_white.png"));

			//-------------------------------------------------------
			// Aufbau des gesamten GUI und seiner Farben

			//Vertical
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(17, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(5, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
			m_innerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(83, GridUnitType.Star) });

			//Horizontal
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15, GridUnitType.Star) });
			m_innerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });

			// The AddChild calls here take the view, then row, column, row span and column span,
			// which fits the counts defined for each grid: the title spans all five columns of row
			// 0, the display spans rows 2 to 4 of the middle column, and the button panel fills
			// row 6.
			var label = new Label
			{
				Text = Txt.Get(Text.FatTitle),
				TextColor = Color.White,
				FontSize = XamarinTest.Controls.Sizes.FatLargeTextSize,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			m_innerGrid.AddChild(label, 0, 0, 1, 5);

			var ueberlabel = new Label
			{
				Text = Txt.Get(Text.FatUeberDisplay),
				FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize,
				TextColor = Color.White
			};
			m_innerGrid.AddChild(ueberlabel, 1, 2, 1, 1);

			// White strips in the thin 1-star row 3, between the first and last message labels, on
			// both sides of the display.
			m_innerGrid.AddChild(new BoxView
			{
				BackgroundColor = Color.White
			}, 3, 1, 1, 1);

			m_innerGrid.AddChild(new BoxView
			{
				BackgroundColor = Color.White
			}, 3, 3, 1, 1);

			var firstlabel = new Label
			{
				Text = Txt.Get(Text.FatErsteMeldung),
				FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center
			};
			m_innerGrid.AddChild(firstlabel, 2, 1, 1, 1);

			var lastlabel = new Label
			{
				Text = Txt.Get(Text.FatLetzteMeldung),
				FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize,
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center
			};
			m_innerGrid.AddChild(lastlabel, 4, 1, 1, 1);

			var grid = new Grid
			{
				BackgroundColor = Color.Black,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			// Nested panel for buttons, logos and LEDs, with the 8 rows and 11 columns defined
			// below.
			m_innerGrid.AddChild(grid, 6, 0, 1, 5);

			     //Vertical
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(11, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(11, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });

			     //Horizontal
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(49, GridUnitType.Star) });

			//ButtonEvents
			var clickTop = new TapGestureRecognizer();
			var clickBot = new TapGestureRecognizer();
			var clickEbene = new TapGestureRecognizer();
			var clickSummer = new TapGestureRecognizer();
			// Taps are handled only by the four overlay pictures from m_leds. They lie above the
			// white base pictures, which have no recognizer.
			clickTop.Tapped += TapGestureRecognizerWeitereMeldungenOben_Tapped;
			clickBot.Tapped += TapGestureRecognizerWeitereMeldungenUnten_Tapped;
			clickEbene.Tapped += TapGestureRecognizerAnzeigeEbene_Tapped;
			clickSummer.Tapped += TapGestureRecognizerSummerAb_Tapped;
			m_leds[FatModel.FatLed.ButtonWeitereMeldungenTop].GestureRecognizers.Add(clickTop);
			m_leds[FatModel.FatLed.ButtonWeitereMeldungenBot].GestureRecognizers.Add(clickBot);
			m_leds[FatModel.FatLed.ButtonAnzeigeebene].GestureRecognizers.Add(clickEbene);
			m_leds[FatModel.FatLed.ButtonSummerAb].GestureRecognizers.Add(clickSummer);

			//Button 1
			grid.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("button_round_white.png") }, 2, 3, 1, 1);
			// The base picture is added first, so the overlay added into the same cell afterwards
			// is drawn above it.
			grid.AddChild(m_leds[FatModel.FatLed.ButtonWeitereMeldungenTop], 2, 3, 1, 1);

			//Button 2
			grid.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("button_round_white.png") }, 2, 7, 1, 1);
			grid.AddChild(m_leds[FatModel.FatLed.ButtonAnzeigeebene], 2, 7, 1, 1);

			//Button 3
			grid.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("button_round_white.png") }, 6, 3, 1, 1);
			grid.AddChild(m_leds[FatModel.FatLed.ButtonWeitereMeldungenBot], 6, 3, 1, 1);

			//Button 4
			grid.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("button_round_white.png") }, 6, 7, 1, 1);
			grid.AddChild(m_leds[FatModel.FatLed.ButtonSummerAb], 6, 7, 1, 1);

			// White bar across all 11 columns of the panel's top row.
			grid.AddChild(new BoxView
			{
				BackgroundColor = Color.White
			}, 0, 0, 1, 11);

			//Labels
			var labelAnzeigeBtn = new Label { Text = Txt.Get(Text.FatAnzeigeebene), FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
			grid.AddChild(labelAnzeigeBtn, 1, 6, 1, 3);

			var labelSummerBtn = new Label { Text = Txt.Get(Text.FatSummerAb), FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
			grid.AddChild(labelSummerBtn, 5, 6, 1, 3);

			var labelWeitereBtn = new Label { Text = Txt.Get(Text.FatWeitereMeldungen), FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
			// Sits between the up and down buttons, which are in rows 2 and 6 of column 3.
			grid.AddChild(labelWeitereBtn, 3, 1, 3, 3);

			//Konnektoren
			grid.AddChild(new BoxView
			{
				BackgroundColor = Color.White
			}, 4, 6, 1, 3);
			// Vertical white lines in the 1-star columns 5 and 9, over rows 1 to 7; the box before
			// them is a horizontal line in the 1-star row 4, columns 6 to 8.
			grid.AddChild(new BoxView
			{
				BackgroundColor = Color.White
			}, 1, 5, 7, 1);

			grid.AddChild(new BoxView
			{
				BackgroundColor = Color.White
			}, 1, 9, 7, 1);

			//Logos
			grid.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("fat_top.png") }, 2, 1, 1, 1);

			grid.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("fat_bot.png") }, 6, 1, 1, 1);

			var miscField = new Grid
			{
				BackgroundColor = Color.Black,
				Padding = new Thickness(0),
				RowSpacing = 0,
				ColumnSpacing = 0
			};
			// LED panel in the widest column 10, spanning rows 1 to 7.
			grid.AddChild(miscField, 1, 10, 7, 1);

			     //Horizontal
			miscField.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
			miscField.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			miscField.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
			miscField.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(33, GridUnitType.Star) });
			     //Vertical
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4.75, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(13, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4.75, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(13, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4.75, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(13, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(4.75, GridUnitType.Star) });
			miscField.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12, GridUnitType.Star) });

			//Imagebuttons
			miscField.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("white_on.png") }, 1, 1, 1, 1);
			// Lamps sit in column 1 at the thin rows 1, 3, 5 and 7, each above a white base
			// picture in the same cell.
			miscField.AddChild(m_leds[FatModel.FatLed.Betrieb], 1, 1, 1, 1);

			miscField.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("white_on.png") }, 3, 1, 1, 1);
			miscField.AddChild(m_leds[FatModel.FatLed.Alarm], 3, 1, 1, 1);
			miscField.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("white_on.png") }, 5, 1, 1, 1);
			miscField.AddChild(m_leds[FatModel.FatLed.Stoerung], 5, 1, 1, 1);

			miscField.AddChild(new ImageClassUsed { Source = App.GetResourceIMG("white_on.png") }, 7, 1, 1, 1);
			miscField.AddChild(m_leds[FatModel.FatLed.Abschaltung], 7, 1, 1, 1);

			//Miscfield Labels

			var labelVerbinungsleitung = new Label { Text = Txt.Get(Text.FatBetrieb), FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
			var labelAlarm = new Label { Text = Txt.Get(Text.FatAlarm), FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
			var labelFehler = new Label { Text = Txt.Get(Text.FatStoerung), FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center };
			var labelAbschaltung = new Label { Text = Txt.Get(Text.FatAbschaltung), FontSize = XamarinTest.Controls.Sizes.FatSmallTextSize, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center };

			// Each label sits in column 3, in the same row as its lamp.
			miscField.AddChild(labelVerbinungsleitung, 1, 3, 1, 1);
			miscField.AddChild(labelAlarm, 3, 3, 1, 1);
			miscField.AddChild(labelFehler, 5, 3, 1, 1);
			miscField.AddChild(labelAbschaltung, 7, 3, 1, 1);

			//-------------------------------------------------------
			setLogoBitmap();

			// The setLogoBitmap call above runs before any project is set, so it reaches no await
			// and decodes the embedded logo before the constructor goes on.
			m_skview = new SKCanvasView();
			// Filled with the display background right away, so the first paint shows an empty
			// display.
			m_skbitmap = new SKBitmap(136, 70, false);
			clearBitMap();

			m_skview.PaintSurface += M_skview_PaintSurface;
			
			// The canvas view spans rows 2 to 4 of column 2, beside the first and last message
			// labels.
			m_innerGrid.AddChild(m_skview, 2, 2, 3, 1);

			// Changes of this view's own IsVisible are passed on to the model.
			PropertyChanged += Fat_PropertyChanged;
		}

		//-------------------------------------------------------------------------
		private void M_skview_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			var info = e.Info;
			var surface = e.Surface;
			var canvas = surface.Canvas;

			if (m_fatmodel != null && canvas != null)
			{
				canvas.Clear();
				// The 136x70 buffer is stretched over the full canvas, so each buffer pixel
				// becomes a block about info.Width/136 by info.Height/70 device pixels.
				canvas.DrawBitmap(m_skbitmap, info.Rect, null);

				// Without any logo (none from the box and none embedded) the idle display stays
				// blank.
				if (m_fatmodel.IsDisplayIdle && m_logobmp != null)
				{
					//logo hinzufügen
					var logoPos = new SKRectI
					{
						Left = (int)(info.Width / 136.0 * DisplayBorderWidth),
						Top = (int)(info.Height / 70.0 * DisplayBorderHeight),
						Right = 0,
						Bottom = (int)(info.Height / 70.0 * 56)
					};
					// The logo box uses the text margins scaled to the canvas, equal on left and
					// right, and runs down to buffer row 56. For a 272x140 canvas this gives Left
					// 8, Top 6, Bottom 112 and Right 272 - 8 = 264, a box of 256x106.
					logoPos.Right = info.Width - logoPos.Left;
					lock (m_bmplock)
					{

						var fac_BitLogo_w = (double)m_logobmp.Width / (double)logoPos.Width;
						var fac_BitLogo_h = (double)m_logobmp.Height / (double)logoPos.Height;
						// Dividing both sides by the larger ratio fits the logo inside the box
						// with its aspect kept, shrinking or enlarging it. A 400x100 logo in the
						// 256x106 box gives ratios 1.5625 and about 0.943, so it becomes 256x64.
						var fac_BitLogo_max = System.Math.Max(fac_BitLogo_w, fac_BitLogo_h);

						var newLogoW = m_logobmp.Width / fac_BitLogo_max;
						var newLogoH = m_logobmp.Height / fac_BitLogo_max;

						// Centers the scaled logo in the box. The 256x64 example gets Left 8 and
						// Top 6 + (106 - 64) / 2 = 27, so it covers 8 to 264 across and 27 to 91
						// down.
						var logoImagePos = new SKRectI()
						{
							Left = (int)(logoPos.Left + (logoPos.Width - newLogoW) / 2),
							Top = (int)(logoPos.Top + (logoPos.Height - newLogoH) / 2)
						};
						logoImagePos.Right = (int)(logoImagePos.Left + newLogoW);
						logoImagePos.Bottom = (int)(logoImagePos.Top + newLogoH);
						canvas.DrawBitmap(m_logobmp, logoImagePos, null);
					}
				}
			}
		}

		//-------------------------------------------------------------------------
		private void Fat_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only IsVisible matters: showing the view calls ShowFat and hiding it calls HideFat.
			// Before setProject the change is ignored, and setProject calls ShowFat itself if the
			// view is already visible.
			if (e.PropertyName == "IsVisible" && m_fatmodel != null)
			{ 
				if (IsVisible)
				{
					m_fatmodel.ShowFat();
				}
				else
				{
					m_fatmodel.HideFat();
				}
			}
		}

		//-------------------------------------------------------------------------
		private async void setLogoBitmap()
		{
			// Becomes true when the database logo is current or has just been loaded, which skips
			// the embedded fallback below.
			var dbpic = false;
			if (m_project != null && m_project.UserSettings.FatLogoID != 0)
			{
				// If the ID is the same as last time, the logo in m_logobmp stays and nothing is
				// fetched, so repeated DisplayChanged calls do not reach the database.
				if (m_lastid != m_project.UserSettings.FatLogoID)
				{
					// Stored under the plain key "LogoFAT" (the "File" form keeps the name as given),
					// the key the project removes when the box sends a new FAT logo.
					var imgentry = await ZenteRen.Db.Database.GetFileAsync(m_project, "File", true, m_project.FatLogoUrl, "LogoFAT");
					// An absent or empty entry leaves m_lastid and dbpic unchanged, so the fetch
					// is tried again on the next update; in the meantime the embedded logo is
					// loaded below unless m_staticpicloaded says it already was.
					if (imgentry != null && imgentry.Data != null && imgentry.Data.Length > 0)
					{
						var str = new MemoryStream(imgentry.Data);
						// Replacing the bitmap under the lock keeps a paint that is in progress
						// from reading m_logobmp halfway through the change.
						lock (m_bmplock)
						{
							try
							{
								var decoded = SKBitmap.Decode(str);
								if (decoded != null)
								{
									m_logobmp = decoded;
								}
							}
							catch (Exception e)
							{
								System.Console.WriteLine(e.ToString());
							}
							// The ID is recorded even if decoding fails. That failed logo is not
							// retried, and m_logobmp keeps its previous bitmap.
							m_lastid = m_project.UserSettings.FatLogoID;
							dbpic = true;
						}
					}
				}
				else
				{
					dbpic = true;
				}
			}

			// The embedded fallback runs when there is no project, FatLogoID is 0, or the database
			// gave no data, and only until it has loaded once since the last setProject.
			if (!dbpic && !m_staticpicloaded)
			{
				using (Stream stream = GetType().GetTypeInfo().Assembly.GetManifestResourceStream(App.getAssemblyFile("sylelia_logo_trans.png")))
				{
					lock (m_bmplock)
					{
						try
						{
							m_logobmp = SKBitmap.Decode(stream);
							m_staticpicloaded = true;
						}
						catch (Exception e)
						{
							System.Console.WriteLine(e.ToString());
						}
					}

				}
			}
		}

		//-------------------------------------------------------------------------
		public void setProject(IrasProject _project)
		{
			// Resetting both logo flags makes the next setLogoBitmap call choose the logo again
			// for the new project.
			m_project = _project;
			m_staticpicloaded = false;
			m_lastid = 0;
			if (m_fatmodel != null)
			{
				// The previous model is hidden before switching, so it is not left showing its
				// panel for a view that no longer displays it.
				m_fatmodel.HideFat();
			}

			m_fatmodel = m_project.FatModel;
			// Registers this view, so the model can call LedChanged and DisplayChanged on it.
			m_fatmodel.FatModelView = this;

			if (IsVisible)
			{
				m_fatmodel.ShowFat();
			}
		}

		//-------------------------------------------------------------------------
		private async void TapGestureRecognizerSummerAb_Tapped(object sender, EventArgs e)
		{
			Systemtools.PlaySound("beep.mp3");
			// Asks for confirmation only when the project's API reports the panel as writable;
			// otherwise the tap only beeps.
			if (m_project.Api.FatIsWritable)
			{
				var result = await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.DialogSummerAb), Txt.Get(Text.DialogSummerAbDetail), Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonNein));
				if (result == true)
				{
					await m_fatmodel.ButtonPressBuzzerOff();
				}
			}

		}

		//-------------------------------------------------------------------------
		private void TapGestureRecognizerAnzeigeEbene_Tapped(object sender, EventArgs e)
		{
			Systemtools.PlaySound("beep.mp3");
			// The other three buttons act at once, with no confirmation.
			m_fatmodel.ButtonNextLayer();
		}

		//-------------------------------------------------------------------------
		private void TapGestureRecognizerWeitereMeldungenUnten_Tapped(object sender, EventArgs e)
		{
			Systemtools.PlaySound("beep.mp3");
			m_fatmodel.ButtonPressDown();
		}

		//-------------------------------------------------------------------------
		private void TapGestureRecognizerWeitereMeldungenOben_Tapped(object sender, EventArgs e)
		{
			Systemtools.PlaySound("beep.mp3");
			m_fatmodel.ButtonPressUp();
		}

		//-------------------------------------------------------------------------
		public void LedChanged()
		{
			// Each of the eight LEDs and buttons takes the picture that matches its state in the
			// model.
			foreach (var ledmapping in m_leds.Keys)
			{
				// States other than On, Off and Blink leave the current picture in place.
				switch (m_fatmodel.GetLedState(ledmapping))
				{
					case LedState_e.On:
						m_leds[ledmapping].Source = m_leddrawableon[ledmapping];
						break;
					case LedState_e.Off:
						m_leds[ledmapping].Source = m_leddrawableoff[ledmapping];
						break;
					case LedState_e.Blink:
						// Every blinking LED follows the model's shared FatLed.Blink phase, so all
						// of them switch in step. A call draws only the current phase, so blinking
						// shows only if LedChanged is called again at each phase change.
						if (m_fatmodel.GetLedState(FatModel.FatLed.Blink) == LedState_e.On)
						{
							m_leds[ledmapping].Source = m_leddrawableon[ledmapping];
						}
						else
						{
							m_leds[ledmapping].Source = m_leddrawableoff[ledmapping];
						}
						break;
				}
			}
		}

		//-------------------------------------------------------------------------
		private void updateBitmap()
		{
			// setLogoBitmap is not awaited. A database fetch it starts finishes later, and its
			// logo appears at the next paint after that.
			setLogoBitmap();
			clearBitMap();
			// The buffer is cleared, then the separator is drawn, then the text, so nothing from
			// the previous frame remains.
			if (m_fatmodel.IsSeparatorVisible)
			{
				printBitMapSpacer();
			}
			// When idle, only the date and time are printed, on the last text line; the paint
			// handler adds the logo above it, in a box that ends at buffer row 56.
			if (m_fatmodel.IsDisplayIdle)
			{
				PrintBitMapLine(m_fatmodel.DatumZeit, 5);
			}
			else
			{
				// Padding to 21 characters, the most PrintBitMapLine draws, fills short lines with
				// blank glyphs across the whole width; longer lines are cut at 21.
				PrintBitMapLine(m_fatmodel.Zeile1.PadRight(21), 0);
				PrintBitMapLine(m_fatmodel.Zeile2.PadRight(21), 1);
				PrintBitMapLine(m_fatmodel.Zeile3.PadRight(21), 2);
				PrintBitMapLine(m_fatmodel.Zeile4.PadRight(21), 3);
				PrintBitMapLine(m_fatmodel.Zeile5.PadRight(21), 4);
				PrintBitMapLine(m_fatmodel.Zeile6.PadRight(21), 5);
			}
			// Requests a repaint, because the buffer reaches the screen only through
			// M_skview_PaintSurface.
			m_skview.InvalidateSurface();
		}

		//-------------------------------------------------------------------------
		private void PrintBitMapLine(string _str, int _line)
		{

			SKColor FatDarkBlue = new SKColor(0, 0, 0, 255);
			SKColor FatLightBlue = new SKColor(218, 233, 246, 255);

			int bitmappos_x = DisplayBorderWidth;
			int bitmappos_y = _line * FatCharset.CharHeight + DisplayBorderHeight;
			if (_line > 2)
			{
				bitmappos_y += 4;
			}

			for (int i = 0; i < System.Math.Min(_str.Length, 21); ++i)
			{
				// Glyph data is looked up by the character itself and stored as byte pairs, one
				// pair per pixel column: the first byte's bits 0 to 7 give rows 0 to 7 with bit 0
				// at the top, and the second byte's bits 0 and 1 give rows 8 and 9. A glyph is
				// therefore 10 pixels tall and Length / 2 columns wide.
				var m_bit_tmp = FatCharset.Chars[_str[i]];

				for (int x = 0; x < m_bit_tmp.Length; x += 2)
				{
					for (int n = 0; n < 8; n++)
					{
						// All 10 pixels of the glyph column are written, set bits black and clear
						// bits in the light background, so a glyph fully covers what was under it.
						if ((m_bit_tmp[x] & (1 << n)) != 0)
						{
							m_skbitmap.SetPixel(bitmappos_x, n + bitmappos_y, FatDarkBlue);
						}
						else
						{
							m_skbitmap.SetPixel(bitmappos_x, n + bitmappos_y, FatLightBlue);
						}
					}
					for (int n = 0; n < 2; n++)
					{
						if ((m_bit_tmp[x + 1] & (1 << n)) != 0)
						{
							m_skbitmap.SetPixel(bitmappos_x, n + 8 + bitmappos_y, FatDarkBlue);
						}
						else
						{
							m_skbitmap.SetPixel(bitmappos_x, n + 8 + bitmappos_y, FatLightBlue);
						}
					}
					// x advances one column for each byte pair, and characters follow each other
					// with no added gap, so any spacing comes from the glyph data.
					bitmappos_x++;
				}
			}
		}

		//-------------------------------------------------------------------------
		private void printBitMapSpacer()
		{
			SKColor FatDarkBlue = new SKColor(0, 0, 0, 255);
			for (int x = DisplayBorderWidth; x < m_skbitmap.Width - DisplayBorderWidth; ++x)
			{
				m_skbitmap.SetPixel(x, 34, FatDarkBlue);
				m_skbitmap.SetPixel(x, 35, FatDarkBlue);
			}
		}

		//-------------------------------------------------------------------------
		private void clearBitMap()
		{
			SKColor FatLightBlue = new SKColor(218, 233, 246, 255);
			// Sets every pixel of the buffer to the light display background.
			for (int x = 0; x < m_skbitmap.Width; ++x)
			{
				for (int y = 0; y < m_skbitmap.Height; ++y)
				{
					m_skbitmap.SetPixel(x, y, FatLightBlue);
				}
			}
		}

		//-------------------------------------------------------------------------
		public void DisplayChanged()
		{
			// Called by the model through IFatModelView; each call rebuilds the whole buffer
			// instead of only the lines that changed.
			updateBitmap();
		}
	}
}
