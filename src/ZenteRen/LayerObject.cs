using System.Collections.Generic;
using System.Linq;
using XamarinTest.Lists;

namespace ZenteRen
{
    /// <summary>
    /// One tab of the main screen: a panel layer with its events, or one of the view layers
    /// (overview, history, revision, pollution, FAT, FBF), which hold no events.
    /// </summary>
    internal class LayerObject
    {
        internal string Name { get; set; }

        internal UnGroupedEvents UnGroupedEvents { get; private set; }

        /// <summary>
        /// The events of the layer, newest first; the overview's elements for the overview tab.
        /// </summary>
        internal List<EventInfo> Objects { get { return UnGroupedEvents.Items; } }

        internal LayerObject(string _name)
        {
            Name = _name;
            UnGroupedEvents = new UnGroupedEvents();
        }

        /// <summary>
        /// Brings the layer to the given events (in the api's order), matched by event id: gone
        /// events are removed, new ones inserted at their place, kept ones stay the same objects
        /// so a shown selection survives.
        /// </summary>
        internal void Update(List<EventInfo> _events)
        {
            List<EventInfo> gone = UnGroupedEvents.Items.Where(x => !_events.Any(y => y.EventId == x.EventId)).ToList();
            UnGroupedEvents.RemoveItems(gone);

            for (int i = 0; i < _events.Count; i++)
            {
                if (!UnGroupedEvents.Items.Any(x => x.EventId == _events[i].EventId))
                {
                    UnGroupedEvents.Items.Insert(i, _events[i]);
                    UnGroupedEvents.ShownItems.Insert(i, new EventItem(_events[i]));
                }
            }
        }
    }
}
