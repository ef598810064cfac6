/*
 * Renders one row of a detector pollution readout list. DetectorPollutionElement copies the fields
 * of a DetectorPollutionEntry and exposes formatted Time, Text and ValueText strings plus a
 * BackgroundColor. DetectorPollutionListCell builds a one-row grid whose labels and background
 * bind to those property names. The cell holds no data of its own: its binding context supplies
 * every value, so renaming an element property quietly breaks the matching binding path.
 */
using System;
using ZenteRen;
using ZenteRen.Api;
using ZenteRen.IrasBasicCommon;
using Xamarin.Forms;

namespace XamarinTest
{
    /// <summary>
    /// List cell whose layout is built once in the constructor and reused for any bound element.
    /// </summary>
    class DetectorPollutionListCell : ViewCell
    {
        public DetectorPollutionListCell()
            : base()
        {
            try
            {

                // Text size is 18 by default and drops to 12 on phones so the three columns still
                // fit.
                double fontsize = 18;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    fontsize = 12;
                }




                Label timeLabel = new Label { FontSize = fontsize, VerticalTextAlignment = TextAlignment.Start, Margin = new Thickness(3), TextColor = IrasColors.ListItemTextColor };
                BindingMode bm = BindingMode.Default;
                // The path "Time" resolves against the cell's binding context, here the element's
                // Time string.
                timeLabel.SetBinding(Label.TextProperty, "Time", bm, null, null);


                Label addressLabel = new Label { FontSize = fontsize, VerticalTextAlignment = TextAlignment.Start, Margin = new Thickness(3), TextColor = IrasColors.ListItemTextColor };

                bm = BindingMode.Default;
                addressLabel.SetBinding(Label.TextProperty, "Text", bm, null, null);



                Label valueLabel = new Label { FontSize = fontsize, VerticalTextAlignment = TextAlignment.Start, Margin = new Thickness(3), TextColor = IrasColors.ListItemTextColor };
                bm = BindingMode.Default;
                valueLabel.SetBinding(Label.TextProperty, "ValueText", bm, null, null);



                // One fixed 35-unit row and star columns in the ratio 1:6:8:6, so for a 210-unit
                // width the columns get 10, 60, 80 and 60 units; column 0 holds nothing and only
                // indents the row.
                Grid mg = new Grid { Margin = new Thickness(1), VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                mg.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35, GridUnitType.Absolute) });
                mg.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                mg.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                mg.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
                mg.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

                // The grid takes its colour from the element's BackgroundColor property rather
                // than a fixed value.
                mg.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));

                // Children.Add takes (left, top), so the labels go to columns 1, 2 and 3 of row 0.
                mg.Children.Add(timeLabel, 1, 0);
                mg.Children.Add(addressLabel, 2, 0);
                mg.Children.Add(valueLabel, 3, 0);


                this.View = mg;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Flattened, bindable copy of one DetectorPollutionEntry; the field values are copied once in
    /// the constructor and do not follow later changes to the entry.
    /// </summary>
    public class DetectorPollutionElement : I_ID
    {

        public string Time { get; set; }
        public int BMZ { get; set; }
        public uint Gruppe { get; set; }
        public int Melder { get; set; }
        public int LoopNumber { get; set; }
        public int DeviceAddress { get; set; }
        public int DeviceType { get; set; }


        public int PolDegreeValue { get; set; }

        public int ID { get; set; }

        enum Unittyp_e
        {
            Unknown = 0,
            None = 1,
            Percent = 2
        }


        /// <summary>
        /// Holds the entry's raw unittyp cast to the enum; a raw value outside 0 to 2 matches no
        /// named member.
        /// </summary>
        Unittyp_e Unittyp { get; set; }


        public ZenteRen.Api.DetectorPollutionEntry BaseObject { get; set; }


        public DetectorPollutionElement(ZenteRen.Api.DetectorPollutionEntry _base)
        {
            this.BaseObject = _base;

            ID = _base.id;
            Time = _base.readoutTime;
            BMZ = _base.bmz;
            Gruppe = _base.gruppe;
            Melder = _base.melder;
            LoopNumber = _base.LoopNumber;
            DeviceAddress = _base.DeviceAddress;
            DeviceType = _base.DeviceType;
            PolDegreeValue = _base.PolDegreeValue;


            // The cast does not range-check, so an unexpected number is kept and later formats
            // with no unit.
            Unittyp = (Unittyp_e)_base.unittyp;
        }




        /// <summary>
        /// Device identifier built on each read: with BMZ 2, Gruppe 15 and Melder 3 it gives
        /// "2-15/3", and when BMZ is 0 the prefix is left out, giving "15/3".
        /// </summary>
        public string Text
        {
            get
            {
                return ( BMZ != 0 ?  BMZ.ToString() + "-" : "") + Gruppe.ToString() + "/" + Melder.ToString();
            }
        }




        public string ValueText
        {
            get
            {
                // Starts empty, so a Unittyp that matches no case adds no unit text.
                string unit = "";
                switch (Unittyp)
                {
                    case Unittyp_e.Unknown:
                        {
                            // An unknown unit gets the localized placeholder text appended after
                            // the number.
                            unit = Txt.Get(ZenteRen.Text.EinheitUnbekannt);
                        }; break;
                    case Unittyp_e.None:
                        {
                            unit = "";
                        }; break;
                    case Unittyp_e.Percent:
                        {
                            unit = "%";
                        };
                        break;
                }




                // The number comes first, then the unit: PolDegreeValue 42 with Percent gives
                // "42%", and with None gives "42".
                return PolDegreeValue.ToString() + unit;
            }
        }

        public Color BackgroundColor
        {
            get
            {

                return IrasColors.ListItemBackground;
            }
        }


    }



}
