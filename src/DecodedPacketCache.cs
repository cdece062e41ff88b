/*
 * Caches decoded packets by integer key, using a Hashtable for lookup and a doubly linked list
 * ordered from the most recently read or set entry (Top) to the least recent (Bottom). Reading
 * through the indexer moves an entry to Top. Setting a value unlinks any old entry for the key and
 * inserts the new one at Top, so Bottom is the entry evicted once AutoDelete is on and the count
 * has passed 1000. Each entry also holds previous and next record numbers that can each be written
 * once after insertion. Every member that touches the hash or the list locks on the same DataMutex
 * object, so the hash, the list ends and the count change together.
 */
using System;
using System.Collections;
using System.Threading;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class DecodedPacketCache : IDisposable
    {
        /// <summary>
        /// This is the object that every member's lock statement synchronizes on, and Dispose
        /// closes it.
        /// </summary>
        private Mutex DataMutex;
        /// <summary>
        /// Maps each key to its ListEntry, or to null when a null value was set, so a key can be
        /// present without being in the linked list.
        /// </summary>
        private Hashtable PacketHash;
        private class ListEntry
        {
            public ListEntry Previous;
            public ListEntry Next;
            /// <summary>
            /// Record numbers start as int.MinValue, meaning unset, and the setters below write
            /// each one only while it is still unset.
            /// </summary>
            public int PreviousRecord;
            public int NextRecord;
            public DecodedPacket Data;
            public int Key;
        };
        /// <summary>
        /// Top is the most recently used entry and Bottom the least; both are null when the list is
        /// empty.
        /// </summary>
        private ListEntry Top;
        private ListEntry Bottom;

        /// <summary>
        /// When true, inserting past 1000 listed entries evicts Bottom; when false, the list grows
        /// without a limit.
        /// </summary>
        private bool autoDelete;
        public  bool AutoDelete   
        {
            get { return autoDelete; }
            set { autoDelete = value; }
        }  



        /// <summary>
        /// Counts entries in the linked list; unlike Count, it leaves out keys stored with a null
        /// value.
        /// </summary>
        private int pCount = 0;

        public	DecodedPacketCache()
        {
            autoDelete = true;
            PacketHash = new Hashtable();
            Top = null;
            Bottom = null;
            DataMutex = new Mutex();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }		

        protected virtual void Dispose(bool disposing) 
        {
            // Clearing the hash and closing the mutex happen only on the explicit Dispose path.
            if(disposing)
            {
                if(PacketHash != null)
                {
                    PacketHash.Clear();
                    PacketHash = null;
                }
                if(DataMutex != null)
                    DataMutex.Close();
                DataMutex = null;
            }
        }

        public bool Contains(int key)
        {
            lock(DataMutex)
            {
                return PacketHash.ContainsKey(key);
            }
        }

        public DecodedPacket this[int key]
        {
            get
            {
                lock(DataMutex)
                {
                    // A key stored with a null value is found in the hash but returns null, just
                    // like a missing key.
                    if(PacketHash.ContainsKey(key) && PacketHash[key] != null)
                    {
                        ListEntry oldTop = Top;
                        ListEntry e = (ListEntry) PacketHash[key];
                        // Top is set before the unlink, so the comparison below skips all
                        // relinking when the entry was already at Top.
                        Top = e;
                        if (Top != oldTop)
                        {
                            // Since e is Bottom but not Top, the list has at least two entries, so
                            // e.Previous is not null here.
                            if (e == Bottom)
                            {
                                Bottom = Bottom.Previous;
                                Bottom.Next = null;
                                if(Bottom.Previous == null) Bottom.Previous = e;
                                e.Next = oldTop;
                                e.Previous = null;
                                oldTop.Previous = e;
                            }
                            else
                            {
                                // A middle entry is spliced out by joining its neighbours, then
                                // put in front of the old Top.
                                if(e.Previous != null)
                                    e.Previous.Next = e.Next;
                                if(e.Next != null)
                                    e.Next.Previous = e.Previous;
                                e.Previous = null;
                                e.Next = oldTop;
                                if(oldTop != null)oldTop.Previous = e;
                                if(Bottom == null) Bottom = e;
                            }
                        }

                        return e.Data;
                    }
                    return null;
                }
            }		
            set
            {
                lock(DataMutex)
                {
                    ListEntry e;			
                    // A held key's entry is unlinked first, so the key is set anew at Top, or to
                    // null with no entry left in the list.
                    if(PacketHash[key] != null)
                        Remove(key);
                    // A null value leaves the key mapped to null; such a key counts in Count and
                    // Keys but not in pCount, and it is never evicted.
                    if(value != null)
                    {
                        // Eviction reuses the Bottom entry object for the new key. Example: with
                        // pCount at 1001, Bottom is unlinked and dropped from the hash, pCount
                        // falls to 1000 and returns to 1001 after insertion, so the list holds at
                        // most 1001 entries.
                        if(pCount > 1000 && autoDelete)
                        {
                            try
                            {
                                e = Bottom;

                                Bottom = e.Previous;
                                if(Bottom != null)
                                    Bottom.Next = null;
                                PacketHash.Remove(e.Key);

                                pCount--;
                            }
                            catch(Exception)
                            {
                                throw;
                            }
                        }
                        else
                            e = new ListEntry();

                        // Every field is reset, so a reused entry keeps no links or record numbers
                        // from the evicted key.
                        e.Key = key;
                        e.Data = value;
                        e.Previous = null;
                        e.Next = Top;
                        e.NextRecord = int.MinValue;
                        e.PreviousRecord = int.MinValue;

                        // The entry is linked at the head; on an empty list it becomes both Top
                        // and Bottom.
                        if (Top != null) Top.Previous = e;
                        if (Bottom == null) Bottom = e;
                        Top = e;
                        PacketHash[key] = Top;
                        pCount++;
                    }
                    else
                        PacketHash[key] = null;
                }
            }
        }

        public void Clear()
        {
            lock(DataMutex)
            {
                // Dropping the hash and both list ends leaves the old entries unreachable, and
                // pCount restarts at zero.
                PacketHash.Clear();
                Top = null;
                Bottom = null;
                pCount = 0;
            }
        }

        public int Count
        {
            get
            {
                lock(DataMutex)
                {
                    // Includes keys stored with a null value, so it can exceed pCount.
                    return PacketHash.Count;
                }
            }
        }

        public int GetPreviousRecord(int key)
        {
            lock(DataMutex)
            {
                ListEntry e = (ListEntry) PacketHash[key];
                // int.MinValue is returned both for a missing or null-valued key and for an entry
                // whose previous record was never set.
                if (e == null) return int.MinValue;
                return e.PreviousRecord;
            }
        }

        public void SetPreviousRecord(int key, int prev)
        {
            lock(DataMutex)
            {
                ListEntry e = (ListEntry) PacketHash[key];
                // Write-once: a later call for the same entry is ignored until the key is set
                // again, which creates or resets its entry.
                if (e != null && e.PreviousRecord == int.MinValue)
                    e.PreviousRecord = prev;
            }
        }

        public int GetNextRecord(int key)
        {
            lock(DataMutex)
            {
                ListEntry e = (ListEntry) PacketHash[key];
                if (e == null) return int.MinValue;
                return e.NextRecord;
            }
        }

        public void SetNextRecord(int key, int next)
        {
            lock(DataMutex)
            {
                ListEntry e = (ListEntry) PacketHash[key];
                // The same write-once rule as SetPreviousRecord applies to the next record.
                if (e != null && e.NextRecord == int.MinValue)
                    e.NextRecord = next;
            }
        }

        public void Remove(int key)
        {
            lock(DataMutex)
            {
                ListEntry e = (ListEntry) PacketHash[key];
                // A missing key, or one stored with a null value, has no entry to unlink.
                if(e == null)
                {
                    PacketHash.Remove(key);
                    return;
                }
                if(e.Previous != null)
                    e.Previous.Next = e.Next;
                if(e.Next != null)
                    e.Next.Previous = e.Previous;

                // Moving the ends inward keeps Top and Bottom valid; removing the only entry
                // leaves both null.
                if(Top == e) Top = e.Next;
                if(Bottom == e) Bottom = e.Previous;

                pCount--;
                PacketHash.Remove(key);					
            }
        }

        public ICollection Keys
        {
            get
            {
                // A copy taken under the lock, so entries set or dropped meanwhile do not break
                // its enumeration.
                lock(DataMutex)
                {
                    return new ArrayList(PacketHash.Keys);
                }
            }
        }
    }
}
