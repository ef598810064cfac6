/*
 * Popup pages for Rg.Plugins.Popup: a help text viewer, a message with a spinner and an abort
 * action, an event picture viewer, and two signature pads. Every constructor builds its layout
 * inside a try block and, on any exception, replaces the content with a single error label. Pages
 * are closed through PopupNavigation.Instance.PopAsync, and exceptions from that call are
 * swallowed. Both signature pads read the drawn signature as a PNG stream, copy it into memory and
 * store it as a Base64 string. The checklist variant writes the signature, name and place into
 * caller-supplied footers and then runs a callback; the export variant fills SignResult and
 * reports Pending, Success or Abort through Result.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using ZenteRen;
using ZenteRen.Api;
using ZenteRen.Db;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using Xamarin.Forms;

namespace XamarinTest
{
    /// <summary>
    /// Shows help content in a WebView. The content is either Base64-encoded UTF-8 HTML or plain
    /// text converted by TextToHtml. Closing the page by any route stops speech output.
    /// </summary>
    public class HelpPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        WebView m_webview;

        /// <summary>
        /// Final HTML string; loadHtml reads it from here rather than from its parameter.
        /// </summary>
        string m_html;

        public HelpPopup(string _html, bool _isBase64 = true)
        {
            try
            {
                IsAnimationEnabled = false;
                // A tap on the background dismisses the help page, and the OK button does the
                // same.
                CloseWhenBackgroundIsClicked = true;

                // Stopping speech in Disappearing covers every way the page can close: the OK
                // button, a background tap or a caller popping it.
                Disappearing += HelpPopup_Disappearing;

                // _isBase64 defaults to true. Input that is not valid Base64 throws a
                // FormatException, which the catch below turns into the error label.
                if (_isBase64)
                {
                    var encodedDataAsBytes = System.Convert.FromBase64String(_html);
                    m_html = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
                }
            else
                {
                    m_html = TextToHtml(_html);
                }

                m_webview = new WebView()
                {
                    WidthRequest = 400,
                    HeightRequest = 200,
                };

                // The constructor cannot await, so the task runs on without being awaited. It
                // assigns the WebView source only after the layout below is built.
                loadHtml(m_html).Forget();


                var close = new Button()
                {
                    BackgroundColor = IrasColors.ButtonColor,
                    Text = Txt.Get(Text.Ok),
                    TextColor = IrasColors.ButtonTextColor,
                };
                close.Clicked += Close_Clicked;

                var content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = Text.Hilfe.Get(),
                        },

                        m_webview,

                        close
                    }
                };

                Content = content;
            }
            catch
            {
                // Fallback layout: only an error label with no close button, so the page can still
                // be dismissed by a background tap.
                Content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = Txt.Get(Text.HelpPopupError),
                        },
                    }
                };
            }
        }

        void HelpPopup_Disappearing(object sender, EventArgs e)
        {
            ZenteRen.IrasBasicCommon.Utility.Systemtools.StopSpeech();
        }

        /// <summary>
        /// Escapes the text, then turns every line break into a &lt;br&gt;. Runs of spaces are kept
        /// by swapping them for non-breaking spaces. Example: "a  b\r\nc" becomes "a
        /// &amp;nbsp;b&lt;br&gt;\r\nc".
        /// </summary>
        public static string TextToHtml(string text)
        {
            // Encoding comes first so characters such as < and & in the text are shown literally.
            // The <br> tags added later are not escaped. A null text comes back as null from
            // HtmlEncode, so the next Replace throws.
            var ret = System.Net.WebUtility.HtmlEncode(text);
            // The breaks are first normalized to a single \r. Because of that, "\r\n", "\n" and
            // "\r" each yield exactly one <br>, and the "\n" added on the next-but-one line is not
            // replaced again.
            ret = ret.Replace("\r\n", "\r");
            ret = ret.Replace("\n", "\r");
            ret = ret.Replace("\r", "<br>\r\n");
            // Pairs of spaces are replaced left to right without overlap. Three spaces become "
            // &nbsp; " and four become " &nbsp; &nbsp;", so the browser cannot collapse them to
            // one.
            ret = ret.Replace("  ", " &nbsp;");
            return ret;
        }

        async Task loadHtml(string _html)
        {
            // The delay does not complete at once, so this await hands control back to the
            // constructor before the source is set.
            await Task.Delay(1);
            var htmlSource = new HtmlWebViewSource();
            htmlSource.Html = m_html; 
            m_webview.Source = htmlSource;
        }

        /// <summary>
        /// async void event handler. Any exception from PopAsync is discarded here, so it does not
        /// escape the handler.
        /// </summary>
        private async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch { }
        }
    }

    /// <summary>
    /// Shows a message, a loading spinner and one button. The button runs the caller's abort
    /// action. A background tap does not close the page, and the page never pops itself, so closing
    /// it is left to the action or the caller.
    /// </summary>
    public class MsgPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Must be non-null: the button invokes it without a check, and a null value throws when
        /// the button is tapped.
        /// </summary>
        System.Action m_abortaction;

        public MsgPopup(string _msg, string _buttontext, System.Action _abortaction)
        {
            try
            {
                m_abortaction = _abortaction;

                IsAnimationEnabled = false;
                CloseWhenBackgroundIsClicked = false;

                var close = new Button()
                {
                    BackgroundColor = IrasColors.ButtonColor,
                    Text = _buttontext,
                    TextColor = IrasColors.ButtonTextColor,
                };
                close.Clicked += Close_Clicked;

                // Animated GIF shown by the image library's CachedImage while the caller's work is
                // pending.
                var spinner = new CachedImage
                {
                    Source = App.GetResourceIMG("Ajax-loader.gif"),
                    HeightRequest = 50,
                };

                var content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = _msg
                        },
                        spinner,
                        close
                    }
                };

                Content = content;
            }
            catch
            {
                Content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = Txt.Get(Text.HelpPopupError),
                        },
                    }
                };
            }
        }

        private void Close_Clicked(object sender, EventArgs e)
        {
            m_abortaction();
        }
    }

    /// <summary>
    /// Shows the event's text as a title above an image. The image is filled asynchronously once a
    /// stored picture for the event is found. If no picture is found, it stays empty.
    /// </summary>
    public class RouteCardPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        ImageClassUsed m_image;

        public RouteCardPopup(EventInfo _evinfo, IrasProject _project)
        {
            try
            {
                IsAnimationEnabled = false;
                CloseWhenBackgroundIsClicked = true;
                WidthRequest = 800;

                var content = new StackLayout
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    WidthRequest = 800,
                };

                // Kept in a field so LoadRouteCard can set its Source after the constructor has
                // returned.
                m_image = new ImageClassUsed()
                {
                    HeightRequest = 800,
                };

                var lb = new Label() { Text = _evinfo.ToString(), HorizontalTextAlignment = TextAlignment.Center, FontSize = ZenteRen.XamarinFormCommon.LargeFont.FontSize };
                content.Children.Add(lb);
                content.Children.Add(m_image);
                Content = content;

                // This async void call is not awaited. Exceptions raised inside LoadRouteCard do
                // not reach the catch below, so only failures while building the layout show the
                // error label.
                LoadRouteCard(_evinfo, _project);
            }
            catch
            {
                Content = new StackLayout
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = Txt.Get(Text.HelpPopupError),
                            TextColor = IrasColors.GliederungselementTextcolor,

                        },
                    }
                };
            }
        }

        /// <summary>
        /// Asks the API for the event's picture URL and treats "N/A" as no picture. Otherwise it
        /// fetches the event details for their MediaKey and asks the database for the file. The
        /// image is set only when the returned data is non-empty.
        /// </summary>
        async void LoadRouteCard(EventInfo _ev, IrasProject _project)
        {
            var result = await _project.Api.GetPicUrlForEventAsync(_ev);

            if (!result.Equals("N/A"))
            {
                // Prefer (local) database pics in order to save mobile data traffic:

                var details = await _project.Api.GetEventInfoDetailAsync(_ev);
                var dataBasePic = await Database.GetFileAsync(_project, details.MediaKey, true, result);

                if (dataBasePic != null && dataBasePic.Data != null && dataBasePic.Data.Length > 0)
                {
                    // The factory opens a new MemoryStream over the same byte array each time the
                    // source is read, so the image can be loaded more than once.
                    m_image.Source = ImageSource.FromStream(() =>
                      {
                          return new MemoryStream(dataBasePic.Data);
                      });
                }
            }
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch { }
        }
    }

    // Classic Signature Pad
    public class SignPopupChecklist : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Signature pad for a checklist. On Save it writes the signature, signer name and place
        /// into the Footer objects passed in, closes the page and runs the callback. Cancel closes
        /// the page and leaves the footers unchanged.
        /// </summary>
        SignaturePadView m_spview = default(SignaturePadView);

        /// <summary>
        /// Receives the Base64 PNG on Save, so it must be non-null whenever Save can be tapped.
        /// </summary>
        Footer m_signfooter;
        Footer m_namefooter;
        Footer m_ortfooter;

        /// <summary>
        /// Created only when the matching footer is given. Save checks these entries, not the
        /// footers, before writing back.
        /// </summary>
        Entry m_entryname;
        Entry m_entryort;

        Action m_callback;

        public SignPopupChecklist(Footer _signfooter, Footer _namefooter, Footer _ortfooter, Action _callback)
        {
            try
            {
                m_callback = _callback;
                m_signfooter = _signfooter;
                m_namefooter = _namefooter;
                m_ortfooter = _ortfooter;

                IsAnimationEnabled = false;
                CloseWhenBackgroundIsClicked = false;
                WidthRequest = 500;

                var content = new StackLayout
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    WidthRequest = 500,
                };


                // The name field appears only with a name footer. Its entry starts with the
                // footer's current Value, so an earlier value can be edited.
                if (_namefooter != null)
                {
                    var l_name = new Label
                    {
                        Text = _namefooter.Text,
                        TextColor = IrasColors.GliederungselementTextcolor,
                    };

                    m_entryname = new Entry
                    {
                        Text = _namefooter.Value,
                        BackgroundColor = IrasColors.TextBoxBackground,
                        TextColor = IrasColors.TextBoxText,
                    };

                    content.Children.Add(l_name);
                    content.Children.Add(m_entryname);
                }

                if (_ortfooter != null)
                {
                    var l_ort = new Label
                    {
                        Text = _ortfooter.Text,
                        TextColor = IrasColors.GliederungselementTextcolor,
                    };

                    m_entryort = new Entry
                    {
                        Text = _ortfooter.Value,
                        BackgroundColor = IrasColors.TextBoxBackground,
                        TextColor = IrasColors.TextBoxText,
                    };

                    content.Children.Add(l_ort);
                    content.Children.Add(m_entryort);
                }

                var cancel = new Button()
                {
                    BackgroundColor = IrasColors.ButtonColor,
                    Text = Txt.Get(Text.Abbrechen),
                    TextColor = IrasColors.ButtonTextColor,
                };
                cancel.Clicked += Close_Clicked;


                var save = new Button()
                {
                    BackgroundColor = IrasColors.ButtonColor,
                    Text = Txt.Get(Text.DialogButtonSpeichern),
                    TextColor = IrasColors.ButtonTextColor,
                };
                save.Clicked += Save_Clicked;

                // Added after the optional fields, so the pad appears below name and place and
                // above the Save and Cancel buttons.
                m_spview = new SignaturePadView
                {

                    HeightRequest = 250,
                    CaptionText = "Unterschreiben Sie bitte über der Linie",
                    ClearText = "Löschen"
                };

                content.Children.Add(m_spview);

                content.Children.Add(save);
                content.Children.Add(cancel);

                Content = content;

            }
            catch
            {
                Content = new StackLayout
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = Txt.Get(Text.HelpPopupError),
                            TextColor = IrasColors.GliederungselementTextcolor,

                        },
                    }
                };
            }
        }

        /// <summary>
        /// Copies in 16 KB chunks until Read returns 0. Example: a 40,000-byte image takes reads of
        /// 16384, 16384 and 7232 bytes, then a final 0 ends the loop.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[16 * 1024]; // Fairly arbitrary size
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// Order matters: the footers are updated and the page is popped before the callback runs.
        /// The callback therefore sees the new values with the page already closed.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            // A null stream is treated as "no signature" and leads to the alert in the else
            // branch. In that case nothing is written and the page stays open.
            var image = await m_spview.GetImageStreamAsync(SignatureImageFormat.Png);
            if ((image != null))
            {
                MemoryStream ms = new MemoryStream();
                CopyStream(image, ms);
                if (m_entryname != null)
                {
                    m_namefooter.Value = m_entryname.Text;
                }
                if (m_entryort != null)
                {
                    m_ortfooter.Value = m_entryort.Text;
                }
                // ToArray copies the whole buffer regardless of the stream position, so no rewind
                // is needed after CopyStream.
                m_signfooter.Value = System.Convert.ToBase64String(ms.ToArray());

                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch { }

                // Runs even if PopAsync threw, because that exception is swallowed just above.
                if (m_callback != null)
                {
                    m_callback.Invoke();
                }
            }
            else
            {
                await DisplayAlert(Text.Achtung.Get(), "Keine Unterschrift erkannt", Text.Ok.Get());
            }
        }

        /// <summary>
        /// Cancel only closes the page. The footers keep their earlier values and the callback is
        /// not called.
        /// </summary>
        private async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch { }
        }

    }


    // Classic Signature Pad
    public class SignPopupExport : Rg.Plugins.Popup.Pages.PopupPage, IDialogResult
    {
        /// <summary>
        /// Signature pad for export. The caller reads the outcome through IDialogResult.Result and
        /// the captured data through SignResult once the page has closed.
        /// </summary>
        SignaturePadView m_spview = default(SignaturePadView);

        /// <summary>
        /// Replaced by a new SignData on every Save tap, even when no signature is drawn. In that
        /// case it stays empty while Result remains Pending.
        /// </summary>
        public ZenteRen.Api.SignData SignResult { get; private set; }

        Entry m_entryname;
        Entry m_entryort;

        public DialogResult_e Result { get; private set; }

        public SignPopupExport(string _signer)
        {
            try
            {
                IsAnimationEnabled = false;
                CloseWhenBackgroundIsClicked = false;
                WidthRequest = 500;

                // Stays Pending until Save succeeds (Success) or Cancel is tapped (Abort).
                Result = DialogResult_e.Pending;

                var content = new StackLayout
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    WidthRequest = 500,
                };


                {
                    // Two rows of 40 units each: the signer label and entry, then the place label
                    // and entry. Labels take the auto-sized column and entries take the remaining
                    // width.
                    var gridA = new Grid
                    {
                        RowSpacing = 3
                    };

                    gridA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    gridA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });


                    gridA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });
                    gridA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });

                    var l_name = new Label
                    {
                        Text = _signer + ":",
                        TextColor = IrasColors.GliederungselementTextcolor,
                    };

                    m_entryname = new Entry
                    {
                        BackgroundColor = IrasColors.TextBoxBackground,
                        TextColor = IrasColors.TextBoxText,
                    };

                    gridA.AddChild(l_name, 0, 0, 1, 1);
                    gridA.AddChild(m_entryname, 0, 1, 1, 1);


                    var l_ort = new Label
                    {
                        Text = "Ort:",
                        TextColor = IrasColors.GliederungselementTextcolor,
                    };

                    m_entryort = new Entry
                    {
                        BackgroundColor = IrasColors.TextBoxBackground,
                        TextColor = IrasColors.TextBoxText,
                    };

                    gridA.AddChild(l_ort, 1, 0, 1, 1);
                    gridA.AddChild(m_entryort, 1, 1, 1, 1);

                    content.Children.Add(gridA);
                }


                {
                    // Two equal star columns hold Cancel and Save side by side in one 40-unit row.
                    // The pad is added before this grid, so it sits above the buttons.
                    var gridA = new Grid
                    {
                        RowSpacing = 3,
                        ColumnSpacing = 3
                    };

                    gridA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    gridA.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    gridA.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40, GridUnitType.Absolute) });

                    var cancel = new Button()
                    {
                        BackgroundColor = IrasColors.ButtonColor,
                        Text = Txt.Get(Text.Abbrechen),
                        TextColor = IrasColors.ButtonTextColor,
                    };
                    cancel.Clicked += Close_Clicked;


                    var save = new Button()
                    {
                        BackgroundColor = IrasColors.ButtonColor,
                        Text = Txt.Get(Text.DialogButtonSpeichern),
                        TextColor = IrasColors.ButtonTextColor,
                    };
                    save.Clicked += Save_Clicked;

                    gridA.AddChild(cancel, 0, 0, 1, 1);
                    gridA.AddChild(save, 0, 1, 1, 1);

                    m_spview = new SignaturePadView
                    {

                        HeightRequest = 250,
                        CaptionText = "Unterschreiben Sie bitte über der Linie",
                        ClearText = "Löschen"
                    };

                    content.Children.Add(m_spview);
                    content.Children.Add(gridA);
                }

                Content = content;
            }
            catch
            {
                Content = new StackLayout
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    Children =
                    {
                        new Label
                        {
                            Text = Txt.Get(Text.HelpPopupError),
                            TextColor = IrasColors.GliederungselementTextcolor,

                        },
                    }
                };
            }
        }

        /// <summary>
        /// Same chunked copy as in the checklist popup: it reads until Read returns 0 and writes
        /// each chunk as it arrives.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[16 * 1024]; // Fairly arbitrary size
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        /// <summary>
        /// On success it fills Signer and Ort from the entries and Sign with the Base64 PNG, then
        /// closes the page and marks the result Success.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            SignResult = new SignData();

            var image = await m_spview.GetImageStreamAsync(SignatureImageFormat.Png);
            if ((image != null))
            {
                MemoryStream ms = new MemoryStream();
                CopyStream(image, ms);
                if (m_entryname != null)
                {
                    SignResult.Signer = m_entryname.Text;
                }
                if (m_entryort != null)
                {
                    SignResult.Ort = m_entryort.Text;
                }
                SignResult.Sign = System.Convert.ToBase64String(ms.ToArray());

                try
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                catch { }
                // Set after the pop attempt, whether or not PopAsync threw.
                Result = DialogResult_e.Success;
            }
            else
            {
                // No signature: an alert is shown, the page stays open and Result is left
                // unchanged.
                await DisplayAlert(Text.Achtung.Get(), "Keine Unterschrift erkannt", Text.Ok.Get());
            }
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync();
            }
            catch { }
            // Abort is set after the pop attempt. SignResult keeps whatever the last Save tap
            // created, which may be an empty SignData.
            Result = DialogResult_e.Abort;
        }

    }
}
