/*
 * Builds one list row for a generated document and carries out the row's two actions against the
 * project shown at that moment. The constructor binds three labels and two icons to properties of
 * the row's BindingContext and lays them out in a grid. The tap handlers read that same
 * BindingContext when tapped, so they act on whatever document the row shows then. Download passes
 * a request address, built from the project's API settings and session, to the downloader; delete
 * asks first, sends a delete command, then triggers a document refresh.
 */
using System;
using Xamarin.Forms;
using ZenteRen;
using ZenteRen.Api;
using ZenteRen.Utility;

namespace XamarinTest
{
    /// <summary>
    /// One row of the generated-documents list (a JSONGenDocs): type, date, user, a download
    /// icon and, for erasable documents, a delete icon. Both act on the project whose documents
    /// are shown (Iras.Instance.ModelProject).
    /// </summary>
    class DocumentsCell : ViewCell
    {
        /// <summary>
        /// The three star columns share the width left after the two 30-unit icon columns in the
        /// ratio 45:25:20. At a row width of 330 that leaves 270, giving 135, 75 and 60.
        /// </summary>
        public DocumentsCell()
        {
            Label typ = ListLabel("DownloadName");
            Label date = ListLabel("Date");
            Label user = ListLabel("UserName");

            var imgdownload = new ImageClassUsed();
            imgdownload.SetBinding(Image.SourceProperty, "ImgDownload");
            var tapdownload = new TapGestureRecognizer();
            tapdownload.Tapped += Download_Tapped;
            imgdownload.GestureRecognizers.Add(tapdownload);

            var imgdelete = new ImageClassUsed();
            // The icon's picture comes from the document's ImgDelete value, but Delete_Tapped
            // checks Erasable on its own, so tapping a shown icon does nothing for a document that
            // is not erasable.
            imgdelete.SetBinding(Image.SourceProperty, "ImgDelete");
            var tapdelete = new TapGestureRecognizer();
            tapdelete.Tapped += Delete_Tapped;
            imgdelete.GestureRecognizers.Add(tapdelete);

            Grid grid = new Grid()
            {
                Margin = new Thickness(1),
                BackgroundColor = IrasColors.ListItemBackground,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(45, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Absolute) },
                }
            };
            grid.Children.Add(typ, 0, 0);
            grid.Children.Add(date, 1, 0);
            grid.Children.Add(user, 2, 0);
            grid.Children.Add(imgdownload, 3, 0);
            grid.Children.Add(imgdelete, 4, 0);
            View = grid;
        }

        /// <summary>A list text bound to the document's property of that name.</summary>
        private static Label ListLabel(string path)
        {
            Label label = new Label
            {
                FontSize = 15,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0),
                TextColor = IrasColors.ListItemTextColor
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        private void Download_Tapped(object sender, EventArgs e)
        {
            var doc = BindingContext as JSONGenDocs;
            IrasProject proj = Iras.Instance.ModelProject;
            // The query parameters are appended with no separator of their own, so they rely on
            // the string BuildApiUrl returns ending where a parameter can begin.
            string url = proj.Api.Settings.BuildApiUrl(proj.Api.SessionString) + "GenDoc=1&id=" + doc.id + "&ext=" + doc.Extension;
            Download.downloadGeneratedDoc(url, doc.DownloadName, doc.MimeTyp, proj);
        }

        /// <summary>
        /// Only erasable documents are deleted, after the user confirms; the list is then read
        /// again from the box.
        /// </summary>
        private async void Delete_Tapped(object sender, EventArgs e)
        {
            var doc = BindingContext as JSONGenDocs;
            if (doc.Erasable)
            {
                IrasProject proj = Iras.Instance.ModelProject;
                // DisplayAlert yields true only for the delete button; the cancel button leaves
                // the document untouched.
                if (await IRASMainPage.Instance.DisplayAlert(Txt.Get(Text.Achtung), doc.DownloadName, Txt.Get(Text.DialogButtonLöschen), Txt.Get(Text.DialogButtonAbbrechen)))
                {
                    await proj.WebAccess.RunCommandAsync(proj.Api.Settings.BuildApiUrl(proj.Api.SessionString) + "DeleteGenDoc=1&id=" + doc.id, 8500, proj.Api);
                    // Awaited after the delete command, so the document list is reread only once
                    // that command has finished.
                    await proj.Api.StartDocumentUpdate();
                }
            }
        }
    }
}
