// Stand-in for FFImageLoading.Forms (package not served here): CachedImage and
// Droid.CachedImageRenderer.Init, the called members only.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    /// <summary>
    /// Shows its Source like a Xamarin.Forms Image; Source, SourceProperty and Aspect are the
    /// Image ones.
    /// </summary>
    public class CachedImage : Image
    {
    }
}

namespace FFImageLoading.Forms.Droid
{
    public static class CachedImageRenderer
    {
        /// <summary>
        /// Registers the renderer on Android; CachedImage is drawn as an Image here, so nothing to
        /// register.
        /// </summary>
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}
