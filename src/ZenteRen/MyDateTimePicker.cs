/*
 * Empty DatePicker and TimePicker subclasses that add no members of their own.
 */
using Xamarin.Forms;

namespace ZenteRen
{
    public class MyDatePicker : DatePicker
    {
       
    }

    public class MyTimePicker : TimePicker
    {
       
    }
}
