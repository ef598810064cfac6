/*
 * A content view that keeps its content at a set width-to-height ratio by padding it evenly on
 * both sides of each axis, which centers it in whatever space the view gets. The ratio is stored
 * in a bindable property as a "width,height" string written with invariant culture. It is parsed
 * back on every read, so it can also be set from XAML as text. Each size change recomputes the
 * padding from the current width, height and ratio.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XFControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class AspectRatioView : ContentView
    {
        /// <summary>
        /// Holds the ratio as text; the empty default cannot be parsed, so the constructor sets 1,1
        /// before anything reads it.
        /// </summary>
        public static readonly BindableProperty AspectRatioProperty = BindableProperty.Create("AspectRatio", typeof(string), typeof(AspectRatioView), string.Empty);

        public AspectRatioView()
        {
            Padding = new Thickness(0);
            AspectRatio = new Size(1, 1);
            SizeChanged += AspectRatioView_SizeChanged;
        }

        /// <summary>
        /// Scales the ratio to the space the view has. If the view expands vertically, the height
        /// alone decides the scale; otherwise, if it expands horizontally, the width alone does;
        /// otherwise the smaller scale wins, so the content fits both ways.
        /// </summary>
        void AspectRatioView_SizeChanged(object sender, EventArgs e)
        {
            // Control width/height ratio
            var controlRatio = Width / AspectRatio.Width;

            // Explicit-set target ratio
            var targetRatio = Height / AspectRatio.Height;

            // Min supported by parent
            var minRatio = VerticalOptions.Expands ? targetRatio : HorizontalOptions.Expands ? controlRatio : Math.Min(controlRatio, targetRatio);

            // Calculate width/height based on min inherited ratio
            var desiredWidth = Math.Floor(minRatio * AspectRatio.Width);
            var desiredHeight = Math.Floor(minRatio * AspectRatio.Height);

            //Calculate diff of width/height to center view and calculate padding
            double verticalPadding = ((Height - desiredHeight) / 2);
            // Worked example: ratio 1,1, width 300, height 100, neither option expanding: the two
            // scales are 300 and 100, the smaller gives a 100 by 100 area, so padding is 100 left
            // and right and 0 top and bottom.
            double horizontalPadding = ((Width - desiredWidth) / 2);
            
            Padding = new Thickness(horizontalPadding, verticalPadding);
        }

        public Size AspectRatio
        {
            get { return ParseSize((string)GetValue(AspectRatioProperty)); }
            set { SetValue(AspectRatioProperty, string.Format("{0:#.#},{1:#.#}",
                value.Width.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat),
                value.Height.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat))); }

        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "AspectRatio")
            {
                object v = GetValue(AspectRatioProperty);
                AspectRatio = ParseSize(v as string);
            }

        }

        const System.Globalization.NumberStyles NUMBERSTYLES = System.Globalization.NumberStyles.Any;
        /// <summary>
        /// Splits on the comma and parses both halves with invariant culture. It throws
        /// ArgumentException on null, on anything but exactly two parts, or on a part that is not a
        /// number.
        /// </summary>
        Size ParseSize(string v)
        {
            string[] strs = v?.Split(',');
            if (strs == null || strs.Length != 2)
                throw new ArgumentException("Value is not convertible to AspectRatio!");
            double width, height;
            if (!double.TryParse(strs[0].Trim(), NUMBERSTYLES, System.Globalization.CultureInfo.InvariantCulture, out width))
                throw new ArgumentException("Value is not convertible to AspectRatio!");
            if (!double.TryParse(strs[1].Trim(), NUMBERSTYLES, System.Globalization.CultureInfo.InvariantCulture, out height))
                throw new ArgumentException("Value is not convertible to AspectRatio!");
            return new Size(width, height);
        }

    }
}
