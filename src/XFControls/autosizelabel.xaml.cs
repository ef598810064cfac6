/*
 * A label wrapper that picks its own font size from its text and the space it gets. It holds an
 * inner Label as content and mirrors its own bindable properties onto it in OnPropertyChanged.
 * Whenever its size, text or line count changes, it estimates the largest fitting font size from
 * the longest line and the line count and stores it as PreferredFontSize. It then hands that
 * estimate to the nearest AutoFontSizeView ancestor, which writes the final size back through
 * FontSize. Without such an ancestor the estimate is never applied.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

// Auto font size label
// It works only in a AutoFontSizeView container

namespace XFControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AutoSizeLabel : ContentView, IAutoFontSizeControl
    {
        private Label _label;
        /// <summary>
        /// Found on the first preferred size update and kept once found; while it is null, each
        /// update searches the parent chain again.
        /// </summary>
        private AutoFontSizeView _fontSizeContainer;
        private ProportionalPadding _proportionalPadding;
        private double _preferredSize;
        /// <summary>
        /// Read when the label joins its container, on the first update that finds one; an empty
        /// name keeps the label out of any group.
        /// </summary>
        private string _autoSizeGroup = string.Empty;

        public AutoSizeLabel()
        {
            // Created before the property sets below, because those that differ from their
            // defaults raise OnPropertyChanged, which writes to this label.
            _label = new Label {  // This needs to be defined here, icw "implicit operator Label"
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _label.TextColor = Color.Black;
            Padding = new Thickness(0);
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            LineCount = -1;
            Text = string.Empty;
            TextColor = Color.Black;
            // Starts with a padding of "10%"; later changes of ProportionalPadding are passed on
            // to this object.
            _proportionalPadding = new ProportionalPadding(this, "10%");
            SizeChanged += AutoSizeLabel_SizeChanged;
            Content = _label;
        }
        
        // Make is easy to use this control as a normal label
        public static implicit operator Label(AutoSizeLabel asl)
        {
            // Returns the inner label itself, so changes made through it go straight to the
            // display without updating this control's bindable properties.
            return (asl)._label;
        }

        public string AutoSizeGroup {
            get { return _autoSizeGroup; }
            set { _autoSizeGroup = value; }
        }

        public double PreferredFontSize
        {
            get { return _preferredSize; }
            // Always calls UpdatePreferredFontSize, even when the value is unchanged, so the
            // container still gets the chance to apply a pending group change.
            private set {
                if (_preferredSize != value) { 
                    _preferredSize = value;
                }
                UpdatePreferredFontSize();
            }
        }

        private void UpdatePreferredFontSize()
        {
            if (_fontSizeContainer == null)
                _fontSizeContainer = AutoFontSizeView.AddControlToAutoSizeView(this);
            _fontSizeContainer?.UpdatePreferredSize(this);
        }

        /// <summary>
        /// Written by the container; it reads and writes the inner label's size, not a bindable
        /// property of this control.
        /// </summary>
        public double FontSize {
            get => _label.FontSize;
            set => _label.FontSize = value;
        }

        Element IAutoFontSizeControl.Parent => Parent;

        public string Text
        { 
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public int LineCount
        {
            get => (int) GetValue(LineCountProperty);
            set => SetValue(LineCountProperty, value);
        }

        public Color TextColor
        {
            get => (Color) GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }
        
        /// <summary>
        /// This property, HorizontalOptions and Style hide the inherited members of the same name,
        /// as Font does with new. Their values reach the inner label through OnPropertyChanged.
        /// </summary>
        public LayoutOptions VerticalOptions {
            get => (LayoutOptions) GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public LayoutOptions HorizontalOptions {
            get => (LayoutOptions) GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public Style Style {
            get => (Style) GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        public new Font Font {
            get => (Font) GetValue(FontProperty);
            set => SetValue(FontProperty, value);
        }

        public string ProportionalPadding
        {
            get => (string)GetValue(ProportionalPaddingProperty);
            set => SetValue(ProportionalPaddingProperty, value);
        }

		public TextAlignment VerticalTextAlignment {
            get => (TextAlignment) GetValue(VerticalTextAlignmentProperty);
            set => SetValue(VerticalTextAlignmentProperty, value);
        }

        public TextAlignment HorizontalTextAlignment {
            get => (TextAlignment) GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        private void AutoSizeLabel_SizeChanged(object sender, EventArgs e)
        {
            var view = (View) sender;
            UpdatePreferredSize(view);
        }

        /// <summary>
        /// Estimates the largest font size that fits. Empty text, text of line breaks only or a
        /// zero-sized view yields NaN, which the container ignores.
        /// </summary>
        void UpdatePreferredSize(View view)
        {
            Thickness padding = new Thickness(0);
            string txt = Text;
            double fs = double.NaN;
            if (txt != null && txt.Trim('\n', '\r').Length > 0 && view != null && view.Width > 0 && view.Height > 0){
                // The view's padding is subtracted from the usable height and width below.
                if (view is ContentView)
                    padding = (view as ContentView).Padding;
                   
                // Line height as a multiple of font size; platforms other than the three listed
                // keep 1.2.
                double lineHeight = 1.2;
                switch (Device.RuntimePlatform) {
                    case Device.iOS:
                        lineHeight = 1.2;
                        break;
                    case Device.Android:
                        lineHeight = 1.2;
                        break;
                    case Device.UWP:
                        lineHeight = 1.3;
                        break;
                }

                string[] lines = txt.Split(new Char[] { '\n', '\r' } , StringSplitOptions.RemoveEmptyEntries);
                // Width is judged by the longest line; of several lines of equal length, the first
                // is used.
                int charCount = lines.Max(s => s.Length);
                string line = lines.Where(s => s.Length == charCount).FirstOrDefault();
                int countUpperCase = line.Count(c => (char.IsUpper(c) || char.IsDigit(c)));
                int countLowerCase = line.Count(c => char.IsLower(c));
                int countPunctuation = line.Count(c => char.IsPunctuation(c));
                // Average character width as a fraction of font size: 0.8 for capitals and digits,
                // 0.4 for lowercase, 0.2 for punctuation. Other characters, such as spaces, count
                // toward charCount but add nothing here. A longest line with none of the three
                // kinds gives 0/0, so ratio, fs2 and fs are NaN.
                double ratio = (countUpperCase * 0.8 + countLowerCase * 0.4 + countPunctuation * 0.2) / (countUpperCase + countLowerCase + countPunctuation);
                // A positive LineCount overrides the counted lines and reserves height for that
                // many.
                int lc = LineCount > 0 ? LineCount: lines.Length;
                double viewHeight = view.Height - padding.VerticalThickness;
                double viewWidth = view.Width - padding.HorizontalThickness;
                // Worked example: "Hello" in a 200 by 60 view with no padding and line height 1.2.
                // One capital and four lowercase give a ratio of 2.4/5 = 0.48. Then fs1 = 60/1.2 -
                // 0.5 = 49.5 and fs2 = 200/(5*0.48) - 2.2 ≈ 81.1, so fs = 49.5 - 1 = 48.5.
                double fs1 = viewHeight / (lc * lineHeight)- 0.5;
                double fs2 = viewWidth / (charCount * ratio) - 2.2;
                fs = Math.Min(fs1,fs2);
                fs -= 1;               
            }
            PreferredFontSize = fs;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Forwards each mirrored property to the inner label; Text and LineCount also trigger
            // a new size estimate.
            switch (propertyName)
            {
                case "VerticalOptions":
                    _label.VerticalOptions = VerticalOptions;
                    break;
                case "HorizontalOptions":
                    _label.HorizontalOptions = HorizontalOptions;
                    break;
                case "TextColor":
                    _label.TextColor = TextColor;
                    break;
                case "Text":
                    // Also reached through bindings; the size is calculated from the new text.
                    _label.Text = Text;
                    UpdatePreferredSize(this);
                    break;
                case "LineCount":
                    UpdatePreferredSize(this);
                    break;
                case "Style":
                    _label.Style = Style;
                    break;
                case "ProportionalPadding":
                    _proportionalPadding.ValueChanged(GetValue (ProportionalPaddingProperty));
                    break;
                case "Font":
                    // Font is copied in three parts: size, attributes and family.
                    _label.FontSize = Font.FontSize;
                    _label.FontAttributes = Font.FontAttributes;
                    _label.FontFamily = Font.FontFamily;
                    break;
                case "VerticalTextAlignment":
                    _label.VerticalTextAlignment = VerticalTextAlignment;
                    break;
                case "HorizontalTextAlignment":
                    _label.HorizontalTextAlignment = HorizontalTextAlignment;
                    break;
            }            
        }

        /// <summary>
        /// The Text and LineCount defaults match what the constructor sets, so those sets raise no
        /// change; a LineCount of -1 means the lines in the text are counted.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(AutoSizeLabel), string.Empty);
        public static readonly BindableProperty LineCountProperty = BindableProperty.Create("LineCount", typeof(int), typeof(AutoSizeLabel), -1);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(AutoSizeLabel), defaultValue: Color.Black);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(AutoSizeLabel), defaultValue: LayoutOptions.Start);
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(AutoSizeLabel), defaultValue: LayoutOptions.Start);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create("Style", typeof(Style), typeof(AutoSizeLabel), new Style(typeof(Label)));
        public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(AutoSizeLabel), new Font());
        public static readonly BindableProperty ProportionalPaddingProperty = BindableProperty.Create("ProportionalPadding", typeof(string), typeof(AutoSizeLabel), string.Empty);
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(AutoSizeLabel), defaultValue: TextAlignment.Start);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(AutoSizeLabel), defaultValue: TextAlignment.Start);
    }
}
