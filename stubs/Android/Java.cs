// Stand-in for Mono.Android's Java bindings the app touches: Java.Lang.Class (a .NET type's Java
// class name), Java.IO.File (a path), Java.Util.Locale (a language), the called members only.
namespace Java.Lang
{
    public sealed class Class
    {
        private readonly System.Type m_type;

        private Class(System.Type type)
        {
            m_type = type;
        }

        public static Class FromType(System.Type type)
        {
            return new Class(type);
        }

        /// <summary>The Java name the stand-in gives a .NET class: lower-case namespace, then the class name.</summary>
        public string CanonicalName => m_type.Namespace.ToLowerInvariant() + "." + m_type.Name;
    }
}

namespace Java.IO
{
    public class File
    {
        internal File(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Java.Util
{
    public class Locale
    {
        internal Locale(string language)
        {
            Language = language;
        }

        public string Language { get; }
    }
}
