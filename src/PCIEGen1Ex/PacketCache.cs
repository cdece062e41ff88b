/*
 * Stores PacketCacheData rows in a CollectionBase list and exposes them to data binding through
 * IBindingList. CollectionBase's completion hooks run after the inner list has changed, and each
 * one raises ListChanged: insert gives ItemAdded, remove gives ItemDeleted, replace gives
 * ItemChanged and clear gives Reset. Changing the time format or the field display formats raises
 * a single Reset, because no row is added or removed but bound views must re-read every row's
 * text. Binding cannot create rows, and every sorting, searching and indexing member throws
 * NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.PCIEGen1Ex
{
    /// <summary>
    /// Implements a collection class for storing decoded packets
    /// </summary>
    public class PacketCache:CollectionBase,IBindingList
    {
        private int timeFormat = 0;
    
        /// <summary>
        /// Sets the time format.
        /// </summary>
        /// <value>The time format.</value>
        public int TimeFormat
        {
            set
            {
                // Only a real change raises the event, so setting the same format again causes no
                // redraw.
                if (timeFormat != value)
                {
                    timeFormat = value;

                    // A Reset tells listeners to re-read every row, which is needed because each
                    // row's timestamp text depends on this value.
                    OnListChanged(new ListChangedEventArgs(ListChangedType.Reset,0));
                }
            }

            get
            {
                return timeFormat;
            }
        }
        
        /// <summary>
        /// Sets the display format.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="displayType">Type of the display.</param>
        public void SetDisplayFormat(string fieldName, DisplayTypes displayType)
        {
            // Each row's decoded packet receives the new format, and rows whose packet lacks the
            // field are left unchanged by PacketCacheData.SetDisplayFormat.
            foreach (PacketCacheData packetCacheData in this.List)
            {
                packetCacheData.SetDisplayFormat(fieldName, displayType);
            }
            
            // One Reset after the loop instead of an ItemChanged per row keeps a large cache from
            // flooding the bound view.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset,0));
        }
        
        /// <summary>
        /// Sets the display formats.
        /// </summary>
        /// <param name="displayFormats">The display formats.</param>
        public void SetDisplayFormats(Hashtable displayFormats)
        {
            // Applies every field-to-format pair in the table to each row, and the values must be
            // boxed DisplayTypes or the cast in PacketCacheData throws.
            foreach (PacketCacheData packetCacheData in this.List)
                packetCacheData.SetDisplayFormats(displayFormats);
                
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset,0));
        }
        
        
        //implement typed default collection member
        /// <summary>
        /// Gets or sets the <see cref="Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.PCIEGen1Ex.PacketCacheData"/> at the specified index.
        /// </summary>
        public PacketCacheData this[int index]
        {
            get
            {
                // The cast throws InvalidCastException if an object of another type was stored
                // through the untyped IList members.
                return (PacketCacheData) this.List[index];
            }
            set
            {
                this.List[index] = value;
                // The assignment already raises ItemChanged through OnSetComplete when the object
                // differs, so replacing a row with a different object raises two ItemChanged
                // events for that index.
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
            }
        }

        /// <summary>
        /// Typed member to add packet cache data.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int Add(PacketCacheData value)
        {
            // Goes through CollectionBase, so OnInsertComplete raises ItemAdded, and the returned
            // value is the new item's index.
            return (this.List.Add(value));
        }
        
        /// <summary>
        /// Typed member to remove packet cache data.
        /// </summary>
        /// <param name="value"></param>
        public void Remove(PacketCacheData value)
        {
            this.List.Remove(value);
        }
        
        /// <summary>
        /// Typed member to insert packet cache data at a certain location.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="index"></param>
        public void Insert(int index, PacketCacheData value)
        {
            // The index must lie between 0 and Count, and inserting at Count appends the item.
            this.List.Insert(index, value);
        }
        
        /// <summary>
        /// Adding new items is not supported; always returns null.
        /// </summary>
        /// <returns>null</returns>
        public PacketCacheData AddNew()
        {            
            // AllowNew is false, so a bound grid has no way to create a row, and this typed
            // version returns null as well.
            return null;
        }
        
        object IBindingList.AddNew()
        {
            return null;
        }
        
        //method to insert item into collection
        protected override void OnInsert(int index, object value)
        {
            base.OnInsert(index, value);
        }
        
        protected override void OnClearComplete()
        {
            // Reports the clear as Reset with index -1, because no single row is affected.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset,-1));
        }
        
        protected override void OnInsertComplete(int index, object value)
        {
            // The index is the position the item now occupies.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded,index));
        }
        
        protected override void OnRemoveComplete(int index, object value)
        {
            // The index is the position the item held before it was removed.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted,index));
        }
        
        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            // A reference comparison, so storing the same instance again raises nothing here.
            if (oldValue != newValue)
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged,index));
        }

        /// <summary>
        /// Backing delegate for the custom ListChanged accessors. It stays null until the first
        /// handler subscribes.
        /// </summary>
        private ListChangedEventHandler onListChanged;

        public event System.ComponentModel.ListChangedEventHandler ListChanged
        {
            add { onListChanged += value; }
            remove { onListChanged -= value; }
        }

        /// <summary>
        /// Handlers run synchronously on the thread that changed the list, and nothing is raised
        /// when no one has subscribed.
        /// </summary>
        protected virtual void OnListChanged(ListChangedEventArgs ev)
        {
            if (onListChanged != null)
                onListChanged(this, ev);
        }
        
        public bool AllowNew
        {
            get
            {
                return false;
            }
        }

        public bool AllowRemove
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True tells binding clients to listen to ListChanged instead of polling the list.
        /// </summary>
        public bool SupportsChangeNotification
        {
            get
            {
                return true;
            }
        }
        
        public bool AllowEdit
        {
            get
            {
                return true;
            }
        }
                
        public bool SupportsSorting
        {
            get
            {
                return false;
            }
        }

        public bool SupportsSearching
        {
            get
            {
                return false;
            }
        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException();
        }

        public PropertyDescriptor SortProperty
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public int Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Even reading IsSorted throws, so clients must check SupportsSorting before touching any
        /// sort member.
        /// </summary>
        public bool IsSorted
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public ListSortDirection SortDirection
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public void RemoveSort()
        {
            throw new NotSupportedException();
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }
    }
}
