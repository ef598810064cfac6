/*
 * XAML markup extension that turns its Source text, which can be given as element content, into an
 * image from an embedded resource; a null Source yields null.
 */
using System;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ZenteRen
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
                return null;

            return ImageSource.FromResource(Source);
        }
    }
}
