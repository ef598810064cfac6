using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace XamarinTest
{
    /// <summary>
    /// The LargeListLoader manages a big list by creating a so called
    /// virtual list which is a subset of the much larger list.
    /// If necessary (but this requires 'reactive user acitions'), another page is addes to the
    /// virtual list. 
    /// The idea is to shorten the startuptime of an application which must repopulate its big list 
    /// from the server/device-data
    /// </summary>
    public class LargeListLoader  
    {

        object m_itemslock = new object();  // itemlock to save items when one thread updates the shown items and another one adds new items
        public object ItemsLock  // itemlock to save items when one thread updates the shown items and another one adds new items
        {
            get
            {
                return m_itemslock;
            }
        }

        /// <summary>
        /// Constructor of the LargeListLoader
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_orderdir"></param>
        public LargeListLoader(String _type = "", OrderDirection_e _orderdir = OrderDirection_e.LargestIDTop)
        {
            m_orderdirection = _orderdir;
            m_type = _type;
            m_itemToShow = ItemsPerStep;
            m_shownItems = new ObservableCollection<I_ID>();
            Items = new ObservableCollection<I_ID>();       // the real items list, may be longer

            LISTID++;

            updateShownItems();
        }

        /// <summary>
        /// how many items to be added, actually its a set managed by AddMore()
        /// </summary>
        public int ItemsPerStep
        {
            get
            {
                return 100;
            }

        }

        /// <summary>
        /// Observable list original elements, 
        /// at the event of change of this data, the virtual list is updated!
        /// further changes are ignored if update is called, because objects are added autonomous into the list
        /// observability changes enen if its not 100%!
        /// </summary>
        ObservableCollection<I_ID> m_items;
        public ObservableCollection<I_ID> Items
        {
            get
            {
                return m_items;
            }
            set
            {
                m_items = value;
                m_items.CollectionChanged += M_items_CollectionChanged;
                updateShownItems();
            }
        }

        /// <summary>
        /// true if the list is updating substantially at that time, so listening events of observable should not work until reset to false
        /// </summary>
        bool m_isUpdating = false;

        /// <summary>
        /// since update changes the observable list, the eventhandler would be feeded, and the event handler runns parallel to the update-execution.
        /// So use this method to end the real collection update function, then the handler will run and ignore all events, then we set the observe
        /// if a function has been called by the handler we do nothing on the moment, but set a flag to manage this events, when they are ignored
        /// this happens in EndUpdate(), so the eventhandler will run then
        /// </summary>
        public void BeginUpdate()
        {
            m_isUpdating = true;
        }

        /// <summary>
        /// see BeginUpdate()
        /// </summary>
        public void EndUpdate()
        {
            m_isUpdating = false;
            if (m_CollectionChanged)
            {
                M_items_CollectionChanged(null, null);
            }
        }

        /// <summary>
        /// flag for handling the messages by Collectionchanged-Event-Handler which arived while update was running
        /// </summary>
        bool m_CollectionChanged = false;
        /// <summary>
        /// Items are arangend.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void M_items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (m_isUpdating)
            {
                m_CollectionChanged = true;
                return;
            }
            m_CollectionChanged = false;
            updateShownItems();
        }

        /// <summary>
        /// this is the part of the list which shoud be displayed.
        /// Update-Method strives to show new elements at the correct point, so the ids are ordered (Histroy)
        /// new elements are displayed on top, but normaly not shown (AddMore())
        /// this effect is described in  m_orderdirection
        /// </summary>
        ObservableCollection<I_ID> m_shownItems;
        public ObservableCollection<I_ID>  ShownItems
        {
            get
            {
                return m_shownItems;
            }
        }

        /// <summary>
        /// how many items should be shown?
        /// </summary>
        int m_itemToShow;
        /// <summary>
        /// unique number for every list instance
        /// is usefull to debug list handling including the eventhandler-delegation-chain etc.
        /// </summary>
        public static int LISTID = 0;
        /// <summary>
        /// which list is shown? Like History,Messages...
        /// </summary>
        String m_type;
        /// <summary>
        /// indicates the smaller or larger part if number of items is ToChange by AddMore().  By the way
        /// we have to look at where new Elements should be appended
        /// first we try to use the first items as the smaple to insert into the virtual list: then
        /// the new elements of larger IDs are added at the top of the list.
        /// second we use the last items, so then the new items (always larger ids) are those which increases the listlength
        /// </summary>
        OrderDirection_e m_orderdirection;
        /// <summary>
        /// the diffrent ways to handle observability. To update the shown items is managed by updateShownItems()
        /// </summary>
        public enum OrderDirection_e
        {
            LargestIDTop,
            SmallestIDTop
        }

        /// <summary>
        /// Each page, the item quotient is expanded by this function.
        /// It is therefore called by the user
        /// </summary>
        public void AddMore()
        {
            m_itemToShow += ItemsPerStep;
            updateShownItems();
        }

        /// <summary>
        /// Update alters the shownItems part of the data.
        /// It is called internally if object can be placed into the shortlist easy  - and the eventhandler does this based on this condition internally.
        /// The condition is a form of ordering by IDs in the shortlist.
        /// 
        /// It may be called by the user indirectly calling AddMore(), because the user wants more elements to watch.
        /// see AddMore()
        /// This function is always successful!
        /// </summary>
        private void updateShownItems()
        {
            try
            {
                updateShownItemsMain();
            }
            catch (Exception _e)
            {
                ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine( _e.ToString());
            }
        }

        private void updateShownItemsMain()
        {
            lock (ItemsLock)
            {
                int firstid = int.MaxValue;  // stores the smalles or largest id, depending on the orderdirection
                int firstindex = 0 ;      // stores the index of the smalles or largest id, depending on the orderdirection

                if (Items.Count == 0)
                {
                    m_shownItems.Clear();   // clear shownitems!
                }
                else
                {
                    List<I_ID> listtoremove = m_shownItems.Except<I_ID>(Items).ToList();

                    foreach (I_ID item in listtoremove)
                    {
                        ShownItems.Remove(item);
                    }
                }

                switch (m_orderdirection)
                {
                    case  OrderDirection_e.LargestIDTop:

                        // determine larges id in shown mesages
                        if (ShownItems.Count > 0)
                        {
                            firstid = ShownItems[0].ID;
                            firstindex = Items.IndexOf(ShownItems[ShownItems.Count - 1]) + 1;
                        }
                        else
                        {
                            if (Items.Count > 0)
                            {
                                firstid = Items[0].ID;
                            }
                        }

                        // find all elements with a largest id than the largest in shownelements
                        List<I_ID> largerelements = Items.Where(x => x.ID  > firstid).ToList();

                        List<I_ID> appendelements = new List<I_ID>();

                        //  create a new list to insert  - count must not < 0 because of the condition
                        for (int i = 0; (i<m_itemToShow - largerelements.Count - ShownItems.Count) && (i + firstindex < Items.Count); i++)  // fill up until pagesize is ok
                        {
                            appendelements.Add(Items[i + firstindex]);
                        }

                        for (int i = largerelements.Count -1; i >= 0 ; i--)
                        {
                            ShownItems.Insert(0, largerelements[i]);
                        }

                        foreach (I_ID elem in appendelements)
                        {
                            ShownItems.Add(elem);
                        }

                        break;

                    case OrderDirection_e.SmallestIDTop:
                        // we look for elements we can show yet
                        List<I_ID> newshowelements = Items.Except<I_ID>(ShownItems).ToList();
                        for (int i = 0; i < newshowelements.Count && ShownItems.Count < m_itemToShow; i++)
                        {
                            ShownItems.Add(newshowelements[i]);
                        }
                        break;

                    default:
                        break;
                }
            }


        }
    }
}
