// The screen as text: the open alert, else the top popup, else the page of the top activity.
// Elements are listed in reading order, indented by nesting; interactive ones are numbered [N]:
// buttons, entries, editors, switches, sliders, date pickers, views with a tap gesture, list items,
// signature pads (sign N) and drawn views (picture N FILE).
// Build it on the main thread.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using SkiaSharp.Views.Forms;
using StandIn;
using Xamarin.Forms;

namespace AndroidHost
{
    /// <summary>
    /// Renders what the simulated device shows as indented text lines and maps each numbered
    /// element back to an input action. Capture picks one source in order: an open dialog, else a
    /// home-screen note when no activity runs, else the top popup (attached to the platform first),
    /// else the app's main page. AddPage unwraps navigation, flyout and tabbed pages down to
    /// content pages. AddView then walks the views, ordering layout children by Y then X and
    /// listing at most 100 list rows. Each Line given a Target appends it to m_targets, so its
    /// printed [N] is its 1-based index, which Find reads back. Target checks that the view and its
    /// parents are enabled before returning its tap or type action.
    /// </summary>
    internal sealed class Screen
    {
        private const int MaxListItems = 100;

        private readonly List<Target> m_targets = new List<Target>();

        public List<string> Lines { get; } = new List<string>();

        public static Screen Capture()
        {
            var screen = new Screen();
            AndroidDevice device = Device.Current;
            DeviceDialog dialog = DeviceDialogs.Top;
            IReadOnlyList<PopupPage> popups = PopupNavigation.Instance.PopupStack;
            if (dialog != null)
            {
                screen.Lines.Add("alert: " + dialog.Title);
                if (!string.IsNullOrEmpty(dialog.Message))
                    screen.Lines.Add("  " + OneLine(dialog.Message));
                screen.Lines.Add("  " + string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]")) + "   (answer BUTTON)");
            }
            else if (device.TopActivity == null)
            {
                screen.Lines.Add("(home screen: no activity of the app)");
            }
            else if (popups.Count > 0)
            {
                PopupPage popup = popups[popups.Count - 1];
                if (!popup.IsPlatformEnabled)
                    FormsPlatform.Attach(popup);
                screen.AddPage(popup, 0, "popup");
            }
            else if (Application.Current?.MainPage != null)
            {
                screen.AddPage(Application.Current.MainPage, 0, "page");
            }
            else
            {
                screen.Lines.Add("(activity " + device.TopActivity.GetType().Name + " shows no page)");
            }
            if (device.TopActivity != null && !device.InForeground)
                screen.Lines.Insert(0, "(the app is in the background)");
            return screen;
        }

        /// <summary>The element numbered N, or the first whose text is (else contains) the given text.</summary>
        public Target Find(string numberOrText)
        {
            if (int.TryParse(numberOrText, out int n) && n >= 1 && n <= m_targets.Count)
                return m_targets[n - 1];
            return m_targets.FirstOrDefault(t => string.Equals(t.Text, numberOrText, StringComparison.OrdinalIgnoreCase))
                ?? m_targets.FirstOrDefault(t => t.Text.Contains(numberOrText, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("no element " + numberOrText + " on the screen");
        }

        private void AddPage(Page page, int depth, string kind)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    AddPage(navigation.CurrentPage, depth, kind);
                    break;
                case FlyoutPage flyout:
                    if (flyout.IsPresented)
                        AddPage(flyout.Flyout, depth, "flyout");
                    AddPage(flyout.Detail, depth, kind);
                    break;
                case TabbedPage tabbed:
                    Line(depth, "tabs: " + string.Join(" | ", tabbed.Children.Select(p => p == tabbed.CurrentPage ? "*" + p.Title : p.Title)));
                    AddPage(tabbed.CurrentPage, depth, kind);
                    break;
                case ContentPage content:
                    Line(depth, kind + ": " + content.GetType().Name + (string.IsNullOrEmpty(content.Title) ? "" : " \"" + content.Title + "\""));
                    AddView(content.Content, depth + 1);
                    break;
                default:
                    Line(depth, kind + ": " + page?.GetType().Name);
                    break;
            }
        }

