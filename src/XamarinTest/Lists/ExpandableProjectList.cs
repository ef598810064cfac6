/*
 * Keeps a flat list of projects and a filtered, sorted view of it, in which a WartungsBox header
 * shows or hides the projects whose PartentUniqueID matches its UniqueID. ShownItems holds the
 * headers plus the items flagged IsShown, ordered by OrderVal1 and then by OrderVal2. Toggle and
 * Expand change IsShown flags and then call updateShownItems, which patches ShownItems in place
 * rather than replacing it. All collection work runs under the lock object the caller supplies.
 */
namespace XamarinTest.Lists {
    internal class ExpandableProjectList {
        private object m_itemslock;

        private System.Collections.ObjectModel.ObservableCollection<ZenteRen.IrasProject> m_items;

        private System.Collections.ObjectModel.ObservableCollection<ZenteRen.IrasProject> m_shownItems;

        public object ItemsLock {
            get { return m_itemslock; }
        }

        public ZenteRen.IrasProject SelectedElement { get; set; }

        /// <summary>
        /// Each assignment subscribes to the new collection's CollectionChanged, so adds and
        /// removes refresh ShownItems. Changing IsShown on an item raises no such event, which is
        /// why Toggle and Expand refresh by hand.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ZenteRen.IrasProject> Items {
            get { return m_items; }
            set {
                m_items = value;
                m_items.CollectionChanged += M_items_CollectionChanged;
                updateShownItems();
            }
        }

        void M_items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            updateShownItems();
        }

        public System.Collections.ObjectModel.ObservableCollection<ZenteRen.IrasProject> ShownItems {
            get { return m_shownItems; }
        }

        public void Select(ZenteRen.IrasProject _element) {
        }

        public void Toggle(ZenteRen.IrasProject _element) {
            // Non-header items are ignored. The new state is read once, so the header and its
            // children all get the same value. The header matches its own UniqueID and is flipped
            // too. For other project types no flag changes, but ShownItems is still refreshed.
            if (_element.IsHeader) {
                bool newstate = !_element.IsShown;
                lock (ItemsLock) {
                    if (_element.ProjectType == ZenteRen.IrasProject.ProjectType_e.WartungsBox) {
                        foreach (ZenteRen.IrasProject project in System.Linq.Enumerable.Where(Items, x =>
                                x.UserSettings.PartentUniqueID == _element.UserSettings.UniqueID
                                || x.UserSettings.UniqueID == _element.UserSettings.UniqueID)) {
                            project.IsShown = newstate;
                        }
                    }
                }
                updateShownItems();
            }
        }

        public ExpandableProjectList(object _lockobj) {
            m_itemslock = _lockobj;
            // ShownItems must exist before Items is assigned, because the Items setter runs
            // updateShownItems, which reads m_shownItems.
            m_shownItems = new System.Collections.ObjectModel.ObservableCollection<ZenteRen.IrasProject>();
            Items = new System.Collections.ObjectModel.ObservableCollection<ZenteRen.IrasProject>();
            updateShownItems();
        }

        /// <summary>
        /// Unlike Toggle, this accepts any element and only ever sets IsShown to true, for a
        /// WartungsBox and its children.
        /// </summary>
        public void Expand(ZenteRen.IrasProject _element) {
            lock (ItemsLock) {
                if (_element.ProjectType == ZenteRen.IrasProject.ProjectType_e.WartungsBox) {
                    foreach (ZenteRen.IrasProject project in System.Linq.Enumerable.Where(Items, x =>
                            x.UserSettings.PartentUniqueID == _element.UserSettings.UniqueID
                            || x.UserSettings.UniqueID == _element.UserSettings.UniqueID)) {
                        project.IsShown = true;
                    }
                }
            }
            updateShownItems();
        }

        void updateShownItems() {
            try {
                lock (ItemsLock) {
                    System.Collections.Generic.List<ZenteRen.IrasProject> itemsToShow = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.ThenBy(
                            System.Linq.Enumerable.OrderBy(
                                System.Linq.Enumerable.Where(Items, x => x.IsShown || x.IsHeader),
                                x => x.OrderVal1),
                            y => y.OrderVal2));

                    // Diffs the current ShownItems against the target list. Example: shown is [A,
                    // C] and the target is [A, B, C], so nothing is removed and B is inserted at
                    // index 1. Items are inserted in target order, so every item before an
                    // insertion index is already in place.
                    System.Collections.Generic.List<ZenteRen.IrasProject> itemsToRemove = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Where(m_shownItems, x => !itemsToShow.Contains(x)));
                    System.Collections.Generic.List<ZenteRen.IrasProject> itemsToAdd = System.Linq.Enumerable.ToList(
                        System.Linq.Enumerable.Where(itemsToShow, x => !m_shownItems.Contains(x)));

                    foreach (ZenteRen.IrasProject item in itemsToRemove) {
                        m_shownItems.Remove(item);
                    }
                    foreach (ZenteRen.IrasProject item in itemsToAdd) {
                        m_shownItems.Insert(itemsToShow.IndexOf(item), item);
                    }

                    // HasChilds is true only when at least one non-header item names this parent's
                    // UniqueID as its PartentUniqueID.
                    foreach (ZenteRen.IrasProject parent in System.Linq.Enumerable.Where(Items, x => x.CanHaveChilds)) {
                        parent.HasChilds = System.Linq.Enumerable.Any(Items, y =>
                            parent.UserSettings.UniqueID == y.UserSettings.PartentUniqueID && !y.IsHeader);
                    }
                }
            } catch (System.Exception ex) {
                ZenteRen.IrasBasicCommon.Utility.Systemtools.ConsoleWriteLine(ex.ToString());
            }
        }
    }
}
