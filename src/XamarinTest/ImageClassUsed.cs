/*
 * Declares an image control type that adds nothing to the base image.
 */
namespace XamarinTest
{
	public class ImageClassUsed : Xamarin.Forms.Image
	{
		
	}
}
