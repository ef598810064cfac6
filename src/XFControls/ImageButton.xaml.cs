/*
 * Combines child views named theButton, theImage, theImageView, theShadow and theGloss into one
 * control, and exposes one set of bindable properties for all of them. Each property is stored on
 * this view and copied onto the matching children in OnPropertyChanged whenever it changes, so the
 * children only hold mirrored values. Command, its parameter, the enabled state and the Clicked
 * event go to both theButton and theGloss, so a tap on either one behaves the same. Image padding
 * is given as a string, parsed by GetPaddingFromValue, and applied again on each size change
 * because its percentage form depends on the current size.
 */
using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XFControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageButton : ContentView
    {
        /// <summary>
        /// Each name passed to Create must equal a case string in the OnPropertyChanged switch; if
        /// a name and its case differ, changes to that property no longer reach any child.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(
            "BackgroundColor", typeof(Color), typeof(ImageButton), defaultValue: Color.White);

        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
            "Image", typeof(string), typeof(ImageButton));

        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(
            "InputTransparent", typeof(bool), typeof(ImageButton), defaultValue: false);

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
            "CornerRadius", typeof(int), typeof(ImageButton), defaultValue: 3);

        /// <summary>
        /// A string rather than a Thickness so it can also carry the percentage form;
        /// GetPaddingFromValue lists the accepted forms.
        /// </summary>
        public static readonly BindableProperty ImagePaddingProperty = BindableProperty.Create(
            "ImagePadding", typeof(string), typeof(ImageButton), defaultValue: string.Empty);

        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(
            "HasShadow", typeof(bool), typeof(ImageButton), defaultValue: false);

        public static readonly BindableProperty ShadowColorProperty = BindableProperty.Create(
            "ShadowColor", typeof(Color), typeof(ImageButton), defaultValue: Color.Black);

        public static readonly BindableProperty HasGlossProperty = BindableProperty.Create(
            "HasGloss", typeof(bool), typeof(ImageButton), defaultValue: true);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            "Text", typeof(string), typeof(ImageButton), defaultValue: string.Empty);

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            "TextColor", typeof(Color), typeof(ImageButton), defaultValue: Color.Black);

        /// <summary>
        /// Held as a string so that both named sizes and plain numbers can go through
        /// FontSizeConverter in ParseFontSize.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            "FontSize", typeof(string), typeof(ImageButton), defaultValue: "Default");

        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(
            "FontAttributes", typeof(FontAttributes), typeof(ImageButton), defaultValue: FontAttributes.None);

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            "Command", typeof(ICommand), typeof(ImageButton));

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            "CommandParameter", typeof(object), typeof(ImageButton));

        /// <summary>
        /// The last ImagePadding string, kept so the size handler can recompute a percentage
        /// padding. It starts as "0", which yields a zero Thickness until ImagePadding is set.
        /// </summary>
        private string m_preferredPadding = "0";

        /// <summary>
        /// A single converter instance, reused for every FontSize change.
        /// </summary>
        FontSizeConverter m_fontSizeConverter = new FontSizeConverter();

        public ImageButton()
        {
            InitializeComponent();
            // A percentage such as "10%" depends on the image view's current size, so the padding
            // has to be recomputed after every resize.
            this.SizeChanged += ImageButton_SizeChanged;
        }

        void ImageButton_SizeChanged(object sender, EventArgs e)
        {
            // The fixed forms produce the same Thickness each time; only the percentage form
            // changes with the size.
            SetImagePadding(GetPaddingFromValue(m_preferredPadding));
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public bool InputTransparent
        {
            get { return (bool)GetValue(InputTransparentProperty); }
            set { SetValue(InputTransparentProperty, value); }
        }

        public int CornerRadius
        {
            get { return (int)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        public string ImagePadding
        {
            get { return (string)GetValue(ImagePaddingProperty); }
            set { SetValue(ImagePaddingProperty, value); }
        }

        public bool HasShadow
        {
            get { return (bool)GetValue(HasShadowProperty); }
            set { SetValue(HasShadowProperty, value); }
        }

        public Color ShadowColor
        {
            get { return (Color)GetValue(ShadowColorProperty); }
            set { SetValue(ShadowColorProperty, value); }
        }

        public bool HasGloss
        {
            get { return (bool)GetValue(HasGlossProperty); }
            set { SetValue(HasGlossProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public string FontSize
        {
            get { return (string)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Each handler is added to both theButton and theGloss, so it runs for a tap on either
        /// one, with the tapped child as sender. Removal also has to detach it from both, or it
        /// stays attached to one of them.
        /// </summary>
        public event EventHandler Clicked
        {
            add
            {
                theButton.Clicked += value;
                theGloss.Clicked += value;
            }
            remove
            {
                theButton.Clicked -= value;
                theGloss.Clicked -= value;
            }
        }

        /// <summary>
        /// base.OnPropertyChanged runs first, then the switch copies the new value onto the
        /// children. Only changes arrive here, so a child keeps whatever value the XAML gave it
        /// until the matching property is set. Names that are not listed, such as most inherited
        /// properties, are ignored.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case "BackgroundColor":
                    // BackgroundColorProperty here is this class's own field, so the colour goes
                    // to theButton and the outer view's inherited background is left as it is.
                    theButton.BackgroundColor = (Color)GetValue(BackgroundColorProperty);
                    break;
                case "Image":
                    theImage.Source = (string)GetValue(ImageProperty);
                    break;
                case "InputTransparent":
                    // Only theButton is made input-transparent; theGloss still receives taps.
                    theButton.InputTransparent = (bool)GetValue(InputTransparentProperty);
                    break;
                case "CornerRadius":
                    // The same radius is given to all three layers so the outlines of the shadow
                    // and the gloss match the button.
                    theButton.CornerRadius = (int)GetValue(CornerRadiusProperty);
                    theShadow.CornerRadius = (int)GetValue(CornerRadiusProperty);
                    theGloss.CornerRadius = (int)GetValue(CornerRadiusProperty);
                    break;
                case "ImagePadding":
                    // The string is stored before parsing so later size changes can reuse it. A
                    // string that GetPaddingFromValue rejects makes this setter throw
                    // ArgumentException.
                    m_preferredPadding = GetValue(ImagePaddingProperty) as string;
                    SetImagePadding(GetPaddingFromValue(m_preferredPadding));
                    break;
                case "HasShadow":
                    theShadow.IsVisible = (bool)GetValue(HasShadowProperty);
                    break;
                case "ShadowColor":
                    theShadow.BackgroundColor = (Color)GetValue(ShadowColorProperty);
                    break;
                case "HasGloss":
                    theGloss.IsVisible = (bool)GetValue(HasGlossProperty);
                    break;
                case "Text":
                    theButton.Text = (string)GetValue(TextProperty);
                    break;
                case "TextColor":
                    theButton.TextColor = (Color)GetValue(TextColorProperty);
                    break;
                case "FontSize":
                    // A named size such as "Large" or a number such as "18" becomes a double
                    // through ParseFontSize.
                    theButton.FontSize = ParseFontSize(GetValue(FontSizeProperty));
                    break;
                case "FontAttributes":
                    theButton.FontAttributes = (FontAttributes)GetValue(FontAttributesProperty);
                    break;
                // The gloss covers the top third of theButton and takes the taps there, so it runs
                // the command too.
                case "Command":
                    theButton.Command = (ICommand)GetValue(CommandProperty);
                    theGloss.Command = (ICommand)GetValue(CommandProperty);
                    break;
                case "CommandParameter":
                    theButton.CommandParameter = GetValue(CommandParameterProperty);
                    theGloss.CommandParameter = GetValue(CommandParameterProperty);
                    break;
                // Both theButton and the gloss are disabled so neither raises Clicked.
                case "IsEnabled":
                    theButton.IsEnabled = (bool)GetValue(IsEnabledProperty);
                    theGloss.IsEnabled = (bool)GetValue(IsEnabledProperty);
                    break;
            }
        }

        private double ParseFontSize(object v)
        {
            // The value is passed as a string, so a non-string becomes null before it reaches the
            // converter. The result is then cast to double.
            return (double)m_fontSizeConverter.ConvertFromInvariantString(v as string);
        }

        private void SetImagePadding(Thickness thickness)
        {
            theImageView.Padding = thickness;
        }

        /// <summary>
        /// Accepts four forms, tried in this order: "N" for every side, "N%" of the smaller side of
        /// theImageView, "H,V" for horizontal and vertical, and "L,T,R,B". Only digits and commas
        /// are allowed, with no spaces, signs or decimals. Null, or anything that fits none of the
        /// forms, falls through to the ArgumentException at the end.
        /// </summary>
        private Thickness GetPaddingFromValue(object value)
        {
            string strValue = value as string;
            if (strValue != null)
            {
                var match = Regex.Match(strValue, @"^(\d+)$");
                if (match.Success)
                {
                    int val;
                    // \d+ can match more digits than an int holds, for example "99999999999".
                    // TryParse then fails and control reaches the throw.
                    bool parsed = int.TryParse(match.Groups[1].Value, out val);
                    if (parsed)
                    {
                        return new Thickness(val);
                    }
                }
                else
                {
                    // This is a percentual padding
                    match = Regex.Match(strValue, @"^(\d+)\%$");
                    if (match.Success)
                    {
                        int val; 
                        bool parsed = int.TryParse(match.Groups[1].Value, out val);

                        if (parsed)
                        {
                            // Calculate the padding depending on the size
                            double minSize = Math.Min(theImageView.Height, theImageView.Width);
                            // Adding 0.5 before the int cast rounds to the nearest whole unit. For
                            // "10%" on a 200 by 150 view: 10 * 150 / 100 + 0.5 = 15.5, cast to 15.
                            // For "7%": 10.5 + 0.5 = 11. If either side is zero or negative, as it
                            // can be before layout, the padding is 0, and the next SizeChanged
                            // computes it again.
                            return minSize > 0 ? 
                                new Thickness((int)(val * minSize / 100 + 0.5)) : 
                                new Thickness(0);
                        }
                    }
                    else
                    {
                        match = Regex.Match(strValue, @"^(\d+),(\d+)$");
                        if (match.Success)
                        {
                            bool parsed = true;
                            int[] numbers = new int[2];

                            for (int i = 0; i < 2; i++)
                            {
                                // Group 0 is the whole match, so the numbers start at Groups[1].
                                // The first number that fails to parse stops the loop and leads to
                                // the throw.
                                if (!int.TryParse(match.Groups[i + 1].Value, out numbers[i]))
                                {
                                    parsed = false;
                                    break;
                                }
                            }

                            if (parsed)
                            {
                                // The first number sets left and right, the second sets top and
                                // bottom; "4,8" gives 4 on each side and 8 above and below.
                                return new Thickness(numbers[0], numbers[1]);
                            }
                        }
                        else
                        {
                            match = Regex.Match(strValue, @"^(\d+),(\d+),(\d+),(\d+)$");

                            if (match.Success)
                            {
                                bool parsed = true;
                                int[] numbers = new int[4];

                                for (int i = 0; i < 4; i++)
                                {
                                    if (!int.TryParse(match.Groups[i + 1].Value, out numbers[i]))
                                    {
                                        parsed = false;
                                        break;
                                    }
                                }

                                if (parsed)
                                {
                                    // The order is left, top, right, bottom, so "1,2,3,4" puts 1
                                    // on the left and 4 at the bottom.
                                    return new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
                                }
                            }
                        }
                    }
                }
            }
            // Reached by null, by a string that matches none of the four patterns, or by a digit
            // run too large for an int.
            throw new ArgumentException("ImagePadding value is not valid!");
        }
    }
}
