using System;
using System.Collections;
using System.Collections.Specialized;

using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// A data source is both the list the tree binds to and the scroll cache that decides which
	/// records that list holds.
	/// </summary>
	public interface IDataSource: IList, IDataCache
	{
		/** 
		get the Previous sourceID corresponding to a record  for the localization
		@parm smallest unit SourceID of Transaction Level L0
		**/
		SourceID GetPreviousSourceID(SourceID sourceID);

		/// <summary>
		/// Get/set Expanded Row Array
		/// </summary>
		ArrayList ExpandedRows
		{
			get; set; 
		}

		/// <summary>
		/// scroll the record to the user-specified byte location, return the new position of the record
		/// </summary>
		/// <param name="srcHandle">the source handle of the packet, which the user want to scroll</param>
		/// <param name="recNum">the record no of the packet, which the user want to scroll</param>
		/// <param name="nNewVal">new value (thumb position of the scroll bar or the order of the specified record among all records from root)</param> 
		/// <param name="maxVisible">maximum number of rows that can be displayed on the screen</param>
		/// <param name="displacement">the new position of the scrollbar after the interparagram scroll</param>
		/// <returns>false = failure, true = success</returns>
		bool ScrollToLocation(int srcHandle, int recNum, ref int nNewVal, int maxVisible, int displacement, ref SourceID sourceId);

		/// <summary>
		/// scroll the record to the user-specified time, return the new position of the record
		/// </summary>
		/// <param name="nTime">the time of the packet, which the user want to scroll</param>
		/// <param name="nNewVal">new value (thumb position of the scroll bar or the order of the specified record among all records from root)</param> 
		/// <param name="maxVisible">maximum number of rows that can be displayed on the screen</param>
		/// <param name="displacement">the new position of the scrollbar after the interparagram scroll</param>
		/// <param name="sourceId">the source id of the time (nTime) if it exists, else the following record </param>
		/// <returns>false = failure, true = success</returns>
		bool ScrollToTime(long nTime, ref int nNewVal, int maxVisible, int displacement, ref SourceID sourceId);

		/// <summary>
		/// scroll the record to the user-specified time, return the new position of the record
		/// </summary>
		/// <param name="nTime">the time of the packet, which the user want to scroll</param>
		/// <param name="nNewVal">new value (thumb position of the scroll bar or the order of the specified record among all records from root)</param> 
		/// <param name="maxVisible">maximum number of rows that can be displayed on the screen</param>
		/// <param name="displacement">the new position of the scrollbar after the interparagram scroll</param>
		/// <param name="sourceId">the source id of the time (nTime) if it exists, else the following record </param>
		/// <returns>false = failure, true = success</returns>
		bool ScrollToTime(long nTime, int SourceHandle, int RecordNumber, ref int nNewVal, int maxVisible, int displacement, ref SourceID sourceId);

		/// <summary>
		/// expands the packet specifed with the given maximum number of visible rows
		/// </summary>
		bool RespositionPacket(SourceID sourceID, ref int nNewValue, int displacement, ref SourceID newSourceID, int maxVisible);

		/// <summary>
		/// Colours come back through the ref arguments, so callers pass in their defaults and keep
		/// them where the source leaves them unchanged.
		/// </summary>
		void GetColor(DecodedPacket dp, ref System.Drawing.Color backColor, ref System.Drawing.Color foreColor);

		/// <summary>
		/// Insert a packet to the IList interface
		/// </summary>
		/// <param name="sourceId">
		/// Source id of raw packet to add to the cache.
		/// </param>
		void Insert(SourceID sourceId);

		/** 
		Get the packet data for the given packet and a field from that packet.
		Has the same function of IDataSource.GetData()
		**/
		string GetData(int level, TreeRow treeRow, int nColIndex, ref System.Drawing.Color backColor, ref System.Drawing.Color foreColor, ref string errorString);

		/// <summary>
		/// Change Level 0 DecodedPacket to Level 3 Decode Packet, and return DecodedPacket interface
		/// </summary>
		object GetData(SourceID sourceID);

		/// <summary>
		/// Level and RowIndex select which decoded level of the record to expand and where its
		/// children sit in the view.
		/// </summary>
		IList GetChildren(SourceID sourceID, int Level, int RowIndex);

		/// <summary>
		///  Reposition the packet at the beginning of the window
		///  After scrollGoto or scrollIntoView method the packet's sourceid may not be located at
		///  the start of the windows alwasy, sow we need GetFocusedSourceID and reposition
		///  method in place of calling GetData within the GetPacket in the packetTreeControl.BeginUpdate
		/// </summary>
		/// <returns>true/false on whether sourceid got properly repositioned retain the current position or not</returns>
		bool ReSetData(ref TreeRow objRow, int nDisplacement);

		/// <summary>
		/// The treeRow argument is typed as object, so the caller passes the row to fill and gets
		/// only success or failure back.
		/// </summary>
		bool GetPrintRowData(SourceID sourceID, object treeRow);

		/// <summary>
		/// SaveState and RestoreState are meant to be used as a pair around operations that move
		/// the cache, with SaveState reporting whether a state was captured.
		/// </summary>
		bool SaveState();
		void RestoreState();

		/// <summary>
		/// The wrapper is settable, so a data source can be pointed at a different protocol decoder
		/// after it is created.
		/// </summary>
		ProtocolWrapper Wrapper
		{
			get;
			set; 
		}

		/// <summary>
		/// Get the firstPacket & lastPacket inside Collection
		/// </summary>
		void GetDisplayedPktsRange(int numVisibleRows, ref ArrayList Start, ref ArrayList End);

		/// <summary>
		/// The top row is the first row in the visible window, the reference point for the
		/// displayed range and for ReSetData.
		/// </summary>
		TreeRow GetTopRow();

		/// <summary>
		/// Export walks records one call at a time; a false return ends the sequence, and each call
		/// fills the column strings and hands back the exported packet.
		/// </summary>
		bool GetNextPacket(ref StringCollection strColumnValues, ref object pktExported);   
	
		bool IsRowVisible(SourceID sourceID, int numOfVisibleRows);

		string ExportToString();

		/// <summary>
		/// The result covers at most numVisibleRows rows starting from the top row.
		/// </summary>
		TreeRow[] GetVisibleRows(int numVisibleRows);

		/// <summary>
		/// given the SourceID for a transaction record collect all TransInfo items for the 
		/// "transactions or records" that make up the "transaction record"
		/// </summary>
		bool GetTransInfo(int srcSourceHandle, int srcRecordNumber, int transLevel, bool failOnIncompleteData, ref ArrayList transInfoList);

		/// <summary>
		/// The return value reports whether the expand or collapse changed anything for that
		/// record.
		/// </summary>
		bool SetExpandedStatus(SourceID sourceID, bool expand);

		/// <summary>
		/// Top-level records are looked up by their level 0 record number and source handle, in
		/// that order of arguments.
		/// </summary>
		DecodedPacket GetTopLevelRecord(int recordNumL0, int sourceHandleL0);

		/// <summary>
		/// Given a decoded packet, retrieve the userdefinedpacketfield and return the field values as a string
		/// for the field specified, "ErrorString" if the field could not be extracted
		/// </summary>
		string ObtainFieldFromDecodedPacket(DecodedPacket dp, CagDecodeField df, long prevTimeStamp, ref string ErrorString);

		int GetChildRowCount(SourceID sourceID);

		/// <summary>
		/// Resetting drops cached rows and sizes the cache to the given window height, so call it
		/// whenever the visible row count changes.
		/// </summary>
		void ResetPacketTreeCache(int maxVisibleRows);

		bool ContainsChildren(SourceID sourceID);
		SourceID LastPacket {get;}
		SourceID GetParentPacket(SourceID sourceID);
		bool LastChildPacket(SourceID sourceID);
		/// <summary>
		/// The reference point moves by delta records, forward or backward depending on
		/// moveForward.
		/// </summary>
		bool MoveRefPoint(int delta, bool moveForward);

		/// <summary>
		/// With fetchAutomatically false the cache is filled only from what it already holds,
		/// without asking the host for more records.
		/// </summary>
		bool PopulateCache(int maxVisibleRows, bool fetchAutomatically);
	}
}
