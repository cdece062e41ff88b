/*
 * Keeps decoded packets for a grid in pages. Each DataCache maps keys to LinkItem nodes: top-level
 * nodes sit in one DoubleLinkedList, child rows sit in per-node child lists, and a reverse table
 * maps each node back to its key. When an insert finds the top-level list at Capacity, it purges
 * one end, the head after forward moves and the tail after backward ones, and raises
 * OnPurgedFromCache first. DataCacheCollection keeps its pages inside another DataCache keyed by a
 * running page number, so the same purge rule limits the number of pages. Grid walks read the
 * parent collection's ExpandedRows list to decide which children are shown, while next and
 * previous record lookups read each node's Expanded flag instead.
 */
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using System;
using System.Collections;
using System.Text;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    /// <summary>
    /// Datacache is a group of datacache descendents as well as
    /// the means to manage them. Consdier this to be a group of
    /// on-screen pages.
    /// </summary>
    public class DataCacheCollection
    {
        /// <summary>
        /// Holds the pages as values, keyed by int page number; its Capacity is the maxCacheAllowed
        /// passed to the constructor.
        /// </summary>
        private DataCache masterCacheList;
        /// <summary>
        /// The page that a lookup last matched or that was last created; null after ClearAll until
        /// ActiveCache or a lookup sets it again.
        /// </summary>
        private DataCache activeCache;
        private uint maxItemsAllowedPerCache;
        /// <summary>
        /// Passed by reference to every page created here; each page reads it through its
        /// ExpandedRows property to decide whether a row's children are walked.
        /// </summary>
        private ArrayList expandedRowsList;
        /// <summary>
        /// Starts at 0 and only grows; ClearAll does not reset it, so page keys are not reused
        /// within one collection.
        /// </summary>
        private int nextPageKey;
        
        public DataCache ActiveCache
        {
            get
            {
                // Lazily creates a page, so this getter never returns null.
                if (activeCache == null)
                {
                    AddNewDataCache();
                }
                return activeCache;
            }
        }

        public ArrayList ExpandedRows
        {
            get
            {
                return expandedRowsList;
            }
            set
            {
                expandedRowsList = value;
            }
        }

        public DataCacheCollection(uint maxCacheAllowed, uint maxItemsAllowedPerCache, ArrayList expandedRows)
        {
            this.expandedRowsList = expandedRows;
            this.masterCacheList = new DataCache(maxCacheAllowed, this);
            this.maxItemsAllowedPerCache = maxItemsAllowedPerCache;
        }

        /// <summary>
        /// Searches every page for sourceID and makes the match active. Unlike Contains it does not
        /// stop at the first hit, so if several pages held the ID, the last one visited in
        /// Hashtable order wins. On a miss it creates and activates an empty page and returns
        /// false, so the caller must still add the record.
        /// </summary>
        public bool SetActiveCache(SourceID sourceID)
        {
            bool rtnValue = false;
            DataCache tempCache;
            // MoveToHead only relinks the page's node in the master list and does not change the
            // Hashtable, so enumerating Keys while calling it leaves the enumerator valid.
            foreach (int hashKey in masterCacheList.Keys)
            {
                tempCache = (DataCache)masterCacheList[hashKey];
                if (tempCache.Contains(sourceID))
                {
                    // Assumption no duplicate records across pages.
                    masterCacheList.MoveToHead(hashKey);
                    rtnValue = true;
                    activeCache = tempCache;
                }
            }
            if (rtnValue == false)
            {
                DataCache cache = new DataCache(this.maxItemsAllowedPerCache, this);
                // The new key is the next running page number. This path uses the two-argument Add,
                // which appends, so a full master drops its head page.
                this.masterCacheList.Add(this.nextPageKey++, cache);
                activeCache = cache;
            }
            return rtnValue;
        }

        /// <summary>
        /// Keyed by a running page number, so a new page never replaces one still held. MoveToHead
        /// puts it at the head.
        /// </summary>
        public DataCache AddNewDataCache()
        {
            DataCache cache = new DataCache(this.maxItemsAllowedPerCache, this);
            int pageKey = this.nextPageKey++;
            // The two-key indexer with false prepends the page and marks the master as moving
            // backward, so a full master purges its tail page here, while the miss path of
            // SetActiveCache purges the head.
            this.masterCacheList[pageKey, false] = cache;
            this.masterCacheList.MoveToHead(pageKey);
            activeCache = cache;
            return activeCache;
        }

        /// <summary>
        /// Has side effects beyond answering: the first page holding the ID becomes active and
        /// moves to the head of the master list. A miss leaves the active page as it was.
        /// </summary>
        public bool Contains(SourceID checkSourceID)
        {
            bool returnValue = false;
            DataCache tempCache;
            foreach (int hashKey in masterCacheList.Keys)
            {
                tempCache = (DataCache)masterCacheList[hashKey];
                if (tempCache.Contains(checkSourceID))
                {
                    // Assumption no duplicate records across pages.
                    masterCacheList.MoveToHead(hashKey);
                    activeCache = tempCache;
                    returnValue = true;
                    break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Needs a page to be active already; it reads the field rather than ActiveCache, so no
        /// page is created here.
        /// </summary>
        public void ClearActiveCache()
        {
            activeCache.Clear();
        }

        /// <summary>
        /// Empties every page and then the master itself; no purge event is raised for these
        /// removals, and the next ActiveCache read starts a fresh page with a new key.
        /// </summary>
        public void ClearAll()
        {
            DataCache dc;
            foreach (int hashKey in masterCacheList.Keys)
            {
                dc = (DataCache)masterCacheList[hashKey];
                dc.Clear();
                dc = null;
            }
            masterCacheList.Clear();
            activeCache = null;
        }
    }

    /// <summary>
    /// This class supports grid requirement for search, previous data collection etc.
    /// </summary>
    public class DataCache : DictionaryBase
    {
        /// <summary>
        /// Source of ExpandedRows; the parameterless constructor leaves it null, so only instances
        /// built with the two-argument constructor can use the ExpandedRows-based walks.
        /// </summary>
        private DataCacheCollection m_parentCollection;
        /// <summary>
        /// Limits top-level entries only; children live in their parents' own lists and are not
        /// counted.
        /// </summary>
        private uint m_max = 1000; //default
        /// <summary>
        /// Top-level nodes in row order; its two ends are what a purge removes.
        /// </summary>
        private DoubleLinkedList m_list = new DoubleLinkedList();
        /// <summary>
        /// Reverse map from node to key, needed because a LinkItem does not hold its key; every add
        /// writes it, and Remove and OnClear erase it.
        /// </summary>
        private Hashtable m_linkToKey = new Hashtable();
        /// <summary>
        /// Chooses the end OnInsert purges: true drops the head, false the tail. Add, AddChild,
        /// GetNextRecord, GetPreviousRecord and MoveReferencePoint all set it, so the latest insert
        /// or move decides which side goes next.
        /// </summary>
        private bool movingForwardDirection;
        /// <summary>
        /// Falls back to Head when first read; only keys present in this cache can be stored.
        /// </summary>
        private SourceID m_referencePoint;
        public delegate void PurgedFromCacheDelegate(object key, Object value);
        public event PurgedFromCacheDelegate OnPurgedFromCache;

        public DataCache()
        {

        }

        public DataCache(uint maxItems, DataCacheCollection parentCollection)
        {
            m_max = maxItems;
            m_parentCollection = parentCollection;
        }

        private ArrayList ExpandedRows
        {
            get
            {
                return this.m_parentCollection.ExpandedRows;
            }
        }

        /// <summary>
        /// Returns the stored object, not its node, and null for a missing key; a key stored with a
        /// null value also reads as null.
        /// </summary>
        public Object this[object key]
        {
            get
            {
                if (!Dictionary.Contains(key))
                    return null;

                LinkItem s = (LinkItem)Dictionary[key];
                if (s == null)
                {
                    return null;
                }
                return s.Item;
            }

            set
            {
                // A new key set through this indexer is added at the top level, appended.
                this[key, true] = value;
            }
        }

        public Object this[object key, bool forwardDirection]
        {
            get
            {
                return this[key];
            }

            set
            {
                LinkItem link = null;
                // An existing key keeps its node, so its position, children and Expanded flag
                // survive; only Item is replaced and forwardDirection is ignored.
                if (Dictionary.Contains(key))
                {
                    link = (LinkItem)Dictionary[key];
                    link.Item = value;
                    Dictionary[key] = link;
                    this.m_linkToKey[link] = key;
                    return;
                }

                Add(key, value, forwardDirection);
            }
        }

        public Object this[object key, bool forwardDirection, SourceID parentKey]
        {
            get
            {
                return this[key];
            }

            set
            {
                // A null parent makes a top-level entry; otherwise AddChild does nothing if
                // parentKey is not in this cache.
                if (parentKey == null)
                {
                    this[key, forwardDirection] = value;
                }
                else
                {
                    AddChild(key, value, forwardDirection, parentKey);
                }
            }
        }

        /// <summary>
        /// Enumerates in Hashtable order, not in the row order of the lists.
        /// </summary>
        public ICollection Keys
        {
            get
            {
                return (Dictionary.Keys);
            }
        }

        /// <summary>
        /// Yields the LinkItem nodes, not the stored objects.
        /// </summary>
        public ICollection Values
        {
            get
            {
                return (Dictionary.Values);
            }
        }

        /// <summary>
        /// Always appends, so it records forward direction and a purge on a full page drops the
        /// head.
        /// </summary>
        public void Add(Object key, Object value)
        {
            this.movingForwardDirection = true;
            LinkItem newLink = m_list.Append(value); // appending
            // The node is linked before Dictionary.Add runs OnInsert, so the capacity check
            // already counts it: with Capacity 3, the first two adds keep both, and the third
            // leaves two after the head is purged. A duplicate key makes Dictionary.Add throw.
            Dictionary.Add(key, newLink);
            m_linkToKey[newLink] = key;
        }

        /// <summary>
        /// Appends when forwardDirection is true and prepends otherwise, recording the direction
        /// first so that any purge OnInsert runs drops the end opposite to where the new entry
        /// went.
        /// </summary>
        public void Add(Object key, Object value, bool forwardDirection)
        {
            this.movingForwardDirection = forwardDirection;

            LinkItem newLink = null;
            if (forwardDirection)
            {
                newLink = m_list.Append(value); // appending
            }
            else
            {
                newLink = m_list.Prepend(value); // inserting
            }
            Dictionary.Add(key, newLink);
            this.m_linkToKey[newLink] = key;            
        }

        /// <summary>
        /// Puts value in the parent's child list, which is created on first use, and sets Parent so
        /// that navigation and Remove can climb back. The key still goes into the same Dictionary,
        /// so keys must be unique across all levels, and Dictionary.Add still runs OnInsert, which
        /// checks m_list.Count and can purge a top-level entry. A missing parentKey returns
        /// silently after the direction has already been changed.
        /// </summary>
        public void AddChild(Object key, Object value, bool forwardDirection, Object parentKey)
        {
            this.movingForwardDirection = forwardDirection;

            if (!Contains(parentKey))
            {
                return;
            }
            LinkItem parentLink = (LinkItem)Dictionary[parentKey];
            LinkItem newLink = null;
            if (parentLink.ChildRecords == null)
            {
                DoubleLinkedList childRecords = new DoubleLinkedList();
                parentLink.ChildRecords = childRecords;
            }
            if (forwardDirection)
            {
                newLink = parentLink.ChildRecords.Append(value); // appending
            }
            else
            {
                newLink = parentLink.ChildRecords.Prepend(value); // inserting
            }

            newLink.Parent = parentLink;

            Dictionary.Add(key, newLink);
            m_linkToKey[newLink] = key;
        }

        public bool Contains(Object key)
        {
            // Hashtable rejects a null key, so null is answered here as absent.
            if (key == null) return false;

            return Dictionary.Contains(key);
        }

        /// <summary>
        /// True once a child list exists, even if Remove has since emptied it; GetChildList then
        /// returns false.
        /// </summary>
        public bool ContainsChildren(Object key)
        {
            bool returnValue = false;

            if (Dictionary.Contains(key))
            {
                LinkItem linkItem = (LinkItem)Dictionary[key];
                returnValue = (linkItem.ChildRecords != null);
            }

            return returnValue;
        }

        /// <summary>
        /// Removes a key together with all its descendants. Children go first, by recursion, so
        /// their keys also leave Dictionary and m_linkToKey; then the node is unlinked from
        /// whichever list holds it, its parent's child list or m_list. A missing key is ignored.
        /// </summary>
        public void Remove(Object key)
        {
            if (!Contains(key))
            {
                return;
            }
            LinkItem linkItem = (LinkItem)Dictionary[key];
            if (linkItem.ChildRecords != null)
            {
                for (LinkItem child = linkItem.ChildRecords.HeadLink; child != null; child = child.Next)
                {
                    if (child != null)
                    {
                        Remove(m_linkToKey[child]);
                    }
                }
            }
            Dictionary.Remove(key);
            if (linkItem != null)
            {
                (linkItem.Parent != null ? linkItem.Parent.ChildRecords : m_list).RemoveLink(linkItem);
                this.m_linkToKey.Remove(linkItem);
            }
        }

        /// <summary>
        /// Runs inside Dictionary.Add before the new key is stored. When m_list has reached m_max,
        /// it raises the event and then removes the oldest entry for the current direction,
        /// children included.
        /// </summary>
        protected override void OnInsert(Object key, Object value)
        {
            if (m_list.Count >= m_max)
            {
                // remove oldest item in the current direction
                LinkItem itemToRemove = null;
                if (this.movingForwardDirection)
                {
                    itemToRemove = m_list.HeadLink; // remove element at the head
                }
                else
                {
                    itemToRemove = m_list.TailLink; // remove element at the tail
                }

                if (itemToRemove != null)
                {
                    Object keyToRemove = m_linkToKey[itemToRemove];
                    if (this.OnPurgedFromCache != null && this.OnPurgedFromCache.GetInvocationList().Length > 0)
                    {
                        PurgedFromCacheDelegate _invokeMethod = this.OnPurgedFromCache;
                        // Handlers receive the purged key and its LinkItem node, not the stored
                        // value, and run while the entry is still present.
                        _invokeMethod(keyToRemove, itemToRemove);
                    }
                    this.Remove(keyToRemove);
                }
            }
        }

        protected override void OnRemove(Object key, Object value)
        {
        }

        protected override void OnSet(Object key, Object oldValue, Object newValue)
        {
        }

        protected override void OnValidate(Object key, Object value)
        {
        }

        public uint Capacity
        {
            get { return m_max; }
            set { m_max = value; }
        }

        /// <summary>
        /// Show me the String rep of this cache
        /// </summary>
        /// <returns>A String</returns>
        public override String ToString()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder(Convert.ToInt32(m_max));
            buf.Append("[");
            foreach (object value in m_list)
            {
                // The first element gets no separator because buf then holds only "[", so Length
                // is 1.
                if (buf.Length > 1)
                {
                    buf.Append(", ");
                }
                buf.Append(value.ToString());
            }
            buf.Append("]");
            return buf.ToString();
        }

        public String HashtableToString()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            // Lists keys in Hashtable order, separated by " :::: ".
            foreach (object value in this.Keys)
            {
                if (buf.Length > 1)
                {
                    buf.Append(" :::: ");
                }
                buf.Append(value.ToString());
            }
            buf.Append("]");
            return buf.ToString();
        }

        /// <summary>
        /// Returns the key after key in tree order as set by each node's Expanded flag, or null at
        /// the end or for a missing key; it also switches purging to the head.
        /// </summary>
        public SourceID GetNextRecord(SourceID key)
        {
            SourceID nextRecord = null;
            if (key != null && Contains(key))
            {
                LinkItem currItem = (LinkItem)Dictionary[key];
                this.movingForwardDirection = true;
                currItem = this.NavigateToNextNode(currItem, true);
                if (currItem != null)
                {
                    nextRecord = (SourceID)this.m_linkToKey[currItem];
                }
            }
            return nextRecord;
        }

        /// <summary>
        /// Enters an Expanded node's children, else steps to the next sibling, else climbs to the
        /// parent and retries without descending, going up as many levels as needed. E.g. parent P
        /// expanded with children c1 and c2, then sibling Q: after c1 comes c2, after c2 comes Q,
        /// and after Q null.
        /// </summary>
        private LinkItem NavigateToNextNode(LinkItem item, bool navigateToChildren)
        {
            if (item.Expanded && item.ChildRecords != null && navigateToChildren != false)
            {
                item = item.ChildRecords.HeadLink;
            }
            else if (item.Next != null)
            {
                item = item.Next;
            }
            else if (item.Parent != null)
            {
                item = NavigateToNextNode(item.Parent, false);
            }
            else
            {
                item = null;
            }
            return item;
        }

        /// <summary>
        /// With false it enters the previous sibling's last child when that sibling is Expanded
        /// with children, and goes one level deeper if that child is Expanded too, so at most two
        /// levels; otherwise it moves to the previous sibling, else the parent, else null. True
        /// only serves the inner call, which returns its argument. E.g. A expanded with a1 and a2,
        /// then B: before B is a2, before a2 is a1, before a1 is A.
        /// </summary>
        private LinkItem NavigateToPreviousNode(LinkItem item, bool navigateToChildRecords)
        {
            if (!navigateToChildRecords && item.Previous != null && item.Previous.Expanded && item.Previous.ChildRecords != null)
            {
                item = NavigateToPreviousNode(item.Previous.ChildRecords.TailLink, true);
                if (item.Expanded && item.ChildRecords != null)
                {
                    item = item.ChildRecords.TailLink;
                }
                return item;
            }
            else if (navigateToChildRecords)
            {
                return item;
            }
            else if (item.Previous != null)
            {
                item = item.Previous;
            }
            else if (item.Parent != null)
            {
                item = item.Parent;
            }
            else
            {
                item = null;
            }
            return item;
        }

        /// <summary>
        /// Mirror of GetNextRecord using NavigateToPreviousNode; it switches purging to the tail.
        /// </summary>
        public SourceID GetPreviousRecord(SourceID key)
        {
            SourceID previousRecord = null;
            if (key != null && Contains(key))
            {
                LinkItem currItem = (LinkItem)Dictionary[key];
                this.movingForwardDirection = false;
                currItem = NavigateToPreviousNode(currItem, false);

                if (currItem != null)
                {
                    previousRecord = (SourceID)this.m_linkToKey[currItem];
                }
            }
            return previousRecord;
        }

        /// <summary>
        /// Collect the rows of one level starting at fromKey
        /// </summary>
        /// <param name="fromKey">key of the first row</param>
        /// <param name="numberOfRows">numbers of rows visible in the grid</param>
        /// <param name="visibleRows">list the collected TreeRow items are added to</param>
        /// <returns>true if numberOfRows rows were collected</returns>
        public bool GetTreeRows(SourceID fromKey, int numberOfRows, ArrayList visibleRows)
        {
            bool returnValue = false;
            int index = 0;
            // Stays on one level, following Next only and never entering children. A missing
            // fromKey gives a null node, so no rows are added and the result is true only for
            // numberOfRows 0.
            LinkItem indexItem = (LinkItem)Dictionary[fromKey];
            for (index = 0; indexItem != null && index < numberOfRows; index++, indexItem = indexItem.Next)
            {
                if (indexItem != null)
                {
                    // TreeRow receives the previous sibling's Timestamp, or long.MinValue for the
                    // first node of its list.
                    long timeStampDelta = long.MinValue;
                    if (indexItem.Previous != null)
                    {
                        timeStampDelta = ((DecodedPacket)indexItem.Previous.Item).Timestamp;
                    }
                    SourceID rowID = (SourceID)this.m_linkToKey[indexItem];
                    TreeRow treeRow = TreeRow.NewTreeRow(rowID, (DecodedPacket)indexItem.Item, rowID.TransactionLevel, indexItem.Expanded, timeStampDelta);
                    visibleRows.Add(treeRow);
                }
            }
            returnValue = (index == numberOfRows);
            return returnValue;
        }

        /// <summary>
        /// Collects TreeRows in display order. A row whose SourceID is in ExpandedRows is followed
        /// by its children; at the end of a child list the walk climbs to the parent's next sibling
        /// or, failing that, the grandparent's, and otherwise it stops. The stop happens before
        /// index is incremented, so true means numberOfRows rows were added and more remain. E.g. P
        /// (expanded, child c1) then Q with nothing after: for 3 rows it adds P, c1 and Q and
        /// returns false.
        /// </summary>
        public bool GetVisibleTreeRows(SourceID fromKey, int numberOfRows, ArrayList visibleRows)
        {
            int index = 0;
            LinkItem currItem = (LinkItem)Dictionary[fromKey];
            // Returns false at once for a key not in this page.
            if (currItem == null)
            {
                return false;
            }

            for (index = 0; index < numberOfRows; index++)
            {
                // The timestamp comes from the previous node in the same list, not the row shown
                // above, so a first child gets long.MinValue even though its parent precedes it.
                long timeStampDelta = long.MinValue;
                if (currItem.Previous != null)
                {
                    timeStampDelta = ((DecodedPacket)currItem.Previous.Item).Timestamp;
                }
                SourceID rowID = null;

                if (currItem != null)
                {
                    rowID = (SourceID)this.m_linkToKey[currItem];
                    TreeRow treeRow = TreeRow.NewTreeRow(rowID, (DecodedPacket)currItem.Item, rowID.TransactionLevel, currItem.Expanded, timeStampDelta);
                    visibleRows.Add(treeRow);
                }

                if (currItem != null && currItem.ChildRecords != null && ExpandedRows.Contains(rowID))
                {
                    currItem = currItem.ChildRecords.HeadLink;
                }
                else if (currItem.Next == null && currItem.Parent != null && currItem.Parent.Next != null)
                {
                    currItem = currItem.Parent.Next;
                }
                else if (currItem.Next == null && currItem.Parent != null && currItem.Parent.Parent != null && currItem.Parent.Parent.Next != null)
                {
                    currItem = currItem.Parent.Parent.Next;
                }
                else if (currItem.Next == null)
                {
                    break;
                }
                else
                {
                    currItem = currItem.Next;
                }
            }
            return (index == numberOfRows);
        }

        /// <summary>
        /// Collect the sourceIds of fromKey and all visible packets after it.  This will be uses as ReferencePoint.
        /// </summary>
        /// <param name="fromKey">starting fromKey</param>
        /// <param name="numberOfRows">total rows which needs to be collected</param>
        /// <param name="allLevelVisibleRows">list the sourceIds are added to</param>
        /// <returns>true if numberOfRows sourceIds were collected</returns>
        public bool GetAllVisibleSourceID(SourceID fromKey, int numberOfRows, ArrayList allLevelVisibleRows)
        {
            int index = 0;
            // Uses the same walk and stop rule as GetVisibleTreeRows but collects only SourceIDs;
            // fromKey must be in this page.
            LinkItem currItem = (LinkItem)Dictionary[fromKey];
            for (index = 0; index < numberOfRows; index++)
            {
                SourceID rowID = null;

                if (currItem != null)
                {
                    rowID = (SourceID)this.m_linkToKey[currItem];
                    allLevelVisibleRows.Add(rowID);
                }

                if (currItem != null && currItem.ChildRecords != null && ExpandedRows.Contains(rowID))
                {
                    currItem = currItem.ChildRecords.HeadLink;
                }
                else if (currItem.Next == null && currItem.Parent != null && currItem.Parent.Next != null)
                {
                    currItem = currItem.Parent.Next;
                }
                else if (currItem.Next == null && currItem.Parent != null && currItem.Parent.Parent != null && currItem.Parent.Parent.Next != null)
                {
                    currItem = currItem.Parent.Parent.Next;
                }
                else if (currItem.Next == null)
                {
                    break;
                }
                else
                {
                    currItem = currItem.Next;
                }
            }
            return (index == numberOfRows);
        }

        /// <summary>
        /// Head and Tail give the keys at the two ends of the top-level list, the entries a forward
        /// or a backward purge removes next.
        /// </summary>
        public SourceID Head
        {
            get
            {
                return (SourceID)(m_linkToKey[m_list.HeadLink]);
            }
        }

        public SourceID Tail
        {
            get
            {
                return (SourceID)(m_linkToKey[m_list.TailLink]);
            }
        }

        /// <summary>
        /// Used by the collection to reorder its pages; returns false for a missing key.
        /// </summary>
        public bool MoveToHead(Object key)
        {
            if (Contains(key) == true)
            {
                LinkItem item = (LinkItem)Dictionary[key];
                m_list.MoveToHead(item);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reading it when unset falls back to Head; writing a key not in this cache throws
        /// ApplicationException.
        /// </summary>
        public SourceID ReferencePoint
        {
            get
            {
                if (this.m_referencePoint == null)
                {
                    ReferencePoint = Head;
                }
                return this.m_referencePoint;
            }
            set
            {
                if (Contains(value))
                {
                    this.m_referencePoint = value;
                }
                else
                {
                    throw new ApplicationException("Trying to set reference point, which does not exist");
                }
            }
        }

        /// <summary>
        /// Non-throwing form of the setter: an unknown key returns false and changes nothing.
        /// </summary>
        public bool SetReferencePoint(SourceID newReferencePoint)
        {
            bool returnValue = false;
            if (Contains(newReferencePoint))
            {
                ReferencePoint = newReferencePoint;
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Moves the reference point displacement rows down or up and also sets the purge
        /// direction. With zero or one key, children included, it reports success without moving.
        /// Downward steps follow ExpandedRows and upward steps follow the nodes' Expanded flags, so
        /// both must be kept in step for the two directions to match.
        /// </summary>
        public bool MoveReferencePoint(int displacement, bool forwardDirection)
        {
            this.movingForwardDirection = forwardDirection;
            
            if (base.Count < 0)
            {
                return false;
            }
            if (base.Count == 0 || base.Count == 1)
            {
                return true;
            }

            if (forwardDirection)
            {
                return MoveReferencePointDown(displacement, ReferencePoint);
            }
            return MoveReferencePointUp(displacement, ReferencePoint);
        }

        /// <summary>
        /// Steps back displacement times with NavigateToPreviousNode, and changes the reference
        /// point only if every step finds a node; otherwise it returns false and the point stays.
        /// E.g. from the third of three collapsed top-level rows, 2 reaches the first and 3 fails.
        /// </summary>
        public bool MoveReferencePointUp(int displacement, SourceID referencePoint)
        {
            int index = 0;
            LinkItem indexItem = (LinkItem)Dictionary[referencePoint];
            bool returnValue = false;

            for (index = 0; index < displacement; index++)
            {
                indexItem = NavigateToPreviousNode(indexItem, false);

                if (indexItem == null)
                {
                    break;
                }
            }
            if (index == displacement && indexItem != null)
            {
                ReferencePoint = (SourceID)m_linkToKey[indexItem];
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Walks down with the GetVisibleTreeRows walk; the loop makes one extra pass so that the
        /// node reached after the last step is stored. Displacement 0 stores the same point again;
        /// reaching the end first returns false and leaves the point unchanged. E.g. P in
        /// ExpandedRows with child c1: from P, 1 lands on c1.
        /// </summary>
        public bool MoveReferencePointDown(int displacement, SourceID referencePoint)
        {
            int index = 0;
            LinkItem indexItem = (LinkItem)Dictionary[referencePoint];
            bool returnValue = false;

            for (index = 0; index <= displacement; index++)
            {
                SourceID rowID = null;
                if (indexItem != null)
                {
                 rowID = (SourceID)this.m_linkToKey[indexItem];
                }
                if (index == displacement && indexItem != null)
                {
                    ReferencePoint = rowID;
                    returnValue = true;
                    break;
                }

                if (indexItem != null && indexItem.ChildRecords != null && ExpandedRows.Contains(rowID))
                {
                    indexItem = indexItem.ChildRecords.HeadLink;
                }
                else if (indexItem.Next == null && indexItem.Parent != null && indexItem.Parent.Next != null)
                {
                    indexItem = indexItem.Parent.Next;
                }
                else if (indexItem.Next == null && indexItem.Parent != null && indexItem.Parent.Parent != null && indexItem.Parent.Parent.Next != null)
                {
                    indexItem = indexItem.Parent.Parent.Next;
                }
                else if (indexItem.Next == null)
                {
                    break;
                }
                else
                {
                    indexItem = indexItem.Next;
                }
            }
            return returnValue;
        }

        protected override void OnClear()
        {
            // Clears the side tables and the reference point; DictionaryBase clears its own Hashtable
            // after this returns.
            m_linkToKey.Clear();
            m_list.Clear();
            m_referencePoint = null;
            base.OnClear();
        }

        /// <summary>
        /// Adds TreeRows for direct children only, not grandchildren; returns false when there is
        /// no child list or it is empty.
        /// </summary>
        public bool GetChildList(SourceID parentSourceID, ArrayList array)
        {
            if (!ContainsChildren(parentSourceID))
            {
                return false;
            }
            int index = 0;
 
            LinkItem parentItem = (LinkItem)Dictionary[parentSourceID];

            LinkItem indexItem = parentItem.ChildRecords.HeadLink;
            for (index = 0; indexItem != null; indexItem = indexItem.Next)
            {
                if (indexItem != null)
                {
                    long timeStampDelta = long.MinValue;
                    if (indexItem.Previous != null)
                    {
                        timeStampDelta = ((DecodedPacket)indexItem.Previous.Item).Timestamp;
                    }
                    SourceID rowID = (SourceID)this.m_linkToKey[indexItem];
                    TreeRow treeRow = TreeRow.NewTreeRow(rowID, (DecodedPacket)indexItem.Item, rowID.TransactionLevel, indexItem.Expanded, timeStampDelta);
                    array.Add(treeRow);
                }
                index++;
            }
            return (index > 0);
        }

        /// <summary>
        /// Sets only the node's Expanded flag, which GetNextRecord, GetPreviousRecord and
        /// MoveReferencePointUp read; ExpandedRows, used by the other walks, is not touched.
        /// </summary>
        public bool SetExpandedStatus(SourceID sourceID, bool expand)
        {
            bool returnValue = false;
            if (Contains(sourceID))
            {
                LinkItem link = (LinkItem)Dictionary[sourceID];
                link.Expanded = expand;
                returnValue = true;
            }
            return returnValue;
        }

        /// <summary>
        /// Adds to numChildElements the number of rows shown beneath sourceID, recursing into
        /// children that are also in ExpandedRows. The caller seeds the counter, and the result is
        /// true when the total, seed included, is positive. E.g. P expanded with two children, one
        /// of them expanded with three: 0 becomes 5.
        /// </summary>
        public bool GetPacketInfo(SourceID sourceID, ref int numChildElements)
        {
            if (!Contains(sourceID))
            {
                return false;
            }

            LinkItem currItem = (LinkItem)Dictionary[sourceID];
            if (ExpandedRows.Contains(sourceID) && currItem.ChildRecords != null)
            {
                numChildElements = numChildElements + currItem.ChildRecords.Count;
                for (LinkItem thisItem = currItem.ChildRecords.HeadLink; thisItem != null; thisItem = thisItem.Next)
                {
                    if (thisItem != null)
                    {
                        SourceID rowID = (SourceID)this.m_linkToKey[thisItem];
                        GetPacketInfo(rowID, ref numChildElements);
                    }
                }
            }
            return (numChildElements > 0);
        }

        /// <summary>
        /// Previous sibling only, with no descent and no climb; null for the first node of any
        /// list.
        /// </summary>
        public SourceID GetPreviousSourceID(SourceID sourceID)
        {
            if (!Contains(sourceID))
            {
                return null;
            }
            LinkItem currItem = (LinkItem)Dictionary[sourceID];
            if (currItem.Previous != null)
            {
                return (SourceID)m_linkToKey[currItem.Previous];
            }
            return null;
        }

        /// <summary>
        /// Null for a top-level key or a key not in this page.
        /// </summary>
        public SourceID GetParentSourceID(SourceID sourceID)
        {
            SourceID parentSourceID = null;
            if (Contains(sourceID))
            {
                LinkItem currItem = (LinkItem)Dictionary[sourceID];
                if (currItem.Parent != null)
                {
                    parentSourceID = m_linkToKey[currItem.Parent] as SourceID;
                }
            }
            return parentSourceID;
        }

        /// <summary>
        /// True only when sourceID is a child and is the key of its parent's last child; false for
        /// top-level keys.
        /// </summary>
        public bool LastChildPacket(SourceID sourceID)
        {
            bool lastChild = false;
            if (Contains(sourceID))
            {
                LinkItem currItem = (LinkItem)Dictionary[sourceID];
                if (currItem.Parent != null)
                {
                    currItem = currItem.Parent;
                    SourceID lastPacket = m_linkToKey[currItem.ChildRecords.TailLink] as SourceID;
                    if (lastPacket == sourceID)
                    {
                        lastChild = true;
                    }
                }
            }
            return lastChild;
        }

        /// <summary>
        /// Follows the last child at each level while the node is in ExpandedRows, giving the last
        /// row shown under sourceID, or sourceID itself when it is collapsed or childless. E.g. P
        /// expanded with c1 and c2, and c2 expanded with x: LastNode(P) is x.
        /// </summary>
        public SourceID LastNode(SourceID sourceID)
        {
            if (Contains(sourceID))
            {
                LinkItem currItem = (LinkItem)Dictionary[sourceID];
                if (currItem.ChildRecords != null && ExpandedRows.Contains(sourceID))
                {
                    return LastNode((SourceID)m_linkToKey[currItem.ChildRecords.TailLink]);
                }
                return m_linkToKey[currItem] as SourceID;
            }
            return null;
        }
    }
}
