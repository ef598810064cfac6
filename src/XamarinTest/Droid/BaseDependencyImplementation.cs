/*
 * Hands callers the Activity held in MainActivity's static Instance member.
 */
namespace XamarinTest.Droid

{
    public class BaseDependencyImplementation

    {

        public Android.App.Activity GetActivity()

        {

            return MainActivity.Instance;

        }

    }
}
