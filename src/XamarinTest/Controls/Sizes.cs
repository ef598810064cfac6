/*
 * Provides layout and font sizes that depend on the kind of device the app runs on, through static
 * properties that compute their value on every read. Each getter starts from a default used on
 * tablets, desktops, TVs and any other idiom, and swaps in a smaller value when Device.Idiom is
 * Phone. Some font sizes also compare the physical width, App.DisplayScreenWidth times
 * App.DisplayScaleFactor, with a threshold, but each of those branches assigns the value already
 * chosen. Nothing is cached, so a value reflects the idiom and the screen fields at the moment it
 * is read.
 */
using ZenteRen;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;
using Xamarin.Essentials;
using XamarinTest.Controls;

namespace XamarinTest.Controls
{
    public static class Sizes
    {
        /// <summary>
        /// Status bar height: 30 by default, 15 on a phone.
        /// </summary>
        public static double StatusbarHeight
        {
            get
            {
                double result = 30;
                // The Tablet, Desktop and TV cases only break, and idioms with no case pass
                // through the switch untouched, so all of them keep the default; only Phone
                // changes the result.
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        {
                            result = 15;
                            break;
                        }
                    case TargetIdiom.Tablet:
                        {
                            break;
                        }
                    case TargetIdiom.Desktop:
                        {
                            break;
                        }
                    case TargetIdiom.TV:
                        {
                            break;
                        }
                }

                // Returns 30 unless the Phone case replaced it with 15.
                return result;
            }
        }

