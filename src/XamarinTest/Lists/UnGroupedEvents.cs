/*
 * Keeps a list of EventInfo records and a lazily created observable collection of EventItem
 * wrappers for display. RemoveItems deletes records from both.
 */
using ZenteRen;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace XamarinTest.Lists
{
    /// <summary>
    /// Ungrouped Events
    /// </summary>
    class UnGroupedEvents
    {

        ObservableCollection<EventItem> m_ungroupedEvents;
        public List<EventInfo> Items { get; }

        /// <summary>
        /// A shared lock object for callers. Nothing in this class locks it.
        /// </summary>
        public object ItemsLock { get; } = new object();
  
        public UnGroupedEvents()
        {
            Items = new List<EventInfo>();
        }

        /// <summary>
        /// alle Events.
        /// </summary>
        internal ObservableCollection<EventItem> ShownItems
        {
            // Created empty on the first read. Setting null makes the next read create a new,
            // empty collection.
            get { if (m_ungroupedEvents == null) m_ungroupedEvents = new ObservableCollection<EventItem>(); return m_ungroupedEvents; }
            set { m_ungroupedEvents = value; }
        }


        /// <summary>
        /// First removes every record in Items that _remitems contains. Then, for each entry, it
        /// removes only the first shown item whose BaseObject is that entry. An empty list changes
        /// nothing, and a null list throws at Count.
        /// </summary>
        public void RemoveItems(List<EventInfo> _remitems)
        {
            if (_remitems.Count > 0)
            {
                Items.RemoveAll(x => _remitems.Contains(x));               

                foreach (var info in _remitems)
                {                
                   EventItem e = ShownItems.FirstOrDefault(x => x.BaseObject == info);
                    if (e != null)
                    {
                        try
                        {
                            ShownItems.Remove(e);
                        }
                        catch (System.Exception)
                        {                                                        
                            throw;
                        }
                    }                       
                }
            }
        }


    }
}
