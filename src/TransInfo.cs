/*
 * Holds one transaction's source handle, record number, timestamp and level. These are set only in
 * the constructor and exposed through read-only properties. IDataSource.GetTransInfo collects
 * these into a list for a transaction record.
 */
namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Holds the information of a Transaction record
	/// </summary>
	public class TransInfo
	{
		private int sourceHandle;
		private int recordNumber;
		private long timeStamp;
		private int level;

		public int SourceHandle
		{
			get {return sourceHandle;}
		}

		public int RecordNumber
		{
			get {return recordNumber;}
		}

		public long TimeStamp
		{
			get {return timeStamp;}
		}

		public int Level
		{
			get {return level;}
		}

		public TransInfo(int sourceHandle, int recordNumber, long timeStamp, int level)
		{
			this.sourceHandle = sourceHandle;
			this.recordNumber = recordNumber;
			this.timeStamp = timeStamp;
			this.level = level;
		}
	}
}