        private void AddView(View view, int depth)
        {
            if (view == null || !view.IsVisible || view.Opacity <= 0)
                return;
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            Target tap = taps.Count == 0 ? null : new Target(view, Texts(view), () => taps.ForEach(t => t.SendTapped(view)), null);
            switch (view)
            {
                case Label label:
                    string text = OneLine(label.FormattedText?.ToString() ?? label.Text);
                    if (text.Length > 0 || tap != null)
                        Line(depth, "label \"" + text + "\"", tap);
                    break;
                case Button button:
                    string caption = button.Text ?? Describe(button.ImageSource);
                    Line(depth, "button \"" + caption + "\"", new Target(view, caption, () => ((IButtonController)button).SendClicked(), null));
                    break;
                case Entry entry:
                    Line(depth, "entry \"" + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "\"" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")"),
                        new Target(view, entry.Placeholder ?? entry.Text ?? "", null, value =>
                        {
                            entry.Text = value;
                            ((IEntryController)entry).SendCompleted();
                        }));
                    break;
                case Editor editor:
                    Line(depth, "editor \"" + OneLine(editor.Text) + "\"", new Target(view, editor.Placeholder ?? editor.Text ?? "", null, value =>
                    {
                        editor.Text = value;
                        editor.SendCompleted();
                    }));
                    break;
                case Switch toggle:
                    Line(depth, "switch " + (toggle.IsToggled ? "on" : "off"), new Target(view, "switch", () => toggle.IsToggled = !toggle.IsToggled, null));
                    break;
                case Slider slider:
                    Line(depth, "slider " + slider.Value.ToString(CultureInfo.InvariantCulture) + " (" + slider.Minimum + ".." + slider.Maximum + ")",
                        new Target(view, "slider", null, value => slider.Value = double.Parse(value, CultureInfo.InvariantCulture)));
                    break;
                case DatePicker picker:
                    Line(depth, "date " + picker.Date.ToString("yyyy-MM-dd"), new Target(view, "date", null, value => picker.Date = DateTime.Parse(value, CultureInfo.InvariantCulture)));
                    break;
                case Image image:
                    if (image.Source != null || tap != null)
                        Line(depth, "image " + Describe(image.Source), tap);
                    break;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Line(depth, "busy");
                    break;
                case WebView web:
                    Line(depth, "web " + (web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? "html " + OneLine(html.Html) : ""));
                    break;
                case ListView list:
                    AddList(list, depth);
                    break;
                case BoxView _:
                    if (tap != null)
                        Line(depth, "box", tap);
                    break;
                case SignaturePadView pad:
                    Line(depth, "signature pad" + (pad.Strokes.Count > 0 ? " (signed)" : ""), new Target(view, "signature pad", null, null));
                    AddView(pad.Content, depth + 1);
                    break;
                case SKCanvasView _:
                    Line(depth, "view " + view.GetType().Name, tap ?? new Target(view, view.GetType().Name, null, null));
                    break;
                case ScrollView scroll:
                    AddChildren(new[] { scroll.Content }, depth, tap);
                    break;
                case ContentView content:
                    AddChildren(new[] { content.Content }, depth, tap);
                    break;
                case Layout layout:
                    AddChildren(((ILayoutController)layout).Children.OfType<View>(), depth, tap);
                    break;
                default:
                    // Views of the other stand-ins: an image when it has an ImageSource Source, else its type.
                    if (view.GetType().GetProperty("Source")?.GetValue(view) is ImageSource source)
                        Line(depth, "image " + Describe(source), tap);
                    else
                        Line(depth, "view " + view.GetType().Name, tap);
                    break;
            }
        }

        /// <summary>A tappable container is listed as an area; its children go below it.</summary>
        private void AddChildren(IEnumerable<View> children, int depth, Target tap)
        {
            if (tap != null)
                Line(depth++, "area \"" + tap.Text + "\"", tap);
            foreach (View child in children.Where(c => c != null).OrderBy(c => c.Bounds.Y).ThenBy(c => c.Bounds.X))
                AddView(child, depth);
        }

