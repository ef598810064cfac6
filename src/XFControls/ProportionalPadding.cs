/*
 * Keeps a ContentView's Padding in step with a text value. That value is either absolute numbers
 * or a percentage of the view's smaller side. The padding is recomputed on every SizeChanged and
 * on every ValueChanged call. The text is only parsed at those moments, so an invalid value given
 * to the constructor throws on the first resize.
 */
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace XFControls
{
    public class ProportionalPadding
    {
        ContentView _view;
        public ProportionalPadding(ContentView view) : this(view, "0") { }

        string _proportionalPadding = "0";

        public ProportionalPadding(ContentView view, string padding)
        {
            _view = view;
            _proportionalPadding = padding;

            // Recomputing on each resize lets a percentage value follow the view's current size.
            view.SizeChanged += View_SizeChanged;
        }

        private void View_SizeChanged(object sender, EventArgs e)
        {
            SetViewPadding();
        }

        public void ValueChanged(object newValue)
        {
            // Stores the value as text; a null newValue throws here before any parsing.
            _proportionalPadding = newValue.ToString();
            SetViewPadding();
        }
        //Wird der Aufgerufen, wenn sich der propertiyWert ändert.


        void SetViewPadding()
        {
            _view.Padding = GetPaddingFromValue(_view, _proportionalPadding);
        }



        private Thickness GetPaddingFromValue(ContentView view, object value)
        {
            string stringValue = value as string;

            if (stringValue != null)
            {
                // A plain number gives the same padding on all sides, e.g. "8" gives Thickness(8).
                Match m = Regex.Match(stringValue, @"^(\d+)$");
                //prüft auch der Text ausschließlich aus ziffern besteht

                if (m.Success)
                {
                    int n;
                    // TryParse fails only when the digits overflow int; the method then ends in
                    // the exception below.
                    if (int.TryParse(m.Groups[1].Value, out n))
                        return new Thickness(n);
                }
                else
                {
                    // A percentage of the smaller side, rounded half up. For example, "5%" on a
                    // 250x170 view gives 5*170/100 + 0.5 = 9.
                    m = Regex.Match(stringValue, @"^(\d+)\%$");
                    if (m.Success)
                    {
                        int n;
                        if (int.TryParse(m.Groups[1].Value, out n))
                        {
                            double size = Math.Min(view.Height, view.Width);
                            // When the size is not yet positive, as before the first layout, the
                            // padding is zero until the next SizeChanged.
                            if (size > 0)
                                return new Thickness((int)((n * size) / 100.0 + 0.5));
                            return new Thickness(0);
                        }
                    }
                    else
                    {

                        // Two numbers are horizontal then vertical, e.g. "4,10" gives 4 left and
                        // right, 10 top and bottom.
                        m = Regex.Match(stringValue, @"^(\d+),(\d+)$");
                        if (m.Success)
                        {
                            bool success = true;
                            int[] intValue = new int[2];
                            for (int i = 0; i < 2; i++)
                            {
                                if (!int.TryParse(m.Groups[i + 1].Value, out intValue[i]))
                                    success = false;
                            }
                            if (success)
                                return new Thickness(intValue[0], intValue[1]);

                        }
                        else
                        {
                            // Four numbers are left, top, right, bottom.
                            m = Regex.Match(stringValue, @"^(\d+),(\d+),(\d+),(\d+)$");
                            if (m.Success)
                            {
                                bool success = true;
                                int[] intValue = new int[4];
                                for (int i = 0; i < 4; i++)
                                {
                                    if (!int.TryParse(m.Groups[i + 1].Value, out intValue[i]))
                                        success = false;
                                }
                                if (success)
                                    return new Thickness(intValue[0], intValue[1], intValue[2], intValue[3]);
                            }
                        }
                    }
                }
            }
            // Any other text throws, including text with spaces, signs or decimals.
            throw new ArgumentException("ProportionalPadding value is not valid!");
        }
    }
}
