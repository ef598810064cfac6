/*
 * A value converter that stops in the attached debugger whenever a binding converts a value in
 * either direction. It passes the value through unchanged, so the binding's data can be inspected.
 */
using System;
using Xamarin.Forms;
using System.Diagnostics;
using System.Globalization;

namespace NoRA.Helper
{
    public class DataBindingDebugger : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }

        public DataBindingDebugger() { }
    }
}
