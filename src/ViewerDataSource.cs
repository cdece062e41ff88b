/*
 * Serves decoded packets to a tree-style viewer by paging records from a protocol wrapper into a
 * collection of data caches, each with a movable reference point. The scroll entry points (home,
 * end, page, line, thumb, time, record) each locate a record through the wrapper. They reuse the
 * active cache when it already holds that record, or else start a new cache seeded with records
 * around it, and then set and shift the reference point. PopulateVirtualTreeCache then rebuilds
 * the shared arrList of TreeRows and the allLevelVisibleRows list of SourceIDs from that point;
 * the indexer, GetData and the focus-movement methods read these lists. When a cache runs out of
 * rows, FetchRecordsAndProcess pulls another batch past its head or tail. ProcessRecordSetData
 * stores each packet and loads children for rows listed in expandedRows.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Agilent.BRARENIA.SPT.Tools;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using System.Drawing;


namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// The IList surface covers only the rows currently on screen: Count and the indexer read
	/// arrList, while Contains asks the active cache whether it holds a given SourceID.
	/// </summary>
	public class ViewerDataSource: IDataSource, IList, IDataCache
	{
		#region Private Variables
		/// <summary>
		/// Rows per screen page; arrList is padded with blank TreeRows up to this count, and it is
		/// also the default forward or backward fetch size.
		/// </summary>
		private const int PAGE_SIZE = 100;
		private const int MAX_NODES = 1000;

		private ProtocolWrapper _wrapper;
		/// <summary>
		/// Visible TreeRows starting at the reference point, padded to PAGE_SIZE; rebuilt by every
		/// PopulateVirtualTreeCache call.
		/// </summary>
		private ArrayList arrList;
		/// <summary>
		/// Scratch buffer shared by the scroll methods, each of which clears it before asking the
		/// wrapper for records.
		/// </summary>
		private ArrayList tmpList;
		private ArrayList saveList;
		/// <summary>
		/// Supplies the timestamp origin used when field values are formatted for display.
		/// </summary>
		private CagApplicationModel appModel;
		
		/// <summary>
		/// SourceIDs of rows the user expanded; the cache collection holds this same list by
		/// reference, and ProcessRecordSetData consults it to load children of newly stored
		/// packets.
		/// </summary>
		private ArrayList expandedRows;
		private CagViewerModel m_ViewerModel;
		protected int EXP_PACKET_LEVEL = 2;

		private bool m_disposed = false;
		

		/// <summary>
		/// Batch size for one-direction fetches (home, end and extending a cache past its head or
		/// tail).
		/// </summary>
		protected int nReqSizeSingleDir = PAGE_SIZE;
		/// <summary>
		/// Batch size requested around a located record when a new cache is seeded in both
		/// directions.
		/// </summary>
		protected int nReqSizeBothDir = 50;

		/// <summary>
		/// Transaction level read from the viewer model at construction; every top-level fetch and
		/// top-level SourceID uses it.
		/// </summary>
		protected int transactionLevel = 0;
		/// <summary>
		/// Focused row; null until a scroll or SetFocusedNode sets it, and reset to null by Clear.
		/// </summary>
		private SourceID focussedNode = null;
		/// <summary>
		/// Position of the focused row's object in arrList, or -1 when it is not among the visible
		/// rows.
		/// </summary>
		private int focussedNodeIndex;

		/// <summary>
		/// Filled by the hardware plugin in the constructor; GetChildren compares the viewer's
		/// level with it to pick how child rows are produced.
		/// </summary>
		private int defaultViewerTransactionLevel = int.MinValue;
		private string defaultViewerModeName = "";

		//this collection caches the rows as they are navigated.
		//when new records are being fetched they are added here.
		private DataCacheCollection cacheCollection;

		/// <summary>
		/// Hold the working state between SaveState and RestoreState; null at other times.
		/// </summary>
		private DataCacheCollection backup_cacheCollection;
		private ArrayList backup_expandedRows;
		/// <summary>
		/// SourceIDs of every visible row, expanded children included, in display order; the focus
		/// moves step through this list.
		/// </summary>
		private ArrayList allLevelVisibleRows;

		#endregion

		#region Constructors and Accessor

		/// <summary>
		/// Builds an empty cache collection bound to expandedRows, takes the transaction level from
		/// the viewer model, and asks the plugin registered for the wrapper's module type for its
		/// default viewer mode name and transaction level.
		/// </summary>
		public ViewerDataSource(ProtocolWrapper wrapper_p, CagViewerModel viewerModel_p)
		{
			expandedRows = new ArrayList();
			cacheCollection = new DataCacheCollection(5, 500, expandedRows);
			Wrapper =  wrapper_p;

			tmpList = new ArrayList();
			arrList = new ArrayList();
			saveList = new ArrayList();
			allLevelVisibleRows = new ArrayList();

			m_ViewerModel = viewerModel_p;
			appModel = CagApplicationMgr.GetInstance().ApplicationModel;

			transactionLevel = m_ViewerModel.ViewerTransactionLevel;

			CagApplicationModel appModel_l = CagApplicationMgr.GetInstance().ApplicationModel;
			appModel_l.PortCollectionModel.GetProtocolSourceHandles(m_ViewerModel.ProtocolName);
			IAnalyzerHardware ah = CagPluginMgr.GetInstance().GetPlugin(Wrapper.ModuleType.ToString());
			m_ViewerModel.UpdateTransactionFields(false);
			// Both out values stay as the plugin sets them; GetChildren relies on
			// defaultViewerTransactionLevel afterwards.
			ah.DefaultViewerProperties(out defaultViewerModeName, out defaultViewerTransactionLevel);
		}

		public ProtocolWrapper Wrapper
		{
			get { return _wrapper;}
			set { _wrapper = value;	}
		}

		public ArrayList ExpandedRows
		{
			get { return expandedRows;}
			set { expandedRows = value;}
		}

		/// <summary>
		/// Starts from the wrapper's end record and, when the active cache holds children for it,
		/// descends to the last node beneath it, so an expanded final record yields its last child
		/// rather than itself.
		/// </summary>
		public SourceID LastPacket
		{
			get
			{
				SourceID lastID = _wrapper.EndSourceID;
				DataCache cache = cacheCollection.ActiveCache;
				if(cache.ContainsChildren(lastID))
				{
					lastID = cache.LastNode(lastID);
				}
				return lastID;
			}
		}

		public SourceID GetPreviousSourceID( SourceID sourceID)
		{
			DataCache cache = cacheCollection.ActiveCache;
			return cache.GetPreviousSourceID(sourceID);
		}

		#endregion

		#region Scroll To Position
		/// <summary>
		/// Fetches the record for srcHandle and recNum, reuses the active cache if it already holds
		/// that record or seeds a new cache with nReqSizeBothDir records around its timestamp, then
		/// makes it the focus, moves the reference point back by displacement and rebuilds the
		/// visible rows. nNewVal receives the scroll value for the record's timestamp; any
		/// exception yields false.
		/// </summary>
		public bool ScrollToLocation(int srcHandle, int recNum, ref int nNewVal, int maxVisible, int displacement, ref SourceID sourceId)
		{
			bool bRet = false;
			bool doNotUpdateFocussedNode = false;
			try
			{
				tmpList.Clear();
				long timeStamp = long.MinValue;
				int newSrcHandle = -1;
				int pckNr = -1;
				if(Wrapper.GetOneRecord(srcHandle, recNum, ref tmpList, transactionLevel, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel)))
				{
					if(tmpList.Count > 0)
					{
						DecodedPacket pkt = (DecodedPacket)tmpList[0];
						timeStamp = pkt.Timestamp;
						newSrcHandle = pkt.SourceHandle;
						pckNr = pkt.PacketNr;
						// A parent packet number of -1 marks a top-level record at the current
						// transaction level.
						SourceID _sID = new SourceID(pckNr,-1, newSrcHandle, transactionLevel);
						DataCache dataCache = null;
						if(cacheCollection.Contains(_sID))
						{
							dataCache = cacheCollection.ActiveCache;
							bRet = dataCache.SetReferencePoint(_sID);
							// This flag reaches PopulateVirtualTreeCache as its
							// FetchRecordsAutomatically argument, so only the reused-cache path
							// lets that call fetch more records when rows run short.
							doNotUpdateFocussedNode = true;
						}
						else
						{
							// AddNewDataCache makes the new cache the active one, which is why
							// ActiveCache is read again right after it.
							cacheCollection.AddNewDataCache();
							dataCache = cacheCollection.ActiveCache;
							Wrapper.GetRecords(timeStamp, newSrcHandle, pckNr, ref tmpList, transactionLevel, nReqSizeBothDir, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
							ProcessRecordSetData(tmpList, transactionLevel, null, true, dataCache);
						}

					bRet = dataCache.SetReferencePoint(_sID);
						if(bRet)
						{
							sourceId = focussedNode = dataCache.ReferencePoint;
							// Moving backward by displacement puts the target record that many
							// rows below the first visible row, while sourceId and the focus still
							// name the target itself.
							dataCache.MoveReferencePoint(displacement, false);
							PopulateVirtualTreeCache(dataCache.ReferencePoint, true, maxVisible, doNotUpdateFocussedNode, dataCache);
						}
					}
					else
					{
						DebugLog.Log("RRBT returns no record for SourceHandle " +  srcHandle + " and RecordNumber" + recNum);
						// With no record found, the scroll value is computed for time 0.
						timeStamp = 0;
					}
				
					nNewVal = Wrapper.ConvertTimeToScrollValue(timeStamp);
				}
			}
			catch(Exception )
			{
				bRet = false;
			}
			return bRet;
		}	

		/// <summary>
		/// Passing -1 for handle and record makes the full overload search by time alone.
		/// </summary>
		public bool ScrollToTime(long nTime, ref int nNewVal, int maxVisible, int displacement, ref SourceID sourceId)
		{
			return ScrollToTime( nTime, -1, -1, ref nNewVal, maxVisible, displacement, ref sourceId);
		}

		/// <summary>
		/// Finds a record in three steps: by handle and record number when both are given, else the
		/// first record at or after nTime, else the last record at or before it. nTime of
		/// long.MinValue returns false at once, and a failing forward or backward search also
		/// returns false.
		/// </summary>
		public bool ScrollToTime(long nTime, int SourceHandle, int RecordNumber, ref int nNewVal, int maxVisible, int displacement, ref SourceID sourceId)
		{
			if(nTime == long.MinValue)
			{
				return false;
			}

			bool doNotUpdateFocussedNode = false;
			bool bRet = false;
			try
			{
				tmpList.Clear();
				int newSrcHandle = -1;
				int pckNr = -1;
				long timeStamp = long.MinValue;
				bool searchByTime = true;
				// Both -1 and int.MinValue count as "not given" for the handle and the record
				// number.
				if(SourceHandle != -1 && SourceHandle != int.MinValue && RecordNumber != -1 && RecordNumber != int.MinValue)
				{
					try
					{
						searchByTime = false;
						Wrapper.GetOneRecord(SourceHandle, RecordNumber, ref tmpList, transactionLevel, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
					}
					catch(Exception)
					{
						// A failed record lookup falls back to a time search with no handle or
						// record hints.
						SourceHandle = -1;
						RecordNumber = -1;
						searchByTime = true;
					}
				}

				if(tmpList.Count == 0)
				{
					// When the wrapper's start and end IDs are equal, the hints are cleared and
					// time 0 is searched; otherwise nTime is clamped into the capture's time
					// range, so a time past EndTime searches from EndTime.
					if(Wrapper.StartSourceID == Wrapper.EndSourceID)
					{
						SourceHandle = -1;
						RecordNumber = -1;
						nTime = 0;
					}
					else if(nTime > Wrapper.EndTime)
					{
						nTime = Wrapper.EndTime;
					}
					else if(nTime < Wrapper.StartTime)
					{
						nTime = Wrapper.StartTime;
					}

					try
					{
						Wrapper.GetForwardRecord(nTime, SourceHandle, RecordNumber, ref tmpList, transactionLevel, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
					}
					catch(Exception)
					{
						return false;
					}
					searchByTime = true;
				}

				// Reached when the forward search found nothing, for example at the end of the
				// capture; the search then runs backward from the same time.
				if(tmpList.Count == 0)
				{
					try
					{
						Wrapper.GetBackwardRecord(nTime, SourceHandle, RecordNumber, ref tmpList, transactionLevel, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
					}
					catch(Exception)
					{
						return false;
					}
					searchByTime = true;
				}

				if(tmpList.Count > 0)
				{
					DecodedPacket pkt = (DecodedPacket)tmpList[0];
					timeStamp = pkt.Timestamp;
					newSrcHandle = pkt.SourceHandle;
					pckNr = pkt.PacketNr;
					SourceID _sID = new SourceID(pckNr, -1, newSrcHandle, transactionLevel);
					DataCache dataCache = null;
					if(cacheCollection.Contains(_sID))
					{
						dataCache = cacheCollection.ActiveCache;
						bRet = dataCache.SetReferencePoint(_sID);
						doNotUpdateFocussedNode = true;
					}
					else
					{
						cacheCollection.AddNewDataCache();
						dataCache = cacheCollection.ActiveCache;
						Wrapper.GetRecords(timeStamp, newSrcHandle, pckNr, ref tmpList, transactionLevel, nReqSizeBothDir, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
						ProcessRecordSetData(tmpList, transactionLevel, null, true, cacheCollection.ActiveCache);
						// After a time search, the seeded batch is scanned for the first packet at
						// or after nTime, and that packet becomes the target: batch timestamps 10,
						// 20, 30 with nTime 15 select the packet at 20.
						if(searchByTime)
						{
							foreach(DecodedPacket recPkt in tmpList)
							{
								if(recPkt.Timestamp >= nTime)
								{
									newSrcHandle = recPkt.SourceHandle;
									pckNr = recPkt.PacketNr;
									timeStamp = recPkt.Timestamp;
									break;
								}
							}
						}
						_sID = new SourceID(pckNr, -1, newSrcHandle, transactionLevel);
						bRet = dataCache.SetReferencePoint(_sID);
					}

					if(bRet)
					{
						// The focus is the located record, not the reference point after the
						// displacement move.
						sourceId = focussedNode = _sID;
						dataCache.MoveReferencePoint(displacement, false);
						PopulateVirtualTreeCache(dataCache.ReferencePoint, true, maxVisible, doNotUpdateFocussedNode, dataCache);
					}
				}
				else
				{
					DebugLog.Log("RRBT returns no record for time->" + nTime);
					timeStamp = nTime;
				}

				// The scroll value comes from the chosen packet's timestamp, or from nTime itself
				// when no record was found.
				nNewVal = Wrapper.ConvertTimeToScrollValue(timeStamp);
			}
			catch(Exception e)
			{
				System.Console.WriteLine("Exception " + e.Message);
				bRet = false;
			}
			return bRet;
		}

		/// <summary>
		/// Works only when the cache collection already holds sourceID; otherwise it returns false
		/// and leaves nNewValue unchanged. On success the view is rebuilt with fetching allowed,
		/// and the scroll value is taken from the packet at the shifted reference point.
		/// </summary>
		public bool RespositionPacket(SourceID sourceID, ref int nNewValue, int displacement, ref SourceID newSourceID, int maxVisible)
		{
			bool bRet = false;

			if(cacheCollection.Contains(sourceID))
			{
				DataCache cache = cacheCollection.ActiveCache;
				bRet = cache.SetReferencePoint(sourceID);
				cache.MoveReferencePoint(displacement, false);
				PopulateVirtualTreeCache(cache.ReferencePoint, true, maxVisible, true, cache);
				DecodedPacket pkt = cache[cache.ReferencePoint] as DecodedPacket;
				nNewValue = Wrapper.ConvertTimeToScrollValue(pkt.Timestamp);
			}

			return bRet;
		}

		/// <summary>
		/// Colors depend on the packet's source handle, port and packet type as the wrapper maps
		/// them.
		/// </summary>
		public void GetColor(DecodedPacket dp, ref Color backColor, ref Color foreColor)
		{
			backColor =	Wrapper.GetBackgroundColor(dp.SourceHandle, dp.Port, dp.PacketType);
			foreColor = Wrapper.GetForeGroundColor(dp.SourceHandle, dp.Port, dp.PacketType);
		}

		public void Insert(SourceID sourceId)
		{
		}

		/// <summary>
		/// Builds the text for one cell. It returns an empty string when the row or its data is
		/// null, the column index is beyond the column list, the column has no fields at this
		/// level, or the column's channel is inactive for the packet's source and port. Otherwise
		/// the column's fields are joined according to the global summary display mode, and colors
		/// are set only when some text results.
		/// </summary>
		public string GetData(int level, TreeRow treeRow, int columnIndex, ref Color backColor, ref Color foreColor, ref string errorString)
		{
        	if (treeRow == null)
        	{
        	    return "";
        	}
        		
        	if (treeRow.Data == null)
        	{
        	    return "";
        	}
        	
			CagColumn col = null;
        	if ((m_ViewerModel.PacketColumnModel != null) && (columnIndex < m_ViewerModel.PacketColumnModel.ColumnList.Count))
        	{
        		col = m_ViewerModel.PacketColumnModel.ColumnList[columnIndex] as CagColumn;
        	}
        	else
        	{
        		return ("");
        	}

        	if (!col.HasFields(level))
        	{
        		return "";
        	}

			// When fields differ across levels, the name=value form is used even for a single
			// field.
			bool FieldsDifferAcrossLevels = col.FieldMap.FieldsDiffAcrossLevels;
			
			DecodedPacket dp =(DecodedPacket)treeRow.Data;
			if(col.ActiveChannel(dp.SourceHandle, dp.Port))
			{
				StringWriter outString = new StringWriter();
				int outStringRowCount = 0;
				string outString_line = "";


				if (m_ViewerModel.GlobalViewerPreferencesModel.SummaryColumnDisplayMode == eSummaryColumnDisplayModes.SingleLineCommaSeparated)
				{
					// Comma mode with names: each non-empty field is written as name=value, and
					// blanks are dropped, so fields A=1, B empty, C=3 give "A=1, C=3". A lone
					// field that does not differ across levels is written bare, followed by a line
					// break.
					if ( m_ViewerModel.GlobalViewerPreferencesModel.PrependSummaryColumnsWithFieldName || FieldsDifferAcrossLevels)
					{
						foreach (CagDecodeField df in col.GetFields(level))
						{
							outString_line = ObtainFieldFromDecodedPacket(dp, df, treeRow.PrevTimeStamp, ref errorString);
						
							if (col.GetFields(level).Count > 1 || FieldsDifferAcrossLevels)
							{
								if(outString_line.Length > 0)
								{
									if (outStringRowCount > 0)
									{
										outString.Write(", ");
										outString.Write(df.FieldString + "=" + outString_line);
										outStringRowCount++;
									}
									else
									{
										outString.Write(df.FieldString + "=" + outString_line);
										outStringRowCount++;
									}
								}
							}
							else
							{
								if(outString_line.Length > 0)
								{
									outString.WriteLine(outString_line);
									outStringRowCount++;
								}
							}
							outString_line = "";
						}
					}
					else
					{
						// Comma mode without names: after the first field, a separator is written
						// even for an empty value, so blanks keep their place; values "1", "", "3"
						// give "1, , 3".
						int loopControl = 0;
						foreach (CagDecodeField df in col.GetFields(level))
						{
							outString_line = ObtainFieldFromDecodedPacket(dp, df, treeRow.PrevTimeStamp, ref errorString);
							if (col.GetFields(level).Count > 1)
							{
								if(outString_line.Length > 0)
								{
									if (loopControl > 0)
									{
										outString.Write(", ");
									}
									outString.Write(outString_line);
									outStringRowCount++;
								}
								else if (loopControl > 0)
								{
									outString.Write(", ");
								}
							}
							else
							{
								if(outString_line.Length > 0)
								{
									outString.WriteLine(outString_line);
									outStringRowCount++;
								}
							}
							outString_line = "";
							loopControl++;
						}
					}
				}
				else if (m_ViewerModel.GlobalViewerPreferencesModel.SummaryColumnDisplayMode == eSummaryColumnDisplayModes.StackedVerticallyOnePerField)
				{
					// Stacked mode puts each non-empty value on its own line, with the field-name
					// prefix only when the preference asks for it; line breaks go before each
					// later value, so the text has no trailing break unless only one plain field
					// is shown.
					bool prependSummaryColumnsWithFieldName = m_ViewerModel.GlobalViewerPreferencesModel.PrependSummaryColumnsWithFieldName;
					foreach (CagDecodeField df in col.GetFields(level))
					{
						outString_line = ObtainFieldFromDecodedPacket(dp, df, treeRow.PrevTimeStamp, ref errorString);
						if (col.GetFields(level).Count > 1 || FieldsDifferAcrossLevels)
						{
							if(outString_line.Length > 0)
							{
								if (outStringRowCount > 0)
								{
									outString.WriteLine("");
								}
								if ( prependSummaryColumnsWithFieldName)
								{
									outString.Write(df.FieldString + "=" + outString_line);
								}
								else
								{
									outString.Write( outString_line);
								}
								outStringRowCount++;
							}
						}
						else
						{
							if(outString_line.Length > 0)
							{
								outString.WriteLine(outString_line);
								outStringRowCount++;
							}
						}
						outString_line = "";
					}
				}

				// No written field means an empty result, and then the colors are left untouched.
				if(outStringRowCount <= 0)
				{
					outString_line = "";
				}
				else
				{
					outString_line = outString.ToString();
				}
				if(outString_line.Length > 0)
				{
					GetColor(dp, ref backColor, ref foreColor);
				}

				outString.Flush();
				outString.Close();
				return(outString_line);
			}
			else
			{
				return ("");
			}
		}

		/// <summary>
		/// Looks the SourceID up in the active cache only, not in the other caches of the
		/// collection.
		/// </summary>
		public object GetData(SourceID sourceID)
		{
			DataCache cache = cacheCollection.ActiveCache;
			return cache[sourceID];
		}

		/// <summary>
		/// At the plugin's default transaction level, children come from GetExpandedChildren, which
		/// reuses the visible row; at any other level GetTransactionChildren fetches records one
		/// level below.
		/// </summary>
		public IList GetChildren(SourceID sourceID, int Level, int RowIndex)
		{
			IList tmpChildList = null;
			if(m_ViewerModel.ViewerTransactionLevel == defaultViewerTransactionLevel)
			{
				tmpChildList = GetExpandedChildren(sourceID, Level, RowIndex);
			}
			else
			{
				 tmpChildList = GetTransactionChildren(sourceID, Level);
			}

			return tmpChildList;
		}

		/// <summary>
		/// Copies the visible row at nIndex into treeRow; an out-of-range index makes the indexer
		/// return null, so treeRow is reset and false returned.
		/// </summary>
		public bool ReSetData(ref TreeRow treeRow, int nIndex)

		{
			TreeRow trow = (TreeRow)this[nIndex];
			if(trow == null)
			{
				treeRow.Reset();
				return false;
			}
			else
			{
				treeRow.Copy(trow);
				return true;
			}
		}

		/// <summary>
		/// Returns false once sourceID equals LastPacket; otherwise it advances by a 50-row page
		/// and reports whether that page move succeeded.
		/// </summary>
		public bool GetPrintRowData( SourceID sourceID, object treeRow)
			{
			if(LastPacket == sourceID)
				{
				return false;
			}
			int nNewVal = 0;
			return GetPageDownValue(50, ref nNewVal, 50);
		}

		#endregion

		#region Utility Functions

		/// <summary>
		/// Parks the current cache collection and a clone of the expanded rows, then starts a fresh
		/// collection bound to the same expandedRows list; always returns true.
		/// </summary>
		public bool SaveState()
		{
			backup_cacheCollection = cacheCollection;
			backup_expandedRows = expandedRows.Clone() as ArrayList;
			cacheCollection = new DataCacheCollection(5, 500, expandedRows);
			return true;
		}

		/// <summary>
		/// Does nothing unless SaveState ran first. Discards the working collection, swaps in a
		/// clone of the saved expanded rows, rebinds the saved collection to that list, and
		/// rebuilds PAGE_SIZE rows from its reference point without fetching.
		/// </summary>
		public void RestoreState()
		{
			if(backup_cacheCollection != null)
			{
				//clear the collections
				cacheCollection.ClearAll();
				cacheCollection = null;

				expandedRows.Clear();
				expandedRows = null;
				expandedRows = backup_expandedRows.Clone() as ArrayList;
				//the cache collection object uses the expandedsrows object as reference
				//so reset it again.
				backup_cacheCollection.ExpandedRows = expandedRows;
				cacheCollection = backup_cacheCollection;
				backup_cacheCollection = null;
				backup_expandedRows.Clear();
				backup_expandedRows = null;

				PopulateCache(PAGE_SIZE, false);
			}
		}


		/// <summary>
		/// This function provides the first and last displayed packets of the visible rows.
		/// </summary>
		/// <param name="numVisibleRows"></param>
		/// <param name="Start"></param>
		/// <param name="End"></param>
		public void GetDisplayedPktsRange(int numVisibleRows, ref ArrayList Start, ref ArrayList End)
		{ 
			// Each list receives the timestamp, packet number and source handle, in that order, of
			// the first and last visible packet; both are left untouched when no rows come back.
			DataCache cache = cacheCollection.ActiveCache;
			ArrayList rangeRows = new ArrayList();
			cache.GetVisibleTreeRows(cache.ReferencePoint, numVisibleRows, rangeRows);

			if(rangeRows.Count > 0)
			{
				DecodedPacket startp = ((TreeRow)rangeRows[0]).Data as DecodedPacket;
				DecodedPacket endp = ((TreeRow)rangeRows[rangeRows.Count-1]).Data as DecodedPacket;

				Start.Add(startp.Timestamp);
				Start.Add(startp.PacketNr);
				Start.Add(startp.SourceHandle);

				End.Add(endp.Timestamp);
				End.Add(endp.PacketNr);
				End.Add(endp.SourceHandle);
			}
		}


		/// <summary>
		/// Returns the first row of the viewer.
		/// </summary>
		/// <returns></returns>
		public TreeRow GetTopRow()
		{
			// An empty TreeRow is returned when arrList is empty; because arrList is padded, the
			// first entry may also be a blank row.
			TreeRow trow = new TreeRow();
			if(arrList.Count > 0)
				{
				trow = arrList[0] as TreeRow;
			}

			return trow;

		}

		/// <summary>
		/// obsolete
		/// </summary>
		/// <param name="strColumnValues"></param>
		/// <param name="pktExported"></param>
		/// <returns></returns>
		public bool GetNextPacket(ref StringCollection strColumnValues, ref object pktExported)
		{
			return false;
		}

		/// <summary>
		/// Checks whether the object the active cache holds for sourceID appears in the visible row
		/// list.
		/// </summary>
		public bool IsRowVisible(SourceID sourceID, int numOfVisibleRows)
		{
			object obj = cacheCollection.ActiveCache[sourceID];
			return arrList.Contains(obj);
		}

		/// <summary>
		/// Exports the focused packet as text: a header line, a SET line naming the protocol, and a
		/// BIN line carrying timestamp, transmission time, packet number, 0, port, bit count and
		/// the hex data. Returns an empty string when nothing is focused or the active cache lacks
		/// the focused packet, and the exception message if the copy fails.
		/// </summary>
		public string ExportToString()
		{
			DataCache cache = cacheCollection.ActiveCache;
			if((focussedNode == null) || !cache.Contains(focussedNode))
			{
				return "";
			}

			// Starts empty, so the SET line is written whenever the packet's protocol name is
			// non-empty.
			string lastProtocol = "";
			DecodedPacket dp = (DecodedPacket)(cache)[focussedNode];
			StringBuilder sb = new StringBuilder();
			StringWriter outstring = new StringWriter(sb);

			outstring.WriteLine("PCI Express Protocol Data v1.0");
			// Each entry of BitStream is packed as one bit further down.
			byte[] arrBs = dp.BitStream;

			// The bit count is rounded up to a multiple of 8 and the tail is zero-filled: 13
			// entries give a 16-entry buffer.
			int newLen = System.Convert.ToInt32(Math.Ceiling((double)arrBs.Length/8)*8);
			byte[] tmpArrBs = new byte[newLen];
            
			try
			{
				arrBs.CopyTo(tmpArrBs, 0 );
			}
			catch(Exception ex)
			{
				return ex.Message;
			}


			if( dp.Protocol.Name != lastProtocol)
			{
				lastProtocol = dp.Protocol.Name;
				
				outstring.WriteLine("SET:Protocol=" + lastProtocol + "\n");
			}


			// The length field reports the unpadded entry count, for example 13 rather than 16.
			outstring.Write("BIN:" 
				+ dp.Timestamp 
				+ "," + dp.TransmissionTime 
				+ "," + dp.PacketNr
				+ ",0," 
				+ dp.Port 
				+ "," + arrBs.Length
				+ ",");

			// Each group of eight entries is packed most significant first into an index into
			// ByteToHexString; entries 1,0,0,0,0,0,0,1 form index 129.
			for(int i = 0; i < tmpArrBs.Length; i += 8)
			{
				outstring.Write(GlobalFunctions.ByteToHexString[
					tmpArrBs[i] << 7   |  
					tmpArrBs[i+1] << 6 |
					tmpArrBs[i+2] << 5 |
					tmpArrBs[i+3] << 4 |
					tmpArrBs[i+4] << 3 |  
					tmpArrBs[i+5] << 2 | 
					tmpArrBs[i+6] << 1 | 
					tmpArrBs[i+7]]);
			}

			outstring.WriteLine();
			outstring.Close();
			return sb.ToString();
		}

		/// <summary>
		/// Returns rows from the reference point via GetTreeRows, without the blank padding that
		/// arrList gets; an empty array when no reference point is set.
		/// </summary>
		public TreeRow[] GetVisibleRows(int numVisibleRows)
		{
			 DataCache cache = cacheCollection.ActiveCache;
			ArrayList rangeRows = new ArrayList();
			if(cache.ReferencePoint != null)
				{
					cache.GetTreeRows(cache.ReferencePoint, numVisibleRows, rangeRows);
				}
			return (TreeRow[])rangeRows.ToArray(typeof(TreeRow));
		}
		
		public bool GetTransInfo(int srcSourceHandle, int srcRecordNumber, int transLevel, bool failOnIncompleteData, ref ArrayList transInfoList)
		{
			return Wrapper.GetTransInfo(srcSourceHandle, srcRecordNumber, transLevel, failOnIncompleteData, ref transInfoList);
		}
		
		/// <summary>
		/// Asks the wrapper for the transaction chain of a record at the viewer's level, takes the
		/// last entry, and fetches that record; null when any step fails or returns nothing.
		/// </summary>
		public DecodedPacket GetTopLevelRecord(int recordNumL0, int sourceHandleL0)
		{
			ArrayList transInfoList = null;
			DecodedPacket dp = null;
			if(Wrapper.GetTransInfo(sourceHandleL0, recordNumL0, m_ViewerModel.ViewerTransactionLevel, false, ref transInfoList))
			{
				if(transInfoList.Count > 0)
				{
					ArrayList tmpList = new ArrayList();
					TransInfo transInfo = (TransInfo)transInfoList[transInfoList.Count - 1];
					if(Wrapper.GetOneRecord(transInfo.SourceHandle, transInfo.RecordNumber, ref tmpList, m_ViewerModel.ViewerTransactionLevel, true, m_ViewerModel.GetTransFieldsUpper(m_ViewerModel.ViewerTransactionLevel), m_ViewerModel.GetTransFieldsLower(m_ViewerModel.ViewerTransactionLevel)))
					{
						if(tmpList.Count > 0)
						{
							dp = (DecodedPacket)tmpList[0];
						}
					}
				}
			}
			return dp;
		}
		
		/// <summary>
		/// After a successful collapse, allLevelVisibleRows is rebuilt from its first entry over
		/// arrList.Count rows, so focus moves no longer step into hidden children.
		/// </summary>
		public bool SetExpandedStatus( SourceID sourceID, bool expand)
	{
		DataCache cache = cacheCollection.ActiveCache;
		bool retVal = cache.SetExpandedStatus(sourceID, expand);

		if(allLevelVisibleRows.Count > 0 && !expand)
		{
			if(retVal)
			{
				SourceID startSid = (SourceID)allLevelVisibleRows[0];
				int pageSize = arrList.Count;
				allLevelVisibleRows.Clear();
				cache.GetAllVisibleSourceID(startSid, pageSize, allLevelVisibleRows);
			}
		}
		return retVal;
	}

		/// <summary>
		/// Rebuilds the visible rows from the current reference point, fetching more records if
		/// they run short.
		/// </summary>
		public void ResetPacketTreeCache(int maxVisibleRows)
		{
			PopulateCache(maxVisibleRows, true);
		}

		public bool ContainsChildren(SourceID sourceID)
		{
			DataCache cache = cacheCollection.ActiveCache;
			return cache.ContainsChildren(sourceID);
		}

		public SourceID GetParentPacket(SourceID sourceID)
		{
			DataCache cache = cacheCollection.ActiveCache;

			return cache.GetParentSourceID(sourceID);
		}

		public bool LastChildPacket(SourceID sourceID)
	{
			DataCache cache = cacheCollection.ActiveCache;

			return cache.LastChildPacket(sourceID);
	}

		#endregion

	#region IList Implementation

		public bool IsReadOnly
		{
			get { return false;}
		}


		/// <summary>
		/// An out-of-range index yields null instead of throwing; assignments are ignored.
		/// </summary>
		public object this[int index]
		{
			get
			{ 
				try
				{
					return (arrList[index]);
				}
				catch(ArgumentOutOfRangeException)
				{
					return null;
				}

			}
			set{	}

		}


		object IList.this[int index]
		{
			get
			{
				try
				{
					return (arrList[index]);
				}
				catch(ArgumentOutOfRangeException)
				{
					return null;
				}
			}

			set{	}
		}

		public void RemoveAt(int index)
		{
			throw new ApplicationException("Will not be implmented");
		}
		public void Remove(Object value)
		{
		}

		/// <summary>
		/// The value is cast to SourceID, so any other type throws.
		/// </summary>
		public bool Contains(object value)
		{
			DataCache cache = cacheCollection.ActiveCache;
			return cache.Contains((SourceID)value);
		}

		/// <summary>
		/// Empties every cached cache, the visible lists and the focus; expandedRows is kept, so
		/// expansions survive a reload.
		/// </summary>
		public void Clear()
		{
			tmpList.Clear();
			arrList.Clear();
			saveList.Clear();
			allLevelVisibleRows.Clear();
			focussedNode = null;
			cacheCollection.ClearAll();
		}
		public int IndexOf(object value)
		{
			throw new ApplicationException("Will not be implmented");
		}
		public int Add(object value)
		{
			throw new ApplicationException("Will not be implmented");
		}
		public bool IsFixedSize
		{
			get { return false;}
		}
		public void Insert(int index, object value){}

		public bool IsSynchronized
		{
			get { return false;}
		}
		/// <summary>
		/// Once the rows have been populated this is at least PAGE_SIZE, because of the padding
		/// rows.
		/// </summary>
		public int Count
		{
			get { return arrList.Count; }
		}
		public void CopyTo(System.Array array, int index){}

		public object SyncRoot
		{
			get { return this;}
		}
		public IEnumerator GetEnumerator()
		{
			return null;
		}
		#endregion

		#region /* Dynamic Scroll */

		/// <summary>
		/// Reuses the active cache when it holds the capture's start record; otherwise fetches
		/// nReqSizeSingleDir records forward from StartTime into a new cache. On success the rows
		/// are rebuilt and homeSourceID receives the reference point.
		/// </summary>
		public bool GetHomeValue(ref SourceID homeSourceID, int nMaxVisibleRows)
		{
			bool retVal = false;
			bool doNotUpdateFocussedNode = false;
			try
			{
				DataCache cache = null;
				if(cacheCollection.Contains(Wrapper.StartSourceID))
				{
					cache = cacheCollection.ActiveCache;
					retVal = cache.SetReferencePoint(Wrapper.StartSourceID);
					doNotUpdateFocussedNode = true;
				}
				else
				{
					tmpList.Clear();
					Wrapper.GetForwardRecords(Wrapper.StartTime, -1, -1, ref tmpList, true, transactionLevel, nReqSizeSingleDir, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));

					if(tmpList.Count > 0)
					{
						cacheCollection.AddNewDataCache();
						cache = cacheCollection.ActiveCache;
						ProcessRecordSetData(tmpList, transactionLevel, null, true, cache);
					
						retVal = cache.SetReferencePoint(Wrapper.StartSourceID);
						
						// Once any records arrive, the method continues as successful whatever
						// SetReferencePoint returned.
						retVal = true;
					}
				
				}
				if(retVal)
				{
					PopulateVirtualTreeCache(cache.ReferencePoint, true, nMaxVisibleRows, doNotUpdateFocussedNode, cache);
					homeSourceID = cache.ReferencePoint;
				}
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				retVal = false;
			}

			return retVal;

		}

		/// <summary>
		/// Reuses the cache holding the end record, or seeds a new cache with records backward from
		/// EndTime. On success the reference point goes to LastPacket and then back nNumVisibleRows
		/// rows, so the final page is filled; nNewValue is int.MinValue on failure.
		/// </summary>
		public bool GetEndValue(int nNumVisibleRows, ref int nNewValue, ref SourceID endSourceID, int nMaxVisibleRows)
		{
			bool retVal = false;
			bool doNotUpdateFocussedNode = false;
			try
			{
				DataCache cache = null;
				if(cacheCollection.Contains(Wrapper.EndSourceID))
				{
					cache = cacheCollection.ActiveCache;
					// LastPacket may be the deepest child of an expanded final record rather than
					// the end record itself.
					retVal = cache.SetReferencePoint(LastPacket);
					doNotUpdateFocussedNode = true;
				}
				else
				{
					tmpList.Clear();
					Wrapper.GetBackwardRecords(Wrapper.EndTime, -1, -1, ref tmpList, true, transactionLevel, nReqSizeSingleDir, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));

					if(tmpList.Count > 0)
					{
						cacheCollection.AddNewDataCache();
						cache = cacheCollection.ActiveCache;
						ProcessRecordSetData(tmpList, transactionLevel, null, true, cache);
					
						retVal = cache.SetReferencePoint(Wrapper.EndSourceID);
					}

				}
				if(retVal)
				{
					endSourceID = LastPacket;
					cache.SetReferencePoint(endSourceID);
					cache.MoveReferencePoint(nNumVisibleRows, false);
					nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
					PopulateVirtualTreeCache(cache.ReferencePoint, true, nMaxVisibleRows, doNotUpdateFocussedNode, cache);
				}
				else
				{
					nNewValue = int.MinValue;
				}
				
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				retVal = false;
			}

			return retVal;
		}
		/// <summary>
		/// With 0 or 1 visible rows the focus moves down one row instead of paging, and false is
		/// returned. Otherwise the reference point moves forward a page, fetching one batch past
		/// the tail and retrying once if the cache is short; nNewValue is int.MinValue on failure.
		/// </summary>
		public bool GetPageDownValue(int nNumVisibleRows, ref int nNewValue, int nMaxVisibleRows)
		{
			DataCache cache = cacheCollection.ActiveCache;
			bool retVal = false;
			if((nNumVisibleRows == 0) || (nNumVisibleRows == 1))
			{	
				MoveFocusedNodeDown(ref nNewValue, nNumVisibleRows, nMaxVisibleRows, 0, false);
			}  
			else
			{
				retVal = cache.MoveReferencePoint(nNumVisibleRows, true);
				if(!retVal)
				{
					// The fetch result is overwritten by the retried move, which alone decides
					// success.
					retVal = FetchRecordsAndProcess(cache.Tail, true, cache);

					retVal = cache.MoveReferencePoint(nNumVisibleRows, true);
				}
				if(retVal)
				{
					nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
					PopulateVirtualTreeCache(cache.ReferencePoint, true, nMaxVisibleRows, true, cache);
				}
				else
				{
					nNewValue = int.MinValue;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Mirrors GetPageDownValue backward, with the 0 or 1 visible rows case moving the focus up
		/// one row; nNewValue keeps its value on failure.
		/// </summary>
		public bool GetPageUpValue(int nNumVisibleRows, ref int nNewValue, int nMaxVisibleRows)
		{
			bool retVal = false;
			DataCache cache = cacheCollection.ActiveCache;
			if((nNumVisibleRows == 0) || (nNumVisibleRows == 1))
			{	
				MoveFocusedNodeUp(ref nNewValue, nNumVisibleRows, nMaxVisibleRows, 0, false);
			}  
			else
			{
				retVal = cache.MoveReferencePoint(nNumVisibleRows, false);
				// Landing exactly on the cache head, when that head is not the capture's start, is
				// treated as a miss, so a batch before the head is fetched first.
				if(retVal && cache.Head != _wrapper.StartSourceID && (cache.Head == cache.ReferencePoint))
				{
					retVal = false;
				}

				if(!retVal)
				{
					retVal = FetchRecordsAndProcess(cache.Head, false, cache);
				
					retVal = cache.MoveReferencePoint(nNumVisibleRows, false);
					// At the capture's start a short move is clamped: 10 rows from the start with
					// a 30-row page puts the reference point on the start record.
					if(!retVal && cache.Head == _wrapper.StartSourceID)
					{
						retVal = cache.SetReferencePoint(_wrapper.StartSourceID);
					}
				}

				if(retVal)
				{
					nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
					PopulateVirtualTreeCache(cache.ReferencePoint, false, nMaxVisibleRows, false, cache);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Moves one row forward, fetching one batch past the tail when the cache has no next row.
		/// </summary>
		public bool GetNextValue(ref int nNewValue, int nMaxVisibleRows)
		{
			bool retVal = false;
			DataCache cache = cacheCollection.ActiveCache;

			retVal = cache.MoveReferencePoint(1, true);
			if(!retVal)
			{
				retVal = FetchRecordsAndProcess(cache.Tail, true, cache);
				
				retVal = cache.MoveReferencePoint(1, true);
			}


			if(retVal)
			{
				nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
				PopulateVirtualTreeCache(cache.ReferencePoint, true, nMaxVisibleRows, true, cache);
			}
			return retVal;

		}

		/// <summary>
		/// Moves one row back, fetching one batch before the head when needed; rows are rebuilt
		/// without automatic fetching.
		/// </summary>
		public bool GetPreviousValue(ref int nNewValue, int nMaxVisibleRows)
		{
			bool retVal = false;
			DataCache cache = cacheCollection.ActiveCache;

			retVal = cache.MoveReferencePoint(1, false);

			if(!retVal)
			{
				retVal = FetchRecordsAndProcess(cache.Head, false, cache);
				
				retVal = cache.MoveReferencePoint(1, false);
			}
			
			if(retVal)
			{
				nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
				PopulateVirtualTreeCache(cache.ReferencePoint, false, nMaxVisibleRows, false, cache);
			}
			return retVal;

		}
		
		/// <summary>
		/// Converts the thumb value to a time and searches forward when the thumb moved down or
		/// stayed, backward otherwise, using the current reference point as the handle and record
		/// hints. The found record is placed in the active or a new cache, and nNewValue snaps to
		/// its timestamp; no record or any exception gives false.
		/// </summary>
		public bool GetThumbPositionValue( int nPrevValue, int nCurrValue, ref int nNewValue, int nNumVisibleRows, int nMaxVisibleRows)
		{
			bool retVal = false;
			DataCache activeCache = cacheCollection.ActiveCache;

			bool forwardDir = false;

			try
			{
				tmpList.Clear();

				long nTime = Wrapper.ConvertScrollValueToTime(nCurrValue);
				int sourceHandle = activeCache.ReferencePoint.SourceHandle;
				int recNum = activeCache.ReferencePoint.PacketNumber;
				if( nCurrValue >= nPrevValue )
				{
					Wrapper.GetForwardRecord(nTime, sourceHandle, recNum, ref tmpList,
							transactionLevel, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
					forwardDir = true;
				}
				else
				{
					Wrapper.GetBackwardRecord(nTime, sourceHandle, recNum, ref tmpList,
							transactionLevel, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
					forwardDir = false;
				}
				long timeStamp = long.MinValue;
				SourceID recSID = null;
				if(tmpList.Count > 0)
				{
					DecodedPacket pkt = (DecodedPacket)tmpList[0];
					timeStamp = pkt.Timestamp;
					sourceHandle = pkt.SourceHandle;
					recNum = pkt.PacketNr;
					recSID = new SourceID(recNum,-1,sourceHandle, transactionLevel);
				}
				else
				{
					return false;
				}

				if(cacheCollection.Contains(recSID))
				{
					activeCache = cacheCollection.ActiveCache;
				}
				else
				{
					activeCache = cacheCollection.AddNewDataCache();
					Wrapper.GetRecords(timeStamp, sourceHandle, recNum, ref tmpList, transactionLevel, nReqSizeBothDir, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
					ProcessRecordSetData(tmpList, transactionLevel, null, true, activeCache);
				}

				// The thumb is repositioned to the found record's time even if setting the
				// reference point fails afterwards.
				nNewValue = Wrapper.ConvertTimeToScrollValue(timeStamp);

				retVal = activeCache.SetReferencePoint(recSID);
				if(retVal)
				{
					PopulateVirtualTreeCache(recSID, forwardDir, nMaxVisibleRows, false, activeCache);
				}
	
			}
			catch( Exception e)
			{
				System.Console.WriteLine("Exception - " + e.Message);
				retVal = false;
			}
			return retVal;
		}	

		/// <summary>
		/// IDs missing from the active cache are ignored; a cached but off-screen ID gets index -1.
		/// </summary>
		public void SetFocusedNode(SourceID sourceID)
		{
			DataCache cache = cacheCollection.ActiveCache;
			if(cache.Contains(sourceID))
			{
				focussedNode = sourceID;
				focussedNodeIndex = arrList.IndexOf(cache[sourceID]);
			}
		}

		public SourceID GetFocusedSourceID()
		{
			return focussedNode;
		}
		/// <summary>
		/// Finds the previous row from allLevelVisibleRows, or from the cache when the focus is
		/// first or absent, fetching a batch before the head when needed; returns false if none
		/// exists. With currentPosition above 1 or applyHack set only the focus moves; otherwise
		/// the view scrolls up one row and the focus follows.
		/// </summary>
		public bool MoveFocusedNodeUp(ref int nNewValue, int nNumVisibleRows, int nMaxVisibleRows, int currentPosition, bool applyHack)
		{
			DataCache cache = cacheCollection.ActiveCache;
			SourceID prevFocussedNode = null;

			int index = allLevelVisibleRows.IndexOf(focussedNode);
			if(index > 0 && index < allLevelVisibleRows.Count)
			{
				prevFocussedNode = allLevelVisibleRows[index-1] as SourceID;
			}
			else
			{
				prevFocussedNode = cache.GetPreviousRecord(focussedNode);
			}

			// A previous row that is the cache head but not the capture start triggers a fetch, so
			// earlier rows are loaded before the focus reaches the edge.
			if(prevFocussedNode != Wrapper.StartSourceID && cache.Head == prevFocussedNode)
			{
				prevFocussedNode = null;
			}

			if(prevFocussedNode == null)
			{
				FetchRecordsAndProcess(cache.Head, false, cache);
				prevFocussedNode = cache.GetPreviousRecord(focussedNode);
			}

			if(prevFocussedNode == null)
			{
				return false;
			}

			if(currentPosition > 1 || applyHack)
			{
				SetFocusedNode(prevFocussedNode);
			}
			else
			{
				if(!applyHack)
				{
					cache.MoveReferencePoint(1, false);
				}
				nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
				PopulateVirtualTreeCache(cache.ReferencePoint, false, nMaxVisibleRows, false, cache);

				SetFocusedNode(prevFocussedNode);
			}
			
			return true;
		}

		/// <summary>
		/// Takes the next row from allLevelVisibleRows unless the focus is last or not listed; then
		/// it fetches a batch past the tail and asks the cache for the next record, returning false
		/// if there is none.
		/// </summary>
		public bool MoveFocusedNodeDown(ref int nNewValue, int nNumVisibleRows, int nMaxVisibleRows, int currentPosition, bool applyHack)
		{
			DataCache cache = cacheCollection.ActiveCache;

			SourceID nextFocussedNode = null;
			int index = allLevelVisibleRows.IndexOf(focussedNode);
			if(index >= 0 && index < allLevelVisibleRows.Count -1)
			{
				nextFocussedNode = allLevelVisibleRows[index+1] as SourceID;
			}
			
			if(nextFocussedNode == null)
			{
				FetchRecordsAndProcess(cache.Tail, true, cache);
				nextFocussedNode = cache.GetNextRecord(focussedNode);
			}


			if(nextFocussedNode == null)
			{
				return false;
			}

			// applyHack moves only the focus; the view stays put.
			if(applyHack)
			{
				nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
				SetFocusedNode(nextFocussedNode);
			}
				//move down until you reach the last visible row.
			else if(currentPosition < nNumVisibleRows && nNumVisibleRows != 1)
			{
				//don't move the reference point at all - shipping of pages should only be done if this
				//condition is handled
				SetFocusedNode(nextFocussedNode);
			}
			else
			{
				if(!applyHack)
				{
					cache.MoveReferencePoint(1, true);
				}
				PopulateVirtualTreeCache(cache.ReferencePoint, true, nMaxVisibleRows, true, cache);
				SetFocusedNode(nextFocussedNode);
			}

			// The scroll value is refreshed from the reference point whenever the cache still
			// holds it.
			if( cache.ReferencePoint != null && cache[cache.ReferencePoint] != null)
			{
				nNewValue = Wrapper.ConvertTimeToScrollValue(((DecodedPacket)cache[cache.ReferencePoint]).Timestamp);
			}

			return true;
		}
		#endregion

		#region IDisposable Implemenetation
		/// <summary>
		/// Standard dispose pattern: release managed state once, then skip finalization.
		/// </summary>
		public void Dispose()
		{
			// Call our helper method. 
			// Specifying "true" signifies that 
			//the object user triggered the cleanup. 
			Dispose(true);

			// Now suppress finalization. 
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only a first call with disposing true has any effect; later calls, and calls with false,
		/// do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Be sure we have not already been disposed!
			if (disposing && !this.m_disposed)
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources. 
				if (disposing)   
				{
					this.Clear();
					// Dispose managed resources.
					if(tmpList != null)
					{
						tmpList.Clear();
						tmpList = null;
					}
					if(arrList != null)
					{
						arrList.Clear();
						arrList = null;
					}
					if(allLevelVisibleRows != null)
					{
						allLevelVisibleRows.Clear();
					}

					if(saveList != null)
					{
						saveList.Clear();
						saveList = null;
					}

					if(expandedRows != null)
					{
						expandedRows.Clear();
						expandedRows = null;
					}
					this._wrapper = null;
				}


				// Note disposing has been done.
				m_disposed = true;
				m_ViewerModel = null;
				appModel = null;
			}
		}

		#endregion
		/// <summary>
		/// Empties the same state as Clear and drops the wrapper and models, but unlike Dispose it
		/// keeps the lists allocated.
		/// </summary>
		public void BringDownAndCleanUp()
		{
			this.Clear();
			this._wrapper = null;
			tmpList.Clear();
			arrList.Clear();
			saveList.Clear();

			allLevelVisibleRows.Clear();
			m_ViewerModel = null;
			appModel = null;
		}

		#region Helper Functions

		/// <summary>
		/// Returns 0 when the collection lacks sourceID; otherwise returns whatever GetPacketInfo
		/// writes into the count.
		/// </summary>
		public int GetChildRowCount(SourceID sourceID)
		{
			int retVal = 0;
			if(cacheCollection.Contains(sourceID))
			{
				DataCache cache = cacheCollection.ActiveCache;
				cache.GetPacketInfo(sourceID, ref retVal);
			}
			return retVal;
		}

		/// <summary>
		/// Fills arrList with up to maxVisibleRows TreeRows from fromSourceID. If that falls short
		/// and fetching is allowed, it loads one batch at the tail (forward) or head (backward) and
		/// tries once more. Then it collects the matching SourceIDs into allLevelVisibleRows and
		/// pads arrList: 37 rows get 63 blank rows.
		/// </summary>
		private bool PopulateVirtualTreeCache(SourceID fromSourceID, bool forwardDirection, int maxVisibleRows, bool FetchRecordsAutomatically, DataCache dataCache)
		{
			arrList.Clear();
			allLevelVisibleRows.Clear();
			bool fetchSuccess = false;

			fetchSuccess = dataCache.GetVisibleTreeRows(fromSourceID, maxVisibleRows, arrList);
			if(FetchRecordsAutomatically && !fetchSuccess)
			{
				SourceID sid;
				if(forwardDirection)
				{
					sid = dataCache.Tail;
				}
				else
				{
					sid = dataCache.Head;
				}
				FetchRecordsAndProcess(sid, forwardDirection, dataCache);
				arrList.Clear();
				allLevelVisibleRows.Clear();
				fetchSuccess = dataCache.GetVisibleTreeRows(fromSourceID, maxVisibleRows, arrList);
			}

			// The return value reflects this SourceID collection, not the row fill above.
			fetchSuccess = dataCache.GetAllVisibleSourceID(fromSourceID, maxVisibleRows, allLevelVisibleRows);

			if(arrList.Count < PAGE_SIZE)
			{
				for(int i = arrList.Count; i < PAGE_SIZE; i++)
				{
					arrList.Add(new TreeRow());
				}
			}
			return fetchSuccess;
		}

		/// <summary>
		/// Uses the timestamp, handle and packet number of ReferencePoint's packet as the starting
		/// point and fetches nReqSizeSingleDir records in the given direction; returns true only
		/// when some records came back and were stored.
		/// </summary>
		private bool FetchRecordsAndProcess( SourceID ReferencePoint, bool forwardDirection, DataCache activeCache)
		{
			ArrayList appendList = new ArrayList();
			long timeStamp = ((DecodedPacket)activeCache[ReferencePoint]).Timestamp;
			if(forwardDirection)
			{
				Wrapper.GetForwardRecords(timeStamp, ReferencePoint.SourceHandle, 
					ReferencePoint.PacketNumber, ref appendList,  
					false, transactionLevel, nReqSizeSingleDir, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
			}
			else
			{
				Wrapper.GetBackwardRecords(timeStamp, ReferencePoint.SourceHandle, 
					ReferencePoint.PacketNumber, ref appendList, 
					false, transactionLevel, nReqSizeSingleDir, true, m_ViewerModel.GetTransFieldsUpper(transactionLevel), m_ViewerModel.GetTransFieldsLower(transactionLevel));
				// Backward results are reversed before being stored with forwardDirection false.
				appendList.Reverse();
			}
					
			if(appendList.Count > 0)
			{
				ProcessRecordSetData(appendList, 
					ReferencePoint.TransactionLevel, null,
					forwardDirection, activeCache);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stores each packet under a SourceID made of its packet number, the parent's packet
		/// number (-1 for top level), its source handle and the given level, then loads children
		/// for it if it is listed as expanded.
		/// </summary>
		private void ProcessRecordSetData(ICollection collection,
			int level, 
			SourceID parentSourceID,
			bool forwardDirection,
			DataCache dataCache)
		{
			//fetch the sourceIDs again in bulk and ship the packet data to the cache
			SourceID sourceID = null;

			int recordCounter = 0;

			foreach(object obj in collection)
			{
				recordCounter++;

				DecodedPacket dp = (DecodedPacket)obj;
				int parentPacketNumber = -1;

				if(parentSourceID != null)
				{
					parentPacketNumber = parentSourceID.PacketNumber;
				}

				sourceID = new SourceID(dp.PacketNr, parentPacketNumber, dp.SourceHandle, level);
				
				// A packet already in the cache is skipped and logged, so overlapping batches add
				// no duplicates.
				if(!dataCache.Contains(sourceID))
				{
					dataCache[sourceID, forwardDirection, parentSourceID] = dp;
					EnsureChildrenLoaded(sourceID, dataCache);
				}
				else
				{
					DebugLog.Log("Duplicate Packet found, ignoring it - " + sourceID.ToString());
				}
			}
			return;
		}

		#region Expanded Packets Functions
		
		/// <summary>
		/// For an expanded row with no cached children: marks it expanded in the cache, fetches up
		/// to nReqSizeSingleDir children one level down, and stores them through
		/// ProcessRecordSetData, which repeats this for expanded grandchildren.
		/// </summary>
		private void EnsureChildrenLoaded(SourceID sourceID, DataCache dataCache)
		{
			if(expandedRows.Contains(sourceID) && !dataCache.ContainsChildren(sourceID))
			{
				SetExpandedStatus(sourceID, true);
				ArrayList childList = new ArrayList();
				DecodedPacket dp = dataCache[sourceID] as DecodedPacket;
				int childLevel = sourceID.TransactionLevel - 1;

				Wrapper.GetChildForwardRecords(dp.SourceHandle, 
					dp.PacketNr, 
					ref childList, 
					childLevel,
					nReqSizeSingleDir, 
					true, m_ViewerModel.GetTransFieldsUpper(childLevel), m_ViewerModel.GetTransFieldsLower(childLevel));
				ProcessRecordSetData(childList, childLevel, sourceID, true, dataCache);
				
			}
		}

		private void LoadChildrenRecursively(SourceID sourceID, DataCache dataCache, bool startFromParent)
		{
			if(expandedRows.Contains(sourceID))
			{
				ArrayList childList = new ArrayList();
				DecodedPacket dp = dataCache[sourceID] as DecodedPacket;
				int childLevel = int.MinValue;
				if(startFromParent)
				{
					childLevel = sourceID.TransactionLevel - 1;
				}
				else
				{
					childLevel = sourceID.TransactionLevel;
				}

				Wrapper.GetChildForwardRecords(dp.SourceHandle, 
					dp.PacketNr, 
					ref childList, 
					childLevel, 
					nReqSizeSingleDir, 
					true, m_ViewerModel.GetTransFieldsUpper(childLevel), m_ViewerModel.GetTransFieldsLower(childLevel));

				ProcessRecordSetData(childList, childLevel, sourceID, true, dataCache);

				if(childList.Count >= PAGE_SIZE)
				{
					LoadChildrenRecursively(sourceID, dataCache, false);
				}
			}
		}

		/// <summary>
		/// Returns null beyond the viewer's row level; otherwise returns the visible row at nIndex
		/// itself, with its Level raised by one and marked expanded, so the shared row in arrList
		/// is changed in place.
		/// </summary>
		private IList GetExpandedChildren(SourceID sourceID, int Level, int nIndex)
		{
			if(Level > m_ViewerModel.ViewerRowLevel)
			{
				return (null);

			}

			Insert(sourceID);
			IList childList = new ArrayList();
        
			// nIndex must fall within arrList, or the indexing throws.
			TreeRow tr = arrList[nIndex] as TreeRow;
			tr.Level = tr.Level + 1;
			tr.Expanded = true;
			childList.Add(tr);
        
			return childList;
		}
		#endregion

		#region	Transaction View Functions
		/// <summary>
		/// Returns null at or past the viewer's row level or when the active cache lacks sourceID.
		/// If no children are cached, it fetches them one level below, stores them, and rebuilds
		/// the page from the first visible SourceID; the children are then read back from the
		/// cache.
		/// </summary>
		private IList GetTransactionChildren( SourceID sourceID, int Level)
		{
			if(m_ViewerModel.ViewerRowLevel <= Level)
			{
				return (null);
			}
			
			DataCache cache = cacheCollection.ActiveCache;
			if(!cache.Contains(sourceID))
			{
				return null;
			}
			ArrayList retList = new ArrayList();

			int childLevel;
			if(!cache.ContainsChildren(sourceID))
			{
				DecodedPacket dp = cache[sourceID] as DecodedPacket;
				childLevel = sourceID.TransactionLevel -1;
				bool fetchSuccessfull = Wrapper.GetChildForwardRecords(dp.SourceHandle, dp.PacketNr, 
					ref retList, 
					childLevel, 
					nReqSizeSingleDir, 
					true, m_ViewerModel.GetTransFieldsUpper(childLevel), m_ViewerModel.GetTransFieldsLower(childLevel));
				if(fetchSuccessfull)
				{
					ProcessRecordSetData(retList, childLevel,  sourceID, true, cache);
					//because we are not maintaining cache for each level, we will have to 
					//load some rows ahead which will be visible later.

					SourceID refPoint = (SourceID)allLevelVisibleRows[0];
					PopulateVirtualTreeCache(refPoint, true, PAGE_SIZE, false, cache);
				}
			
				// The visible SourceIDs are collected again over arrList.Count rows, which is at
				// least PAGE_SIZE because of the padding.
				if(allLevelVisibleRows.Count > 0 && retList.Count > 0)
				{
					SourceID startSid = (SourceID)allLevelVisibleRows[0];
					int pageSize = arrList.Count;
					allLevelVisibleRows.Clear();
					cache.GetAllVisibleSourceID(startSid, pageSize, allLevelVisibleRows);
				}

			}
			else
			{
				SourceID refPoint = (SourceID)allLevelVisibleRows[0];
				PopulateVirtualTreeCache(refPoint, true, PAGE_SIZE, false, cache);
			}
			// The list is refilled from the cache, so callers get the cache's children rather than
			// the raw fetch result.
			retList.Clear();
			cache.GetChildList(sourceID, retList);
			return retList;
		}
		

		#endregion

		#region refactored utilities - from scrolling control

		/// <summary>
		/// This function is called to retrieve the data for display on the ProtocolScroller
		/// when it is in Viewer State
		/// </summary>
		/// <param name="dp"></param>
		/// <param name="df"></param>
		/// <param name="prevTimeStamp"></param>
		/// <param name="ErrorString"></param>
		public string ObtainFieldFromDecodedPacket(DecodedPacket dp, CagDecodeField df, long prevTimeStamp, ref string ErrorString)
		{
			// Formatting is delegated, with the wrapper, the viewer's time format mode and the
			// application's timestamp origin passed along.
			return HelperFunctions.ObtainFieldFromDecodedPacket(dp, df, prevTimeStamp, ref ErrorString, Wrapper, m_ViewerModel.GlobalViewerPreferencesModel.TimeFormatMode, appModel.TimestampOrigin);
		}
		#endregion

		/// <summary>
		/// Moves the reference point only; the visible rows stay as they were until PopulateCache
		/// or a scroll method rebuilds them.
		/// </summary>
		public bool MoveRefPoint(int delta, bool moveForward)
		{
			DataCache cache = cacheCollection.ActiveCache;
			return cache.MoveReferencePoint(delta, moveForward);
		}

		/// <summary>
		/// Rebuilds the visible rows forward from the active cache's current reference point.
		/// </summary>
		public bool PopulateCache(int maxVisibleRows, bool fetchAutomatically)
		{
			DataCache cache = cacheCollection.ActiveCache;
			return PopulateVirtualTreeCache(cache.ReferencePoint, true, maxVisibleRows, fetchAutomatically, cache);
		}

		#endregion

	}
}
