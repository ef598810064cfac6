using ZenteRen.Api;

namespace XamarinTest
{
    /// <summary>
    /// One past maintenance round in the revision archive list; wraps the RevisionHistory entry
    /// the box sends. A round still running has no stop entry.
    /// </summary>
    public class RevHistoryElement
    {
        private RevisionHistory m_history;

        public RevHistoryElement(RevisionHistory _history)
        {
            m_history = _history;
        }

        public RevisionHistory History { get { return m_history; } }

        /// <summary>
        /// The box sends the id as a string; the archive converts it to int when a round is
        /// opened.
        /// </summary>
        public string RevID { get { return m_history.revisionID; } }

        public string Name { get { return m_history.name; } }

        public string StartDate { get { return m_history.start?.dateTime; } }

        public string StopDate { get { return m_history.stop?.dateTime; } }
    }
}
