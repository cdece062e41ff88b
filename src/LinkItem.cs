/*
 * Node used by DataCache: Next and Previous link siblings in one list, Parent points to a child's
 * owning node, ChildRecords holds that node's children, and Expanded is the flag that record
 * navigation follows.
 */
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using System;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    public class LinkItem
    {
        public LinkItem Next;
        public LinkItem Previous;
        public Object Item;
        public LinkItem Parent;
        public LinkItem Child;
        public bool Expanded;
        public int TransactionLevel;
        public DoubleLinkedList ChildRecords;

        public LinkItem(LinkItem next, LinkItem previous, Object item)
        {
            this.Next = next;
            this.Previous = previous;
            this.Item = item;
        }

        /// <summary>
        /// Shows the packet number, so a non-null Item must be a DecodedPacket.
        /// </summary>
        public override String ToString()
        {
            if (Item != null)
            {
                DecodedPacket packet = (DecodedPacket)this.Item;
                return packet.PacketNr.ToString();
            }
            return "null";
        }
    }
}
