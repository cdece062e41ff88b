using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using AgtAnalyzerLib;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses
{
	/// <summary>
	/// The viewer's record source. It reads the records of the viewer's active data sources from the analyzer
	/// and decodes them with the viewer's protocol plug-in: the first byte of an analyzer record is its channel
	/// (the packet's Port), the rest is the packet. Viewer level L is analyzer level (viewer transaction level - L),
	/// so the viewer's rows are the analyzer's level 0 and a record's children are the records of the next
	/// analyzer level down that name it as parent. Rows run in the order of time, source handle and record
	/// number. While a filter sequence is set (and not cancelled) the rows are the records it matches.
	/// A sequence matches a record when every "Field=Value" term of its text (terms split by ';' or line
	/// breaks) equals that field's Value or ValueDescription; words without '=' set no condition, so
	/// "Anything" matches every record. A scroll value is the number of rows before a time.
	/// </summary>
	public class ProtocolWrapper : IHost
	{
		// One analyzer record entry; Packet is its decoding, made once.
		private class Rec
		{
			public int Src, Nr, Parent;
			public long Time;
			public byte[] Bytes;
			public DecodedPacket Packet;

			// The order of rows; with a source or record of -1 the anchor is the time alone.
			public int Compare(long time, int src, int nr)
			{
				int c = Time.CompareTo(time);
				if (c != 0 || src == -1 || nr == -1)
					return c;
				c = Src.CompareTo(src);
				return c != 0 ? c : Nr.CompareTo(nr);
			}
		}

		private class RecOrder : IComparer
		{
			public int Compare(object x, object y)
			{
				Rec b = (Rec)y;
				return ((Rec)x).Compare(b.Time, b.Src, b.Nr);
			}
		}

		private CagViewerModel m_Viewer;
		private IAnalyzerProtocol m_Protocol;
		private int m_FilterHandle = 0;
		private bool m_FilterCancelled = false;
		private bool m_HandleFilterEvents = true;
		private int m_NumChildren = 0;
		private Hashtable m_TransFields = new Hashtable();

		public ProtocolWrapper(CagViewerModel viewer)
		{
			m_Viewer = viewer;
		}

		/// <summary>
		/// Looks up the viewer's protocol plug-in; call it once the viewer is built.
		/// </summary>
		public void MakeConnections()
		{
			m_Protocol = CagProtocolMgr.GetInstance().GetProtocol(m_Viewer.ProtocolName);
		}

		public void Dispose()
		{
			m_Viewer = null;
			m_Protocol = null;
			m_TransFields.Clear();
		}

		#region filter
		/// <summary>
		/// The sequence handle of the viewer's filter; 0: none.
		/// </summary>
		public int CurrentFilterHandle
		{
			get { return m_FilterHandle; }
			set { m_FilterHandle = value; }
		}

		/// <summary>
		/// A cancelled filter leaves the rows unfiltered until the next CheckFilter.
		/// </summary>
		public bool FilterCancelled
		{
			get { return m_FilterCancelled; }
			set { m_FilterCancelled = value; }
		}

		/// <summary>
		/// While false, CheckFilter is ignored.
		/// </summary>
		public bool HandleFilterEvents
		{
			get { return m_HandleFilterEvents; }
			set { m_HandleFilterEvents = value; }
		}

		/// <summary>
		/// Filters every row with the sequence from now on (through the viewer, which takes its text).
		/// </summary>
		public void CheckFilter(int filterHandle)
		{
			if (!m_HandleFilterEvents)
				return;
			m_FilterCancelled = false;
			m_Viewer.CurrentFilterHandle = filterHandle;
		}

		/// <summary>
		/// Searches the rows of the given sources from the start (included) forward, or backward when Backwards is
		/// not 0, for records the sequence matches. List gets one result when any is found: the first match's
		/// record number, source, time and channel, with the number of matches as its 32 bits (big endian).
		/// The rows hold every channel, so chnlArray is not used.
		/// </summary>
		public void SearchRecords(Array srcArray, Array chnlArray, long timestamp, int StartSrc, int StartSrcRecord, int Backwards, int SearchHandle, ref ArrayList List)
		{
			string sequence = SequenceText(SearchHandle);
			ArrayList recs = Rows(srcArray, m_Viewer.ViewerTransactionLevel);
			if (Backwards != 0)
				recs.Reverse();
			int count = 0;
			Rec first = null;
			foreach (Rec r in recs)
			{
				int c = r.Compare(timestamp, StartSrc, StartSrcRecord);
				if ((Backwards != 0 ? c <= 0 : c >= 0) && Matches(Decode(r), sequence))
				{
					count++;
					if (first == null)
						first = r;
				}
			}
			List.Clear();
			if (first != null)
			{
				DecodedPacket result = new DecodedPacket();
				result.PacketNr = first.Nr;
				result.SourceHandle = first.Src;
				result.Timestamp = first.Time;
				result.Port = first.Packet.Port;
				result.Protocol = m_Protocol;
				result.Length = 32;
				result.BitStream = new byte[32];
				for (int i = 0; i < 32; i++)
					result.BitStream[i] = (byte)((count >> (31 - i)) & 1);
				List.Add(result);
			}
		}

		private static string SequenceText(int sequenceHandle)
		{
			return ((IAgtSequence)CreateCOMObjects.GetSequence()).GetSequence(sequenceHandle);
		}

		private static bool Matches(DecodedPacket dp, string sequence)
		{
			foreach (string term in sequence.Split(';', '\n'))
			{
				int eq = term.IndexOf('=');
				if (eq < 0)
					continue;
				string value = term.Substring(eq + 1).Trim();
				DataTransport field = dp.GetField(dp.IDforField(term.Substring(0, eq).Trim()));
				if (field == null || (field.Value != value && field.ValueDescription != value))
					return false;
			}
			return true;
		}
		#endregion

		#region rows
		/// <summary>
		/// Source handle of the first row, -1 when there is none.
		/// </summary>
		public int StartSourceHandle
		{
			get
			{
				SourceID id = StartSourceID;
				return id == null ? -1 : id.SourceHandle;
			}
		}

		/// <summary>
		/// The first row, null when there is none.
		/// </summary>
		public SourceID StartSourceID
		{
			get { return RowID(true); }
		}

		public SourceID EndSourceID
		{
			get { return RowID(false); }
		}

		/// <summary>
		/// Time of the first row, long.MinValue when there is none.
		/// </summary>
		public long StartTime
		{
			get { return RowTime(true); }
		}

		public long EndTime
		{
			get { return RowTime(false); }
		}

		private SourceID RowID(bool first)
		{
			int level = m_Viewer.ViewerTransactionLevel;
			ArrayList rows = Rows(ActiveSources(), level);
			if (rows.Count == 0)
				return null;
			Rec r = (Rec)rows[first ? 0 : rows.Count - 1];
			return new SourceID(r.Nr, -1, r.Src, level);
		}

		private long RowTime(bool first)
		{
			ArrayList rows = Rows(ActiveSources(), m_Viewer.ViewerTransactionLevel);
			return rows.Count == 0 ? long.MinValue : ((Rec)rows[first ? 0 : rows.Count - 1]).Time;
		}

		public int ConvertTimeToScrollValue(long time)
		{
			int value = 0;
			foreach (Rec r in Rows(ActiveSources(), m_Viewer.ViewerTransactionLevel))
				if (r.Time < time)
					value++;
			return value;
		}

		/// <summary>
		/// Time of the row at that position (clamped to the rows), long.MinValue when there is none.
		/// </summary>
		public long ConvertScrollValueToTime(int value)
		{
			ArrayList rows = Rows(ActiveSources(), m_Viewer.ViewerTransactionLevel);
			if (rows.Count == 0)
				return long.MinValue;
			return ((Rec)rows[Math.Max(0, Math.Min(value, rows.Count - 1))]).Time;
		}

		public long GetRootNumRecords()
		{
			return Rows(ActiveSources(), m_Viewer.ViewerTransactionLevel).Count;
		}

		public bool GetRecords(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, int nLevel,
			int nReqSize, bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			return Fetch(list, nTime, StartSourceHandle, StartChannel, nLevel, 0, true, nReqSize);
		}

		public bool GetForwardRecords(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, bool bInclude,
			int nLevel, int nReqSize, bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			return Fetch(list, nTime, StartSourceHandle, StartChannel, nLevel, 1, bInclude, nReqSize);
		}

		public bool GetBackwardRecords(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, bool bInclude,
			int nLevel, int nReqSize, bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			return Fetch(list, nTime, StartSourceHandle, StartChannel, nLevel, -1, bInclude, nReqSize);
		}

		public bool GetForwardRecord(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, int nLevel,
			bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			return Fetch(list, nTime, StartSourceHandle, StartChannel, nLevel, 1, true, 1);
		}

		public bool GetBackwardRecord(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, int nLevel,
			bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			return Fetch(list, nTime, StartSourceHandle, StartChannel, nLevel, -1, true, 1);
		}

		/// <summary>
		/// Fills list, in row order, with up to count rows from the anchor on (direction 1), up to count rows before
		/// it (-1), or count rows on each side of it (0; the anchor starts the second half). include says whether
		/// the anchor's own row counts as being at the anchor. False when the analyzer refuses.
		/// </summary>
		private bool Fetch(ArrayList list, long nTime, int src, int nr, int nLevel, int direction, bool include, int count)
		{
			list.Clear();
			try
			{
				ArrayList rows = Rows(ActiveSources(), nLevel);
				int before = 0, upTo = 0;
				// An anchor record that is not at the time (a thumb move keeps the old row's) anchors on the time alone.
				if (Array.TrueForAll(rows.ToArray(), r => ((Rec)r).Src != src || ((Rec)r).Nr != nr || ((Rec)r).Time != nTime))
					src = -1;
				foreach (Rec r in rows)
				{
					int c = r.Compare(nTime, src, nr);
					if (c < 0)
						before++;
					if (c <= 0)
						upTo++;
				}
				long lo, hi;
				if (direction > 0)
				{
					lo = include ? before : upTo;
					hi = lo + count;
				}
				else if (direction < 0)
				{
					hi = include ? upTo : before;
					lo = hi - count;
				}
				else
				{
					lo = before - (long)count;
					hi = before + (long)count;
				}
				for (long i = Math.Max(lo, 0); i < Math.Min(hi, rows.Count); i++)
					list.Add(Decode((Rec)rows[(int)i]));
				return true;
			}
			catch (COMException)
			{
				return false;
			}
		}

		/// <summary>
		/// The one record, unfiltered; an empty list when the level has no such record.
		/// </summary>
		public bool GetOneRecord(int sourceHandle, int recordNumber, ref ArrayList list, int nLevel, bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			list.Clear();
			try
			{
				Rec r = One(sourceHandle, recordNumber, AnalyzerLevel(nLevel));
				if (r != null)
					list.Add(Decode(r));
				return true;
			}
			catch (COMException)
			{
				return false;
			}
		}

		/// <summary>
		/// transInfoList gets the record (on viewer level 0) and each enclosing record up to transLevel. With a
		/// record missing on the way the list holds those found, and the result is false only when
		/// failOnIncompleteData.
		/// </summary>
		public bool GetTransInfo(int srcSourceHandle, int srcRecordNumber, int transLevel, bool failOnIncompleteData, ref ArrayList transInfoList)
		{
			transInfoList = new ArrayList();
			try
			{
				int nr = srcRecordNumber;
				for (int level = 0; level <= transLevel; level++)
				{
					Rec r = One(srcSourceHandle, nr, AnalyzerLevel(level));
					if (r == null)
						return !failOnIncompleteData;
					transInfoList.Add(new TransInfo(r.Src, r.Nr, r.Time, level));
					nr = r.Parent;
				}
				return true;
			}
			catch (COMException)
			{
				return false;
			}
		}
		#endregion

		#region children
		/// <summary>
		/// The first nReqSize children of the record (on level nLevel + 1), unfiltered.
		/// </summary>
		public bool GetChildForwardRecords(int StartSourceHandle, int nRecordNum, ref ArrayList list, int nLevel, int nReqSize,
			bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			return Children(list, StartSourceHandle, nRecordNum, nLevel, nReqSize, true);
		}

		/// <summary>
		/// The last nReqSize children of the record, in row order.
		/// </summary>
		public bool GetChildBackwardRecords(int StartSourceHandle, int nRecordNum, ref ArrayList list, int nLevel, int nReqSize,
			bool doSetTransField, int transFieldsUpper, int transFieldsLower)
		{
			return Children(list, StartSourceHandle, nRecordNum, nLevel, nReqSize, false);
		}

		/// <summary>
		/// The number of children of the record named in the last child fetch.
		/// </summary>
		public int GetNumChildren()
		{
			return m_NumChildren;
		}

		private bool Children(ArrayList list, int src, int parent, int nLevel, int count, bool first)
		{
			list.Clear();
			try
			{
				ArrayList children = Request(src, 0, AnalyzerLevel(nLevel), int.MaxValue, parent, 0);
				m_NumChildren = children.Count;
				for (int i = first ? 0 : Math.Max(0, children.Count - count); i < children.Count && list.Count < count; i++)
					list.Add(Decode((Rec)children[i]));
				return true;
			}
			catch (COMException)
			{
				return false;
			}
		}
		#endregion

		#region analyzer records
		private int AnalyzerLevel(int nLevel)
		{
			return m_Viewer.ViewerTransactionLevel - nLevel;
		}

		private Array ActiveSources()
		{
			return m_Viewer.ChannelSelectionModel.GetActiveDataSourceArray();
		}

		// The records of a viewer level of the sources in row order, with the filter applied.
		private ArrayList Rows(Array sources, int nLevel)
		{
			ArrayList rows = new ArrayList();
			foreach (int src in sources)
				rows.AddRange(Request(src, 0, AnalyzerLevel(nLevel), int.MaxValue, -1, 0));
			rows.Sort(new RecOrder());
			if (m_FilterHandle == 0 || m_FilterCancelled)
				return rows;
			string sequence = SequenceText(m_FilterHandle);
			ArrayList matches = new ArrayList();
			foreach (Rec r in rows)
				if (Matches(Decode(r), sequence))
					matches.Add(r);
			return matches;
		}

		private Rec One(int src, int nr, int level)
		{
			ArrayList found = Request(src, nr, level, 1, -1, 0);
			return found.Count > 0 && ((Rec)found[0]).Nr == nr ? (Rec)found[0] : null;
		}

		// The records of one request; the entry layout is that of the analyzer's GetRecordSetDataEx.
		private ArrayList Request(int src, int start, int level, int count, int parent, int direction)
		{
			IAgtRecordSetList recordSetList = (IAgtRecordSetList)CreateCOMObjects.GetRecordSetList();
			int requestID = ((IAgtAnalyzerSource2)CreateCOMObjects.GetAnalyzerSource()).RequestRecordsByRange(src, start, level, count, parent, direction);
			Array requestIDs = new int[] { requestID };
			recordSetList.WaitForRecordSets(1, ref requestIDs);
			int handle = 0, hasPayload = 0, hasMessage = 0, numPayload = 0, numMessage = 0, hasFlags = 0, numFlags = 0;
			Array messageBytes = null, offsets = null, flags = null;
			recordSetList.GetHandleByRequestID(requestID, ref handle);
			((IAgtRecordSet)CreateCOMObjects.GetRecordSet()).GetRecordSetDataEx(handle, ref hasPayload, ref hasMessage, ref numPayload, ref numMessage, ref messageBytes, ref hasFlags, ref offsets, ref numFlags, ref flags);
			recordSetList.Remove(handle);

			byte[] data = messageBytes as byte[];
			ArrayList recs = new ArrayList();
			for (int at = 0; at < numMessage; at += BitConverter.ToInt32(data, at))
			{
				Rec r = new Rec();
				r.Nr = BitConverter.ToInt32(data, at + 4);
				r.Time = ((long)BitConverter.ToInt32(data, at + 8) << 32) | BitConverter.ToUInt32(data, at + 12);
				r.Parent = BitConverter.ToInt32(data, at + 24);
				r.Src = BitConverter.ToInt32(data, at + 32);
				r.Bytes = new byte[BitConverter.ToInt32(data, at + 36)];
				Array.Copy(data, at + 40, r.Bytes, 0, r.Bytes.Length);
				recs.Add(r);
			}
			return recs;
		}

		private DecodedPacket Decode(Rec r)
		{
			if (r.Packet == null)
			{
				byte[] packet = new byte[Math.Max(0, r.Bytes.Length - 1)];
				Array.Copy(r.Bytes, r.Bytes.Length - packet.Length, packet, 0, packet.Length);
				m_Protocol.ProcessPacket(packet, null, r.Bytes.Length > 0 ? r.Bytes[0] : (byte)0, r.Time, 0, r.Nr, 1, "", true, null);
				r.Packet = m_Protocol.GetDecodedPacket();
				r.Packet.SourceHandle = r.Src;
			}
			return r.Packet;
		}
		#endregion

		#region ports, fields and colours
		private CagPortCollectionModel Ports
		{
			get { return CagApplicationMgr.GetInstance().ApplicationModel.PortCollectionModel; }
		}

		/// <summary>
		/// Module type of the first port of the viewer's protocol; MODULE_TYPE_INVALID when there is none.
		/// </summary>
		public EAgtModuleType ModuleType
		{
			get
			{
				ArrayList ports = Ports.GetPortModelsByProtocol(m_Viewer.ProtocolName);
				return ports.Count > 0 ? ((CagPortModel)ports[0]).ModuleType : EAgtModuleType.MODULE_TYPE_INVALID;
			}
		}

		public string GetChannelName(int sourceHandle, int port)
		{
			return Ports.GetPortModel(sourceHandle).GetChannelName(port);
		}

		/// <summary>
		/// A field of the packet overhead, from the hardware plug-in.
		/// </summary>
		public string GetFieldVal(string overhead, string fieldName)
		{
			return CagPluginMgr.GetInstance().GetPlugin(ModuleType.ToString()).GetFieldValue(overhead, fieldName);
		}

		/// <summary>
		/// The masks the viewer chose for a source and level; the analyzer takes none, so they are only kept.
		/// </summary>
		public void SetTransactionFields(int sourceHandle, int transLevel, int transFieldsUpper, int transFieldsLower, bool raiseUpdateEvent)
		{
			m_TransFields[sourceHandle + "/" + transLevel] = new int[] { transFieldsUpper, transFieldsLower };
		}

		private string ChannelString(int sourceHandle, int port)
		{
			return Ports.GetPortModel(sourceHandle).GetDefaultChannelString(port);
		}

		private CagPacketColorModel PacketColors
		{
			get { return m_Viewer.PacketColorCollectionModel.GetPacketColorModel(m_Viewer.ProtocolName); }
		}

		/// <summary>
		/// By packet type, by channel (ChannelColorModel) or white, as the viewer's packet colours say.
		/// </summary>
		public Color GetBackgroundColor(int sourceHandle, int port, byte packetType)
		{
			CagPacketColorModel colors = PacketColors;
			if (colors.BackgroundColorType == CagPacketColorModel.BackgroundColorTypes.ColorByField)
				return colors.GetColor(packetType);
			if (colors.BackgroundColorType == CagPacketColorModel.BackgroundColorTypes.ColorByChannel)
				return m_Viewer.ChannelColorModel.GetChannelColor(ChannelString(sourceHandle, port));
			return Color.White;
		}

		/// <summary>
		/// By packet type, by channel (ChannelColorModelFG), black or white against the background, or black.
		/// </summary>
		public Color GetForeGroundColor(int sourceHandle, int port, byte packetType)
		{
			CagPacketColorModel colors = PacketColors;
			switch (colors.ForegroundColorType)
			{
				case CagPacketColorModel.ForegroundColorTypes.ColorByField:
					return colors.GetColor(packetType);
				case CagPacketColorModel.ForegroundColorTypes.ColorByChannel:
					return m_Viewer.ChannelColorModelFG.GetChannelColor(ChannelString(sourceHandle, port));
				case CagPacketColorModel.ForegroundColorTypes.ColorByContrast:
					return GetBackgroundColor(sourceHandle, port, packetType).GetBrightness() < 0.5 ? Color.White : Color.Black;
				default:
					return Color.Black;
			}
		}
		#endregion
	}
}
