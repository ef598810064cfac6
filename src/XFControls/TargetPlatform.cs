/*
 * Extends OnPlatform with Windows and Other values, both starting at the type's default.
 */
using Xamarin.Forms;

namespace XFControls
{
    public sealed class TargetPlatform<T> : OnPlatform<T>
    {
        public TargetPlatform() {
            this.Windows = default(T );
            this.Other = default(T );

        }
        public T Windows { get; set; }
        public T Other { get; set; }
    }
}