        private void AddList(ListView list, int depth)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            Line(depth, "list (" + items.Count + (list.IsGroupingEnabled ? " groups)" : " items)"));
            AddView(list.HeaderElement as View, depth + 1);
            int shown = 0;
            for (int i = 0; i < items.Count && shown < MaxListItems; i++)
            {
                int index = i;
                if (!list.IsGroupingEnabled)
                {
                    Cell cell = items[i];
                    AddCell(cell, depth + 1, () => list.NotifyRowTapped(index, cell));
                    shown++;
                    continue;
                }
                var group = items.GetGroup(i);
                AddCell(group.HeaderContent, depth + 1, null);
                for (int j = 0; j < group.Count && shown < MaxListItems; j++, shown++)
                {
                    int inGroup = j;
                    Cell cell = group[j];
                    AddCell(cell, depth + 2, () => list.NotifyRowTapped(index, inGroup, cell));
                }
            }
            if (shown == MaxListItems)
                Line(depth + 1, "(list shortened to " + MaxListItems + " items)");
            AddView(list.FooterElement as View, depth + 1);
        }

        private void AddCell(Cell cell, int depth, Action tap)
        {
            switch (cell)
            {
                case ViewCell viewCell:
                    Line(depth, "item", tap == null ? null : new Target(viewCell.View, Texts(viewCell.View), tap, null));
                    AddView(viewCell.View, depth + 1);
                    break;
                case TextCell textCell:
                    Line(depth, "item \"" + textCell.Text + "\"" + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + textCell.Detail),
                        tap == null ? null : new Target(null, textCell.Text ?? "", tap, null));
                    break;
            }
        }

        private void Line(int depth, string text, Target target = null)
        {
            if (target != null)
            {
                m_targets.Add(target);
                text = "[" + m_targets.Count + "] " + text;
            }
            Lines.Add(new string(' ', 2 * depth) + text);
        }

        /// <summary>The texts of the labels and buttons in the view, joined.</summary>
        private static string Texts(View view)
        {
            var texts = new List<string>();
            void Collect(Element element)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return;
                if (element is Label label && !string.IsNullOrEmpty(label.FormattedText?.ToString() ?? label.Text))
                    texts.Add(OneLine(label.FormattedText?.ToString() ?? label.Text));
                else if (element is Button button && !string.IsNullOrEmpty(button.Text))
                    texts.Add(button.Text);
                foreach (Element child in ((IElementController)element).LogicalChildren)
                    Collect(child);
            }
            if (view != null)
                Collect(view);
            return string.Join(" | ", texts);
        }

        private static string OneLine(string text)
        {
            return (text ?? "").Replace("\r", "").Replace("\n", "\\n");
        }

        /// <summary>
        /// A file name, a URI, or for an embedded resource (ImageSource.FromResource keeps the
        /// name only in the closure that opens the stream) the resource's last two name parts.
        /// </summary>
        private static string Describe(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case FontImageSource font:
                    return "glyph " + font.Glyph;
                case StreamImageSource stream:
                    string name = ClosureString(stream.Stream, 0);
                    return name == null ? "(stream)" : string.Join(".", name.Split('.').TakeLast(2));
                default:
                    return "";
            }
        }

        private static string ClosureString(object value, int depth)
        {
            object target = value is Delegate d ? d.Target : value;
            if (target == null || depth > 4)
                return null;
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object fieldValue = field.GetValue(target);
                if (fieldValue is string s && s.Contains('.'))
                    return s;
                if (fieldValue is Delegate || (fieldValue != null && fieldValue.GetType().Name.Contains("<>")))
                {
                    string found = ClosureString(fieldValue, depth + 1);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        public sealed class Target
        {
            private readonly View m_view;
            private readonly Action m_tap;
            private readonly Action<string> m_type;

            public Target(View view, string text, Action tap, Action<string> type)
            {
                m_view = view;
                Text = text;
                m_tap = tap;
                m_type = type;
            }

            public string Text { get; }

            /// <summary>What tapping does, once the element is found to take taps.</summary>
            public Action TapAction()
            {
                CheckEnabled();
                if (m_tap == null)
                    throw new InvalidOperationException("\"" + Text + "\" takes no tap; use type N TEXT");
                return m_tap;
            }

            /// <summary>What typing the text does, once the element is found to take text.</summary>
            public Action TypeAction(string text)
            {
                CheckEnabled();
                if (m_type == null)
                    throw new InvalidOperationException("\"" + Text + "\" takes no text");
                return () => m_type(text);
            }

            /// <summary>What signing does: one stroke across signature pad N.</summary>
            public Action SignAction()
            {
                CheckEnabled();
                var pad = m_view as SignaturePadView ?? throw new InvalidOperationException("\"" + Text + "\" is no signature pad");
                double w = pad.Width > 0 ? pad.Width : 300, h = pad.Height > 0 ? pad.Height : 150;
                return () => pad.AddStroke(new[] { 0.1, 0.3, 0.5, 0.7, 0.9 }.Select((x, i) => new Point(w * x, h * (i % 2 == 0 ? 0.6 : 0.3))));
            }

            /// <summary>The last drawing of a drawn view as PNG.</summary>
            public byte[] Picture()
            {
                var canvas = m_view as SKCanvasView ?? throw new InvalidOperationException("\"" + Text + "\" is no drawn view");
                return canvas.LastPng ?? throw new InvalidOperationException("\"" + Text + "\" has not been drawn yet");
            }

            /// <summary>A disabled element or one inside a disabled parent takes no input.</summary>
            private void CheckEnabled()
            {
                for (Element e = m_view; e != null; e = e.Parent)
                {
                    if (e is VisualElement visual && !visual.IsEnabled)
                        throw new InvalidOperationException("\"" + Text + "\" is disabled");
                }
            }
        }
    }
}
