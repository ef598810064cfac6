// Stand-in for Mono.Android's Android.Net.Uri, the called members only.
namespace Android.Net
{
    public sealed class Uri
    {
        private readonly string m_text;

        private Uri(string text)
        {
            m_text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        /// <summary>The part before the first ':', or null.</summary>
        internal string Scheme
        {
            get
            {
                int colon = m_text.IndexOf(':');
                return colon > 0 ? m_text.Substring(0, colon) : null;
            }
        }

        /// <summary>Between the scheme's ':' and any '#', e.g. the package name of "package:NAME".</summary>
        public string SchemeSpecificPart
        {
            get
            {
                int colon = m_text.IndexOf(':');
                string rest = colon > 0 ? m_text.Substring(colon + 1) : m_text;
                int hash = rest.IndexOf('#');
                return hash >= 0 ? rest.Substring(0, hash) : rest;
            }
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}