        /// <summary>
        /// Navigation bar height: 70 by default, 35 on a phone, which is exactly half.
        /// </summary>
        public static double NavBarHeight
        {
            get
            {
                double result = 70;
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        {
                            result = 35;
                            break;
                        }
                    case TargetIdiom.Tablet:
                        {
                            break;
                        }
                    case TargetIdiom.Desktop:
                        {
                            break;
                        }
                    case TargetIdiom.TV:
                        {
                            break;
                        }
                }
                return result;
            }
        }

        /// <summary>
        /// Height of the elements in the navigation bar: 40 by default and 30 on a phone, against a
        /// NavBarHeight of 70 and 35.
        /// </summary>
        public static double NavBarElementsHeight
        {
            get
            {
                double result = 40;
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        {
                            result = 30;
                            break;
                        }
                    case TargetIdiom.Tablet:
                        {
                            break;
                        }
                    case TargetIdiom.Desktop:
                        {
                            break;
                        }
                    case TargetIdiom.TV:
                        {
                            break;
                        }
                }
                return result;
            }
        }

        /// <summary>
        /// ContentEventEbeneHeight uses the same 40/30 pair and the same switch pattern as
        /// NavBarElementsHeight.
        /// </summary>
        public static double ContentEventEbeneHeight
        {
            get
            {
                double result = 40;
                switch (Device.Idiom)
                {
                    case TargetIdiom.Phone:
                        {
                            result = 30;
                            break;
                        }
                    case TargetIdiom.Tablet:
                        {
                            break;
                        }
                    case TargetIdiom.Desktop:
                        {
                            break;
                        }
                    case TargetIdiom.TV:
                        {
                            break;
                        }
                }
                return result;
            }
        }

        /// <summary>
        /// Event list font size: 13.5 by default, 11 on any phone.
        /// </summary>
        public static double EventListFontSize
        {
            get
            {
                double result = 13.5;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 11;

                    // A width of 812 times a scale of 3 gives 2436 and meets this threshold, yet
                    // the branch assigns 11 again, so every phone gets 11.
                    if (App.DisplayScreenWidth * App.DisplayScaleFactor >= 2436)
                    {
                        //ipone x type
                        result = 11;
                    }
                }
                else
                {
                    //ipad 
                    if (App.DisplayScreenWidth * App.DisplayScaleFactor >= 2048)
                    {
                        // A non-phone device at or above 2048 gets 13.5, the same value as below
                        // the threshold, so the width never changes the result here.
                        result = 13.5;     //ipad pro 12.9
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Event list row height: 50 by default, 35 on a phone; returned as int rather than double.
        /// </summary>
        public static int EventListCellHeight
        {
            get
            {
                int result = 50;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 35;
                }
                return result;
            }
        }

        /// <summary>
        /// RevOverview list rows use the same 50/35 pair as EventListCellHeight.
        /// </summary>
        public static int RevOverviewListCellHeight
        {
            get
            {
                int result = 50;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 35;
                }
                return result;
            }
        }

        /// <summary>
        /// RevOverview list font size: 20 by default, 12.5 on a phone; the width branches below
        /// assign those same values again.
        /// </summary>
        public static double RevOverviewListFontSize
        {
            get
            {
                double result = 20;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 12.5;

                    if (App.DisplayScreenWidth * App.DisplayScaleFactor >= 2436)
                    {
                        //ipone x type
                        result = 12.5;
                    }
                }
                else
                {
                    //ipad 
                    if (App.DisplayScreenWidth * App.DisplayScaleFactor >= 2048)
                    {
                        result = 20;     //ipad pro 12.9
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Height of the RevArchive new button: 55 by default, 35 on a phone, about 64 percent of
        /// the default.
        /// </summary>
        public static int RevArchiveButtonNewHeight
        {
            get
            {
                int result = 55;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 35;
                }
                return result;
            }
        }

        /// <summary>
        /// Font size for that button: 20 by default, 12.5 on a phone, the same pair as
        /// NavBarFontSize.
        /// </summary>
        public static double RevArchiveButtonNewFontSize
        {
            get
            {
                double result = 20;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 12.5;
                }
                return result;
            }
        }

        /// <summary>
        /// Margin of that button: 2 by default, halved to 1 on a phone.
        /// </summary>
        public static double RevArchiveButtonNewMargin
        {
            get
            {
                double result = 2;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 1;
                }
                return result;
            }
        }

        /// <summary>
        /// RevArchive list rows use the same 50/35 heights as the other lists.
        /// </summary>
        public static int RevArchiveListCellHeight
        {
            get
            {
                int result = 50;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 35;
                }
                return result;
            }
        }

        /// <summary>
        /// RevArchive list font size: 15 by default, 10 on a phone; the width checks leave those
        /// values unchanged.
        /// </summary>
        public static double RevArchiveListFontSize
        {
            get
            {
                double result = 15;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 10;

                    if (App.DisplayScreenWidth * App.DisplayScaleFactor >= 2436)
                    {
                        //ipone x type
                        result = 10;
                    }
                }
                else
                {
                    //ipad 
                    if (App.DisplayScreenWidth * App.DisplayScaleFactor >= 2048)
                    {
                        result = 15;     //ipad pro 12.9
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Navigation bar font size: 20 by default, 12.5 on a phone.
        /// </summary>
        public static double NavBarFontSize
        {
            get
            {
                double result = 20;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 12.5;
                }
                return result;
            }
        }

        /// <summary>
        /// Drawer width: 450 by default, 250 on a phone.
        /// </summary>
        public static double DrawerWidth
        {
            get
            {
                double result = 450;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 250;
                }
                return result;
            }
        }

        /// <summary>
        /// DrawerLineHeight: 30 by default, 20 on a phone, as an int.
        /// </summary>
        public static int DrawerLineHeight
        {
            get
            {
                int result = 30;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 20;
                }
                return result;
            }
        }

        /// <summary>
        /// DrawerIconType: 50 by default, 30 on a phone, as an int.
        /// </summary>
        public static int DrawerIconType
        {
            get
            {
                int result = 50;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 30;
                }

                return result;
            }
        }

        /// <summary>
        /// DrawerIconSettings: 70 by default, 40 on a phone, as an int.
        /// </summary>
        public static int DrawerIconSettings
        {
            get
            {
                int result = 70;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 40;
                }
                return result;
            }
        }

        /// <summary>
        /// A factor rather than a length: 1 by default and 0.5 on a phone, half of the default.
        /// </summary>
        public static double DrawerSwitchScale
        {
            get
            {
                double result = 1;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 0.5;
                }
                return result;
            }
        }
        /// <summary>
        /// Drawer name text size: 15 by default, 10 on a phone.
        /// </summary>
        public static double DrawerNameTextSize
        {
            get
            {
                double result = 15;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 10;
                }
                return result;
            }
        }

        /// <summary>
        /// Drawer focus text size: 10 by default, 7.5 on a phone; the default is two thirds of
        /// DrawerNameTextSize's 15.
        /// </summary>
        public static double DrawerFocusTextSize
        {
            get
            {
                double result = 10;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 7.5;
                }
                return result;
            }
        }

        /// <summary>
        /// Fat large text size: 30 by default, 20 on a phone; FbfLargeTextSize uses the same pair.
        /// </summary>
        public static double FatLargeTextSize
        {
            get
            {
                double result = 30;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 20;
                }
                return result;
            }
        }

        /// <summary>
        /// Fat small text size: 12 by default, 6.5 on a phone, just over half.
        /// </summary>
        public static double FatSmallTextSize
        {
            get
            {
                double result = 12;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 6.5;
                }
                return result;
            }
        }

        /// <summary>
        /// Fat display text size: 15 by default, 10 on a phone.
        /// </summary>
        public static double FatDisplayTextSize
        {
            get
            {
                double result = 15;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 10;
                }
                return result;
            }
        }

        /// <summary>
        /// Fbf large text size: the same 30/20 pair as FatLargeTextSize, but as a separate
        /// property, so changing one leaves the other view's size as it is.
        /// </summary>
        public static double FbfLargeTextSize
        {
            get
            {
                double result = 30;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 20;
                }
                return result;
            }
        }

        /// <summary>
        /// Fbf small text size: 12 by default, 6.5 on a phone, the same as FatSmallTextSize.
        /// </summary>
        public static double FbfSmallTextSize
        {
            get
            {
                double result = 12;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    result = 6.5;
                }
                return result;
            }
        }
    }
}
