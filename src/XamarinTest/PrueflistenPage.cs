/*
 * Turns a checklist JSON string into an editable form page. The constructor parses the string into
 * a Pruefliste, and CreateGrids then builds three areas: header fields in a two-sided key/value
 * grid, one row grid per table item, and footer fields with optional signature slots. Entries and
 * editors bind to the model objects, so edits are written into m_pliste and Save sends it all,
 * serialized, with the revision id. Signature footers hold Base64 image text: UpdateSignatures
 * swaps each sign button for its image and is run again through SignUpdateCallback when the sign
 * popup calls back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenteRen;
using ZenteRen.IrasBasicCommon.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XamarinTest
{
	class PrueflistenPage : ContentPage
	{
		Grid m_tablegrid;
		Grid m_keyvaluegrid;
		Grid m_footergrid;
		StackLayout m_tablesl;
		public Pruefliste m_pliste;
		ScrollView m_sv;
		string m_checkliststr;
		/// <summary>
		/// Static and overwritten by every page constructor, so it holds the options of the most
		/// recently opened checklist for all instances.
		/// </summary>
		public static List<string> Options;
		ZenteRen.ServerBoxApi m_api;
		string m_revid;


		XamarinFormsHeaderScrollPage m_headerpage;

		/// <summary>
		/// Order matters: the header page and all layout containers are created before the
		/// checklist is parsed and CreateGrids fills them. Invalid JSON makes GetPruefliste
		/// rethrow, so the constructor fails.
		/// </summary>
		public PrueflistenPage(string _checkliststr, ZenteRen.ServerBoxApi _api, string _revid)
		{
			NavigationPage.SetHasNavigationBar(this, false);




			m_headerpage = new XamarinFormsHeaderScrollPage("", "", "", "", "");
			Content = m_headerpage;
			m_headerpage.BackgroundColor = IrasColors.GliederungselementBackground;
			m_headerpage.EventHandlerSave += M_headerpage_EventHandlerSave;
			m_headerpage.EventHandlerAbort += M_headerpage_EventHandlerAbort;
			m_headerpage.ShowAbort = true;
			m_headerpage.ShowDelete = false;
			m_headerpage.ShowSave = true;

			m_revid = _revid;

			m_api = _api;
			m_checkliststr = _checkliststr;

			m_sv = new ScrollView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

			var stackl = new StackLayout
			{

				Padding = 10,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
			};
			m_headerpage.ScrollView.Content = stackl;


			// The five columns follow TableCols_e, with a fixed 30-unit column for the dropdown
			// arrow. This grid holds only the column captions; item rows go into m_tablesl as
			// separate grids with the same column layout, so their columns line up.
			m_tablegrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(30,GridUnitType.Absolute)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
				}
			};
			m_tablesl = new StackLayout();

			// Columns 0 and 1 take left-side label and entry, column 2 is a gap, and columns 3 and
			// 4 take right-side label and entry, reached through leftoffset 3.
			m_keyvaluegrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1.5,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(0.5,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1.5,GridUnitType.Star)},
				}
			};
			m_footergrid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
				}
			};


			m_headerpage.Title = "Protokoll für Brandmeldeanlagen nach DIN 14675";

			// Transparent BoxViews act as fixed vertical gaps between the header, the table and
			// the footer sections.
			stackl.Children.Add(m_keyvaluegrid);
			stackl.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 80, InputTransparent = true });
			stackl.Children.Add(m_tablegrid);
			stackl.Children.Add(m_tablesl);
			stackl.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 100, InputTransparent = true });
			stackl.Children.Add(m_footergrid);
			stackl.Children.Add(new BoxView { BackgroundColor = Color.Transparent, HeightRequest = 100, InputTransparent = true });



			// Options is set from the parsed list before CreateGrids runs, and the result action
			// sheet later offers the same list.
			m_pliste = PrueflistenPage.GetPruefliste(m_checkliststr);
			Options = m_pliste.Options;
			CreateGrids();

		}

		private void M_headerpage_EventHandlerAbort(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		/// <summary>
		/// Serializes the whole m_pliste because the two-way bindings have already written the
		/// edits into it. The page is popped only after SaveChecklist completes.
		/// </summary>
		private async void M_headerpage_EventHandlerSave(object sender, EventArgs e)
		{
			var newpageliststr = Newtonsoft.Json.JsonConvert.SerializeObject(m_pliste);
			await m_api.SaveChecklist(m_revid, newpageliststr);
			await Navigation.PopAsync();

		}

		/// <summary>
		/// Clears existing children first, so the method can rebuild the form from m_pliste.
		/// </summary>
		private void CreateGrids()
		{
			m_keyvaluegrid.Children.Clear();
			m_tablegrid.Children.Clear();
			m_footergrid.Children.Clear();
			m_tablesl.Children.Clear();



			int rownr = 0;


			int colLeft = 0;
			int colLeftnr = 0;
			int colRight = 0;

			// Left and right header items keep separate row counters, so they pair up side by
			// side. Example, for alignments [Links, Rechts, Links]: the first item goes to row 0
			// columns 0 and 1, the second to row 0 columns 3 and 4, and the third to row 1 on the
			// left.
			for (int i = 0; i < m_pliste.Header.Count; i++)
			{
				int leftoffset = 0;
				int col = 0;
				switch (m_pliste.Header[i].Alignment)
				{
					// Hidden items, and any alignment not matched here, use up no row.
					case Alignment_e.Hide: continue;
					case Alignment_e.Links:
						col = colLeftnr++;
						break;
					case Alignment_e.Rechts:
						col = colRight++;
						leftoffset = 3;
						break;
					default: continue;
				}

				// The row count needed is the larger of the two counters. In the example above the
				// maxima are 1, 1 and 2, so rows are added only for the first and third item.
				if (Math.Max(colLeftnr, colRight) > m_keyvaluegrid.RowDefinitions.Count)
				{
					m_keyvaluegrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				}

				// An "Empty" key has already advanced its side's counter, so it leaves a blank
				// cell instead of controls.
				if (m_pliste.Header[i].Key != "Empty")
				{
					var lbl = new Label { BindingContext = m_pliste.Header[i], TextColor = IrasColors.GliederungselementTextcolor };
					lbl.SetBinding(Label.TextProperty, "Text");

					var entry = new Entry
					{
						BindingContext = m_pliste.Header[i],
						TextColor = IrasColors.TextBoxText,
						BackgroundColor = IrasColors.TextBoxBackground
					};
					entry.SetBinding(Entry.TextProperty, "Value");
					entry.Focused += Entry_Focused;
					

					m_keyvaluegrid.Children.Add(lbl, leftoffset, col);
					m_keyvaluegrid.Children.Add(entry, 1 + leftoffset, col);

				}
				rownr++;
			}
			// A fixed 20-unit spacer row goes after the last used row, at index max(colLeftnr,
			// colRight).
			m_keyvaluegrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
			m_keyvaluegrid.Children.Add(new BoxView { BackgroundColor = Color.Transparent }, 0, Math.Max(colLeftnr, colRight));


			//------------   TABLE --------------------


			rownr = 0;

			// Caption row of the table. No caption goes into the IconErgebnis column.
			m_tablegrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			m_tablegrid.Children.Add(new Label { Text = Txt.Get(Text.Zu_pruefende_anlagenteile), FontAttributes = FontAttributes.Bold, TextColor = IrasColors.GliederungselementTextcolor }, (int)TableCols_e.Text, rownr);
			m_tablegrid.Children.Add(new Label { Text = Txt.Get(Text.Werte), FontAttributes = FontAttributes.Bold, TextColor = IrasColors.GliederungselementTextcolor }, (int)TableCols_e.Werte, rownr);
			m_tablegrid.Children.Add(new Label { Text = Txt.Get(Text.Ergebnis), FontAttributes = FontAttributes.Bold, TextColor = IrasColors.GliederungselementTextcolor }, (int)TableCols_e.Ergebnis, rownr);
			m_tablegrid.Children.Add(new Label { Text = Txt.Get(Text.Bemerkung), FontAttributes = FontAttributes.Bold, TextColor = IrasColors.GliederungselementTextcolor }, (int)TableCols_e.Bemerkung, rownr);

			rownr++;




			// A single recognizer is shared by every row; Resultap_Tapped works out the row from
			// the tapped view.
			var Resultap = new TapGestureRecognizer();
			Resultap.Tapped += Resultap_Tapped;


			foreach (var item in m_pliste.Table)
			{
				// rownr is 1 after the caption row, so the first item gets
				// TableAlternateBackground2 and the second gets Background1.
				var line = CreateTableLine(item, Resultap, rownr++ % 2 == 0 ? IrasColors.TableAlternateBackground1 : IrasColors.TableAlternateBackground2);
				m_tablesl.Children.Add(line);
			}
			//------------   FOOTER -------------

			rownr = 0;
			// True when at least one footer has a signature key; this changes how name and
			// datetime are shown.
			bool signature = m_pliste.Footer.Count(x => x.Key == "sign_maintener" || x.Key == "sign_customer") > 0;
			foreach (var item in m_pliste.Footer)
			{
				switch (item.Key)
				{
					// A comment takes two rows: its label, then a 100-high editor that spans both
					// columns.
					case "comment":
						m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
						m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

						var lblf = new Label { BindingContext = item, VerticalTextAlignment = TextAlignment.Center, TextColor = IrasColors.GliederungselementTextcolor };
						lblf.SetBinding(Label.TextProperty, "Text");

						var editor = new Editor
						{
							HeightRequest = 100,
							BindingContext = item,
							TextColor = IrasColors.TextBoxText,
							BackgroundColor = IrasColors.TextBoxBackground
						};
						editor.SetBinding(Editor.TextProperty, "Value");


						m_footergrid.Children.Add(lblf, 0, rownr);
						m_footergrid.Children.Add(editor, 0, rownr + 1);
						Grid.SetColumnSpan(editor, 2);

						rownr += 2;
						break;
					// The signature keys get no row here; the signature block after the loop lays
					// them out.
					case "sign_maintener":
						break;
					case "sign_customer":
						break;
					default:
						// With signatures present, name and datetime get no entry here; they
						// appear only as labels that UpdateSignatures fills.
						if ((signature && (item.Key == "name" || item.Key == "datetime")))
						{

						}
						else
						{
							m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

							var lblf2 = new Label { BindingContext = item, TextColor = IrasColors.GliederungselementTextcolor };
							lblf2.SetBinding(Label.TextProperty, "Text");

							var entry = new Entry
							{
								BindingContext = item,
								TextColor = IrasColors.TextBoxText,
								BackgroundColor = IrasColors.TextBoxBackground
							};
							entry.SetBinding(Entry.TextProperty, "Value");



							m_footergrid.Children.Add(lblf2, 0, rownr);
							m_footergrid.Children.Add(entry, 1, rownr);
							rownr++;
						}


						break;


				}
			}
			// Signature block layout: a 25-unit spacer row (hence the extra rownr++), caption row,
			// customer name row, datetime row, then a row in which each column holds a button and
			// an image in the same cell.
			if (signature)
			{

				m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) });
				rownr++;
				m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				m_footergrid.Children.Add(new Label { Text = "Unterschrift Servicetechniker", TextColor = IrasColors.GliederungselementTextcolor }, 0, rownr);
				m_footergrid.Children.Add(new Label { Text = "Unterschrift Auftraggeber/Betreiber", TextColor = IrasColors.GliederungselementTextcolor }, 1, rownr);

				rownr++;

				m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				m_lbl_name_customer = new Label { TextColor = IrasColors.GliederungselementTextcolor };

				m_footergrid.Children.Add(m_lbl_name_customer, 1, rownr);

				rownr++;


				m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				m_lbl_ort_maintener = new Label { TextColor = IrasColors.GliederungselementTextcolor };
				m_footergrid.Children.Add(m_lbl_ort_maintener, 0, rownr);

				// The customer-side label shows the "datetime" footer value, assigned in
				// UpdateSignatures.
				m_lbl_ort_customer = new Label { TextColor = IrasColors.GliederungselementTextcolor };

				m_footergrid.Children.Add(m_lbl_ort_customer, 1, rownr);

				rownr++;


				m_footergrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

				m_button_sign_maintener = new Button { Text = "Unterschreiben", BackgroundColor = IrasColors.ButtonColor, TextColor = IrasColors.ButtonTextColor, HeightRequest=50 };
				m_button_sign_maintener.Clicked += Button_sign_maintener_Clicked;
				m_footergrid.Children.Add(m_button_sign_maintener, 0, rownr);

				m_img_sign_maintener = new ImageClassUsed { HeightRequest = 100, BackgroundColor = Color.LightBlue };
				// Stacked in the same cell as the button; UpdateSignatures makes exactly one of
				// the two visible.
				m_footergrid.Children.Add(m_img_sign_maintener, 0, rownr);


				m_button_sign_customer = new Button { Text = "Unterschreiben", BackgroundColor = IrasColors.ButtonColor, TextColor = IrasColors.ButtonTextColor , HeightRequest = 50};
				m_button_sign_customer.Clicked += M_button_sign_customer_Clicked;
				m_footergrid.Children.Add(m_button_sign_customer, 1, rownr);

				m_img_sign_customer = new ImageClassUsed { HeightRequest = 100, BackgroundColor = Color.LightBlue };
				m_footergrid.Children.Add(m_img_sign_customer, 1, rownr);

				// Must run last, because it sets properties on the buttons, images and labels
				// created just above.
				UpdateSignatures();
			}
		}

		/// <summary>
		/// Signature footers hold the image as Base64 text; an empty or missing value means
		/// unsigned and shows the button, otherwise the decoded image replaces it. Also caches the
		/// footer items passed to the sign popup.
		/// </summary>
		void UpdateSignatures()
		{
			foreach (var footer in m_pliste.Footer)
			{
				switch (footer.Key)
				{
					case "sign_maintener":
						m_signfooterMaintener = footer;
						m_button_sign_maintener.IsVisible = string.IsNullOrEmpty(footer.Value);
						m_img_sign_maintener.IsVisible = !string.IsNullOrEmpty(footer.Value);
						if (!string.IsNullOrEmpty(footer.Value))
						{
							// Convert.FromBase64String throws FormatException if the stored value
							// is not valid Base64.
							byte[] _img = Convert.FromBase64String(footer.Value);
							// The lambda opens a new MemoryStream over the same decoded bytes each
							// time the image source is loaded.
							m_img_sign_maintener.Source = ImageSource.FromStream(() => { return new MemoryStream(_img); });

						}
						break;

					case "sign_customer":
						m_signfooterCustomer = footer;
						m_button_sign_customer.IsVisible = string.IsNullOrEmpty(footer.Value);
						m_img_sign_customer.IsVisible = !string.IsNullOrEmpty(footer.Value);
						if (!string.IsNullOrEmpty(footer.Value))
						{
							byte[] _img = Convert.FromBase64String(footer.Value);
							m_img_sign_customer.Source = ImageSource.FromStream(() => { return new MemoryStream(_img); });
						}
						break;

					case "datetime":

						m_ortfooterCustomer = footer;
						m_lbl_ort_customer.Text = footer.Value;
						// Hidden for an empty string; any other value, including null, leaves the
						// label visible.
						m_lbl_ort_customer.IsVisible = footer.Value != "";
						break;
					
					case "name":

						m_namefooterCustomer = footer;
						m_lbl_name_customer.Text = footer.Value;
						m_lbl_name_customer.IsVisible = footer.Value != "";
						break;
				}

			}


		}

		/// <summary>
		/// Footer references cached by UpdateSignatures and handed to SignPopupChecklist, which can
		/// change their values.
		/// </summary>
		Footer m_signfooterMaintener;
		Footer m_signfooterCustomer;
		Footer m_ortfooterCustomer;
		Footer m_ortfooterMaintener;
		Footer m_namefooterCustomer;

		Button m_button_sign_maintener;
		Button m_button_sign_customer;

		ImageClassUsed m_img_sign_maintener;
		ImageClassUsed m_img_sign_customer;

		Label m_lbl_name_customer;
		Label m_lbl_ort_maintener;
		Label m_lbl_ort_customer;


		/// <summary>
		/// The customer path first asks for confirmation on the main page, warning that no changes
		/// are possible after signing. Only when the user picks Ja does it open the popup with the
		/// signature, name and datetime footers.
		/// </summary>
		private async void M_button_sign_customer_Clicked(object sender, EventArgs e)
		{

			bool res = await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), "Nach dem Unterschreiben können keinerlei Änderungen mehr vorgenommen werden! Wollen Sie fortfahren?", Txt.Get(Text.DialogButtonJa), Txt.Get(Text.DialogButtonAbbrechen));
			if (res)
			{

				var popup = new SignPopupChecklist(m_signfooterCustomer, m_namefooterCustomer, m_ortfooterCustomer, SignUpdateCallback);
				await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
			}
		}



		/// <summary>
		/// The maintainer path opens the popup at once, with no confirmation and no name footer.
		/// </summary>
		private async void Button_sign_maintener_Clicked(object sender, EventArgs e)
		{

			var popup = new SignPopupChecklist(m_signfooterMaintener, null, m_ortfooterMaintener, SignUpdateCallback);
			await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
		}

		/// <summary>
		/// Runs UpdateSignatures again after signing, so a newly filled signature value replaces
		/// its button with the image.
		/// </summary>
		public void SignUpdateCallback()
		{
			UpdateSignatures();
		}


		private void Entry_Focused(object sender, FocusEventArgs e)
		{

		}

		/// <summary>
		/// The sender is either the arrow image or the result label of a row.
		/// </summary>
		private async void Resultap_Tapped(object sender, EventArgs e)
		{


			Label lbl = null;
			if (sender is ImageClassUsed)
			{
				var img = (sender as ImageClassUsed);
				// Index 2 is the result label because CreateTableLine adds children in the order
				// text, value, result, arrow, comment. Changing that order breaks this lookup.
				lbl = (img.Parent as Grid).Children[2] as Label;
			}
			else if (sender is Label)
			{
				lbl = (sender as Label);
			}

			// Disabled rows, whose IsEnabled is bound from the item, ignore taps.
			if (lbl is Label &&lbl.IsEnabled)
			{
				string action = await DisplayActionSheet(Txt.Get(Text.Ergebnis), Txt.Get(Text.DialogButtonAbbrechen), null, m_pliste.Options.ToArray());
				// Cancel or dismissal returns a value not in Options, so the text stays unchanged.
				// Setting Text writes back to ResultStr through the two-way binding.
				if (m_pliste.Options.Contains(action))
				{
					lbl.Text = action;
				}
			}
		}

		/// <summary>
		/// Column indices shared by the caption grid and each row grid.
		/// </summary>
		enum TableCols_e
		{
			Text = 0,
			Werte = 1,
			Ergebnis = 2,
			IconErgebnis=3,
			Bemerkung = 4,
		}




		/// <summary>
		/// Logs the exception and rethrows it, so callers still see the failure.
		/// </summary>
		public static Pruefliste GetPruefliste(string _checklistenstr)
		{
			try
			{
				return JsonConvert.DeserializeObject<Pruefliste>(_checklistenstr);
			}
			catch (Exception ex)
			{
				Systemtools.ConsoleWriteLine(ex.ToString());
				throw;
			}
		}


		/// <summary>
		/// Returns true only when every header and footer value is "" and every table item has
		/// Value "", Result 0 and Comment "". A null Value counts as filled, since null != "".
		/// </summary>
		public static bool PrueflisteIsEmpty(Pruefliste _pl)
		{
			foreach (var item in _pl.Footer)
			{
				if (item.Value != "")
				{
					return false;
				}
			}

			foreach (var item in _pl.Header)
			{
				if (item.Value != "")
				{
					return false;
				}
			}
			foreach (var item in _pl.Table)
			{
				if (item.Value != "" || item.Result != 0 || item.Comment != "")
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each item gets its own grid with the caption grid's column layout. Visibility comes from
		/// the item's Config flags once, when the row is built, whereas IsEnabled stays bound.
		/// </summary>
		private Grid CreateTableLine(Table _tbl, TapGestureRecognizer _resultap, Color _back)
		{
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection
				{
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width=new GridLength(30,GridUnitType.Absolute)},
					new ColumnDefinition{Width=new GridLength(1,GridUnitType.Star)},
				},
				RowDefinitions = new RowDefinitionCollection
				{
					new RowDefinition{Height = new GridLength(1,GridUnitType.Auto)}
				}
			};

			grid.BackgroundColor = _back;
			var txt = new Label { BindingContext = _tbl, VerticalTextAlignment = TextAlignment.Center, TextColor = IrasColors.GliederungselementTextcolor };
			txt.SetBinding(Label.TextProperty, "Text");

			var value = new Entry
			{
				BindingContext = _tbl,
				TextColor = IrasColors.TextBoxText,
				BackgroundColor = IrasColors.TextBoxBackground
			};
			// The value entry and the comment editor report size changes, so the row can grow to
			// fit them.
			value.SizeChanged += GridChild_SizeChanged;
			value.SetBinding(Entry.TextProperty, "Value");
			value.IsVisible = _tbl.Config.showvalue;
			value.SetBinding(IsEnabledProperty, "IsEnabled");

			var result = new Label { BindingContext = _tbl, VerticalTextAlignment = TextAlignment.Center, TextColor = IrasColors.GliederungselementTextcolor };
			result.SetBinding(Label.TextProperty, "ResultStr", BindingMode.TwoWay);
			result.SetBinding(IsEnabledProperty, "IsEnabled");

			var iresult = new ImageClassUsed { Source = App.GetResourceIMG("arrow_down.png") };
			iresult.GestureRecognizers.Add(_resultap);
			result.GestureRecognizers.Add(_resultap);

			iresult.IsVisible = _tbl.Config.showresult;
			result.IsVisible = _tbl.Config.showresult;
			var comment = new Editor
			{
				BindingContext = _tbl,
				TextColor = IrasColors.TextBoxText,
				BackgroundColor = IrasColors.TextBoxBackground
			};
			comment.SetBinding(Editor.TextProperty, "Comment");
			comment.SizeChanged += GridChild_SizeChanged;
			comment.SetBinding(IsEnabledProperty, "IsEnabled");
			comment.IsVisible = _tbl.Config.showcomment;

			grid.Children.Add(txt, 0, 0);
			grid.Children.Add(value, 1, 0);
			grid.Children.Add(result, 2, 0);
			grid.Children.Add(iresult, 3, 0);
			grid.Children.Add(comment, 4, 0);



			return grid;
		}


		/// <summary>
		/// Sets the parent row grid's HeightRequest to its tallest child's current Height. Example:
		/// an entry 40 high beside an editor that grows to 120 gives the row 120.
		/// </summary>
		void GridChild_SizeChanged(object sender, EventArgs e)
		{
			if (sender is View)
			{
				var v = sender as View;
				if (v.Parent is Grid)
				{

					var grid = v.Parent as Grid;
					double h = 0;
					foreach (var item in grid.Children)
					{
						h = Math.Max(h, item.Height);
					}
					grid.HeightRequest = h;
				}
			}
		}


	}
}
