/*
 * TreeRow holds one row of a packet tree: the source, handle, record number, port, nesting level,
 * timestamps, expansion state and payload of a decoded packet. NewTreeRow fills a row from a
 * DecodedPacket, while Copy, the copy constructor, ShallowAssignment and PolymorphicClone copy
 * field values so that the Data reference is shared rather than duplicated. Numeric fields that
 * were never set hold MinValue, and IsEmpty treats a row without Data or SourceID as empty.
 */
#region Using directives

using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

#endregion

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
   public class TreeRow
   {
      private SourceID m_sourceId;
      private int m_sourceHandle;
      private int m_recordNumber;
      private int m_port;
      private int m_level;
      private long m_timeStamp;
      private object m_data;
      private bool m_expanded;
      private long m_prevTimeStamp;
 
      /// <summary>
      /// Sets every number to its MinValue marker and leaves m_sourceId at its default null, so
      /// IsEmpty reports true for a new row.
      /// </summary>
      public TreeRow()
      {
         m_data = null;
         m_sourceHandle = int.MinValue;
         m_recordNumber = int.MinValue;
         m_port = int.MinValue;
         m_level = int.MinValue;
         m_timeStamp = long.MinValue;
         m_prevTimeStamp = long.MinValue;
         m_expanded = false;
      }

      public SourceID SourceID
      {
         get { return m_sourceId; }
         set { m_sourceId = value; }
      }

      public int SourceHandle
      {
         get { return m_sourceHandle; }
         set { m_sourceHandle = value; }
      }

      public int RecordNumber
      {
         get { return m_recordNumber; }
         set { m_recordNumber = value; }
      }

      public int Port
      {
         get { return m_port; }
         set { m_port = value; }
      }

      public int Level
      {
         get { return m_level; }
         set { m_level = value; }
      }

      public long TimeStamp
      {
         get { return m_timeStamp; }
         set { m_timeStamp = value; }
      }

      public long PrevTimeStamp
      {
         get { return m_prevTimeStamp; }
         set { m_prevTimeStamp = value; }
      }

      public object Data
      {
         get { return m_data; }
         set { m_data = value; }
      }

      public bool Expanded
      {
         get { return m_expanded; }
         set { m_expanded = value; }
      }

      public TreeRow(TreeRow rhs) 
      {
         Copy(rhs);
      } 

      /// <summary>
      /// Copies field by field, so both rows end up pointing at the same Data object; rhs must not
      /// be null.
      /// </summary>
      public void Copy(TreeRow rhs)
      {
         m_sourceId = rhs.m_sourceId;
         m_sourceHandle = rhs.m_sourceHandle;      
         m_recordNumber = rhs.m_recordNumber;             
         m_port = rhs.m_port;    
         m_level = rhs.m_level;  
         m_timeStamp = rhs.m_timeStamp;       
         m_data = rhs.m_data; 
         m_expanded = rhs.m_expanded;
         m_prevTimeStamp = rhs.m_prevTimeStamp;
      }

      /// <summary>
      /// Acts on lhs, not on this; the object casts force a reference comparison, so copying a row
      /// onto itself does nothing.
      /// </summary>
      public void ShallowAssignment(TreeRow lhs, TreeRow rhs)
      {      
         if ( (object)lhs != (object)rhs )
         {
            lhs.Copy(rhs);
         }
      }

      /// <summary>
      /// With false, the clone is a blank row with MinValue markers, not a copy of this row.
      /// </summary>
      public TreeRow PolymorphicClone(bool bCopyModelData)
      {
         return (bCopyModelData ? new TreeRow(this) : new TreeRow());
      }

      /// <summary>
      /// Puts the row back into the same state the default constructor gives.
      /// </summary>
      public void Reset()
      {
         m_data = null;
         m_sourceId = null;
         m_sourceHandle = int.MinValue;
         m_recordNumber = int.MinValue;
         m_port = int.MinValue;
         m_level = int.MinValue;
         m_timeStamp = long.MinValue;
         m_prevTimeStamp = long.MinValue;
         m_expanded = false;
      }

      /// <summary>
      /// Always null, so a row never reports child rows.
      /// </summary>
      public object Childs { get { return null; } }

      public bool IsEmpty()
      {
         // A row with a SourceID but null Data, or the other way round, still counts as empty.
         return ((null == Data) || (null == SourceID));
      }

      /// <summary>
      /// Handle, record number, port and timestamp come from decodedPacket, which must not be null,
      /// while level, expansion and the previous timestamp come from the caller.
      /// </summary>
      public static TreeRow NewTreeRow(
         SourceID sourceID,
         DecodedPacket decodedPacket, 
         int transactionLevel,
         bool expanded,
         long prevPacketTimeStamp)
      {
         TreeRow newTreeRow = new TreeRow();
         newTreeRow.Data = decodedPacket;
         newTreeRow.SourceID = sourceID;
         newTreeRow.SourceHandle = decodedPacket.SourceHandle;      
         newTreeRow.RecordNumber = decodedPacket.PacketNr;             
         newTreeRow.Port = decodedPacket.Port;    
         newTreeRow.TimeStamp = decodedPacket.Timestamp;    
         newTreeRow.Level = transactionLevel;  
         newTreeRow.Expanded = expanded;
         newTreeRow.PrevTimeStamp = prevPacketTimeStamp;
         return newTreeRow;
      }
   } // TreeRow
} // namespace
