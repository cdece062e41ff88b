using System;
using System.Collections;
using System.Windows.Forms;
using Agilent.BRARENIA.SPT.Tools;

using AgtAnalyzerLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	//===============================================================================
	/// <summary>
	/// Keeps a list of session markers which are used to detect markers snapped to them or within.
	/// Has a temp copy of all session markers created whenever a UI update is required.
	/// The temp copy is queried do detect existance of markers as the summary packets are displayed.
	/// Also has some function to help find placed markers. This function are queried while placing markers to become
	/// more intelligent.
	/// This is a 3-level heirarchy model. (List of Markers are contained within a model inside an appropriate port model).
	/// </summary>
	public class CagMarkerCollectionModel : CagModelBase, IagObserver
	{
		//-----------------------------------------------------------------------
		public enum MarkerPositionEnum
		{
			Before	= 0,
			On		= 1,
			After	= 2,
			Between = 3
		};

		//-----------------------------------------------------------------------
		private System.Windows.Forms.Form m_parentForm = null;
		private System.Collections.ArrayList markerTempColection = new ArrayList();
		private bool sessionRefresh = false; // temp copy of all session markers are created whenever a ui update is required.

		//-------------------------------------------------------------------
		// This stuff is needed for Polymorphic Deep Copy/Clone
		//-------------------------------------------------------------------
		// Default constructor
		// 
		private CagMarkerCollectionModel()
		{
		}

		// Standard constructor
		// 
		public CagMarkerCollectionModel(string strInternalModelName) : base(strInternalModelName)
		{
		}

		// Copy constructor
		// 
		public CagMarkerCollectionModel(CagMarkerCollectionModel rhs) : base(rhs)
		{
			Copy(rhs);
		}

		// Copy routine for copy constructor and assignment method
		// 
		public void Copy(CagMarkerCollectionModel rhs)
		{
		}

		public void ShallowAssignment(CagMarkerCollectionModel lhs, CagMarkerCollectionModel rhs)
		{
			// Assigning a model to itself is a no-op.
			if (lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}

		// Polymorphic versions
		//
		public override void ShallowAssignment(Agilent.BRARENIA.SPT.Tools.CagModelBase lhs, Agilent.BRARENIA.SPT.Tools.CagModelBase rhs)
		{
			CagMarkerCollectionModel local_lhs = (CagMarkerCollectionModel)lhs;
			CagMarkerCollectionModel local_rhs = (CagMarkerCollectionModel)rhs;

			if (local_lhs != local_rhs)
			{
				// Copy all the Data Members
				// 
				local_lhs.Copy(local_rhs);

				// Assign the lhs with the rhs via the Root method for the unique Model Name and unordered Children's Models
				// 
				base.ShallowAssignment(local_lhs, local_rhs);
			}
		}

		public override Agilent.BRARENIA.SPT.Tools.CagModelBase PolymorphicClone(bool bCopyModelData)
		{
			if (bCopyModelData)
			{
				// true copies this model's data; false gives a new model with only the same
				// internal name.
				return new CagMarkerCollectionModel(this);
			}
			else
			{
				return new CagMarkerCollectionModel(m_strInternalModelName);
			}
		}
		//-------------------------------------------------------------------
		// End of Polymorphic Deep Copy/Clone stuff
		//-------------------------------------------------------------------

		//-----------------------------------------------------------------------
		public void SetParentForm(System.Windows.Forms.Form parentForm)
		{
			m_parentForm = parentForm;
		}

		//-----------------------------------------------------------------------
		public int CreateNewMarker(long time, int SourceHandle, int RecordNumber)
		{
			int count = 1;
			ArrayList markerNameCollection = new ArrayList();

			foreach (CagMarkerModel markModel in ChildrenModels)
			{
				markerNameCollection.Add(markModel.MarkerName);
			}

			// Picks the lowest free name of the form "M" plus a number; with M1 and M3 present the
			// new marker becomes M2.
			while (markerNameCollection.Contains("M" + count))
			{
				count++;
			}

			AgtMarker MyAgtMarker = CreateCOMObjects.GetMarker();

			int resultHandle = MyAgtMarker.AddMarker(CorrelationGroup, EagType.EtDefault, EagSubType.EsNone, "M" + count);
			// COM errors here are not caught and reach the caller, unlike DeleteMarker.
			MyAgtMarker.MarkerCapabilitySet(CorrelationGroup, resultHandle, EAgtMarkerCapability.amcGENERAL_PURPOSE | EAgtMarkerCapability.amcUNIQUE_ONLY, 1);

			CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
			CagPortModel portModel = appModel.PortCollectionModel.GetPortModel(SourceHandle);
			// The -1 arguments are passed through to the marker service unchanged. GetPortModel
			// must find the port for SourceHandle, or this line fails on a null port model.
			MyAgtMarker.SetMarkerTimePos64Ex(CorrelationGroup, resultHandle, portModel.SourceString, -1, RecordNumber, -1, time);

			return resultHandle;
		}


		//-----------------------------------------------------------------------
		public void DeleteMarker(int MarkerHandle)
		{
			try
			{
				AgtMarker MyAgtMarker = CreateCOMObjects.GetMarker();
				MyAgtMarker.DeleteMarker(CorrelationGroup, MarkerHandle);
			}
			catch (System.Runtime.InteropServices.COMException e)
			{
				CreateCOMObjects.HandleSessionError("Unable to delete marker", e);
			}
		}

		public void DeleteAllMarkers()
		{
			// Trigger markers are skipped and are never deleted from here. The deletes only reach
			// the marker service; ChildrenModels keeps its entries until the next
			// AcquireMarkerInfo.
			foreach (CagMarkerModel markModel in ChildrenModels)
			{
				if (markModel.IsTriggerType == false)
				{
					DeleteMarker(markModel.MarkerHandle);
				}
			}
		}

		public void RaiseSystemTriggerToTop()
		{
			foreach (CagMarkerModel markModel in ChildrenModels)
			{
				if (markModel.IsSystemTrigger == true)
				{
					markModel.RaiseToTopOfStackingOrder();
				}
			}
		}

		public long SystemTriggerTime
		{
			get
			{
				foreach (CagMarkerModel markModel in ChildrenModels)
				{
					if (markModel.IsSystemTrigger == true)
					{
						return markModel.MarkerTime;
					}
				}

				// Int64.MinValue means no system trigger marker is present.
				return Int64.MinValue;
			}
		}

		public bool SessionRefresh
		{
			get { return sessionRefresh; }
			set 
			{
				// Setting false keeps the current temp copy; only true rebuilds it from
				// ChildrenModels.
				sessionRefresh = value;
				if(sessionRefresh)
				{
					markerTempColection.Clear();
					// Clone gives a new list holding the same marker objects, so removing entries
					// from the temp copy leaves ChildrenModels untouched while changes to a marker
					// show in both.
					markerTempColection = (ArrayList) ChildrenModels.Clone();
				}
			}
		}

		/// <summary>
		/// Returns a shallow copy of the collection
		/// </summary>
		public ArrayList MarkerTempCollection
		{
			get
			{
				return markerTempColection;
			}
		}


		//-----------------------------------------------------------------------
		// Aquires the complete removes any old information and re requests from the new information. (note: all the
		// markers requested are added to the hierarchy model).
		//-----------------------------------------------------------------------
		public void AcquireMarkerInfo()
		{
			int CorrelationHandle = CorrelationGroup;
			// A group of -1 means no correlation group, so the list is cleared and no service call
			// is made.
			if (CorrelationHandle == -1)
			{
				RemoveAll();
				return;
			}

			int nNumMarkers = 0;
			Array MarkerHandles = null;

			// initialize to zero always, so we do not fault when we try to
			// list the number of markers below.
			RemoveAll();

			try
			{
				AgtMarker MyAgtMarker = CreateCOMObjects.GetMarker();

				// Go get marker info
				MyAgtMarker.ListNumMarkers(CorrelationHandle, out nNumMarkers, out MarkerHandles);
									
				if (MarkerHandles != null)
				{
					foreach (int MarkerHandle in MarkerHandles)
					{
						CagMarkerModel new_markerInfo = new CagMarkerModel("MarkerModel", MarkerHandle);
						new_markerInfo.HostInitialize(CorrelationHandle);
						Add(new_markerInfo);
						// Sorting after each Add keeps ChildrenModels ordered as markers arrive.
						SortChildrenModels();
					}
				}
			}
			catch(System.Runtime.InteropServices.COMException e)
			{
				CreateCOMObjects.HandleSessionError("Unable to acquire markers", e);
				return;
			}
		}

		//-----------------------------------------------------------------------
		// returns the pointer to the marker container
		//-----------------------------------------------------------------------
		public ArrayList MarkerModels
		{
			get 
			{
				return ChildrenModels;
			}
		}

		/// <summary>
		/// Getter method for system trigger marker
		/// </summary>
		/// <returns></returns>
		public CagMarkerModel GetSystemTriggerMarkerModel()
		{
			foreach (CagMarkerModel myMarkerModel in ChildrenModels)
			{
				if (myMarkerModel.IsSystemTrigger == true)
				{
					return myMarkerModel;
				}
			}

			return null;
		}

		//-----------------------------------------------------------------------
		// Getter method
		//-----------------------------------------------------------------------
		public CagMarkerModel GetMarkerModel(int MarkerHandle)
		{
			foreach (CagMarkerModel myMarkerModel in ChildrenModels)
			{
				if (myMarkerModel.MarkerHandle == MarkerHandle)
				{
					return myMarkerModel;
				}
			}

			return null;
		}

		//
		// Helper functions to find the FIRST marker (sorted by direction and time)
		// 
		private CagMarkerModel GetTopMarker(System.Collections.ArrayList markerCollection, SortDirection dir)
		{
			if (markerCollection == null)
				return null;

			// Sorting changes the order of the caller's list. The caller must pass a non-empty
			// list, because index 0 on an empty list throws.
			markerCollection.Sort(new CagMarkerModelComparer(dir));
			return (markerCollection[0] as CagMarkerModel);
		}
		private CagMarkerModel GetTopMarker(System.Collections.ArrayList markerCollection)
		{
			if (markerCollection == null)
				return null;

            CagMarkerModel returnMarker = null;
            // find top of the stacking order
            foreach (CagMarkerModel marker in markerCollection)
            {
                if (returnMarker == null)
                    returnMarker = marker;

                // With >= a later marker wins a tie on stacking order, so among equal orders the
                // last one in the list is returned.
                if (marker.MarkerStackingOrder >= returnMarker.MarkerStackingOrder)
                    returnMarker = marker;

            }
            return returnMarker;
        }

		private CagMarkerModel GetTopMarker(CagMarkerModel m1, CagMarkerModel m2)
		{
			// When both are null this returns null.
			if ((m1 != null) && (m2 != null))
			{
				if (m1.MarkerStackingOrder >= m2.MarkerStackingOrder)
				{
					return m1;
				}
				else
				{
					return m2;
				}
			}
			else if (m1 == null)
			{
				return m2;
			}
			else
			{
				return m1;
			}
		}
		// Returns the first marker found when the markers belongs to different ports and not same port
		// based on the necessity
		public bool FindPlacedMarker(long nTime, int sourceHandle, int recordNumber, MarkerPositionEnum markerPosition, Hashtable lookAheadHash , out CagMarkerModel placedMarker, out MarkerPositionEnum placedMarkerType)
		{
			// ParentModel must be a CagApplicationModel, or the 'as' cast gives null and the next
			// line throws.
			CagApplicationModel myAppModel = this.ParentModel as CagApplicationModel;
			CagPortCollectionModel myPortCollectionModel = myAppModel.PortCollectionModel;

			if(myPortCollectionModel.IsPciExpressPortType(sourceHandle))
			{
				return FindPlacedMarkerPCIE(nTime, sourceHandle, recordNumber, markerPosition ,lookAheadHash , out placedMarker, out placedMarkerType);	
			}
			else
			{
				return FindPlacedMarkerFC(nTime, sourceHandle, recordNumber, markerPosition ,lookAheadHash , out placedMarker, out placedMarkerType);
			}
		}

		// Returns the first marker found when the markers belongs to different ports and not same port
		// based on the neceddity
		public bool FindPlacedMarkerFC(long nTime, int sourceHandle, int recordNumber, MarkerPositionEnum markerPosition, Hashtable lookAheadHash , out CagMarkerModel placedMarker, out MarkerPositionEnum placedMarkerType)
		{
			placedMarker = null;
			placedMarkerType = MarkerPositionEnum.After;
			
			if(markerTempColection.Count > 0 )
			{
				ArrayList arrEquals = new ArrayList();
				ArrayList arrOn = new ArrayList();
				ArrayList arrBefore = new ArrayList();
				ArrayList arrAfter = new ArrayList();

				for(int i=0; i < markerTempColection.Count; i++)
				{
					CagMarkerModel marker = (CagMarkerModel)markerTempColection[i];
					if(marker.IsTriggerType)
					{
						if( marker.MarkerSourceHandle == sourceHandle && marker.MarkerTriggerPacket == recordNumber)
						{
							arrEquals.Add(marker);
						}
						else if((marker.MarkerSourceHandle == -1 || marker.MarkerTriggerPacket == Int32.MinValue) && marker.MarkerTime == nTime)
						{
							arrEquals.Add(marker);
						}
						else if( marker.SpecialMarkerTime == nTime)
						{
							// Builds the lookahead key as source handle in the high 32 bits plus
							// record number; e.g. handle 2, record 5 gives 2<<32 + 5 = 8589934597.
							// A negative record number borrows from the high half, so the key must
							// be built the same way wherever lookAheadHash is filled.
							long packetKey = marker.MarkerSourceHandle;
							packetKey = packetKey << 32;
							packetKey += marker.MarkerTriggerPacket;
							// A marker whose time ties this packet is only taken as Before/On when
							// its own packet is not among the packets in lookAheadHash; otherwise
							// it is left in the temp copy for that packet to claim.
							if(!lookAheadHash.ContainsKey(packetKey))
							{
								// Before or onmarker 
								if(markerPosition == MarkerPositionEnum.Before)
								{
									arrBefore.Add(marker);
								}
								else if(markerPosition == MarkerPositionEnum.On)
								{
									arrOn.Add(marker);
								}
							}
						}
						else if( marker.SpecialMarkerTime < nTime)
						{
							if(markerPosition == MarkerPositionEnum.Before)
							{
								arrBefore.Add(marker);
							}
							else if(markerPosition == MarkerPositionEnum.On)
							{
								arrOn.Add(marker);
							}
						}
						else if(markerPosition == MarkerPositionEnum.After && marker.SpecialMarkerTime > nTime)
						{
							arrAfter.Add(marker);
						}
					}
					else
					{
						// A MarkerDetailsSourceHandle of -1 means no packet is bound yet, so such
						// markers match only by time.
						if( marker.MarkerDetailsSourceHandle != -1 && marker.MarkerDetailsSourceHandle == sourceHandle && marker.MarkerDetailsRecordNumber == recordNumber)
						{
							arrEquals.Add(marker);
						}
						else if(marker.MarkerDetailsSourceHandle == -1 && marker.MarkerTime == nTime)
						{
							arrEquals.Add(marker);
						}
						else if( marker.MarkerTime == nTime)
						{
							long packetKey = marker.MarkerDetailsSourceHandle;
							packetKey = packetKey << 32; 
							packetKey += marker.MarkerDetailsRecordNumber;
							if(!lookAheadHash.ContainsKey(packetKey))
							{
								// Before or on marker
								if(markerPosition == MarkerPositionEnum.Before)
								{
									arrBefore.Add(marker);
								}
								else if(markerPosition == MarkerPositionEnum.On)
								{
									arrOn.Add(marker);
								}
							}
						}
						else if( marker.MarkerTime < nTime)
						{
							if(markerPosition == MarkerPositionEnum.Before)
							{
								arrBefore.Add(marker);
							}
							else if(markerPosition == MarkerPositionEnum.On)
							{
								arrOn.Add(marker);
							}
						}
						else if(markerPosition == MarkerPositionEnum.After && marker.MarkerTime > nTime)
						{
							arrAfter.Add(marker);
						}
					}

				}

				// Every matched marker is taken out of the temp copy so each marker is reported
				// once per refresh; the temp copy only fills again when SessionRefresh is set to
				// true.
				foreach(CagMarkerModel m in arrEquals)
				{
					markerTempColection.Remove(m);
				}

				foreach(CagMarkerModel m in arrOn)
				{
					markerTempColection.Remove(m);
				}			
			
				foreach(CagMarkerModel m in arrBefore)
				{
					markerTempColection.Remove(m);
				}			

				foreach(CagMarkerModel m in arrAfter)
				{
					markerTempColection.Remove(m);
				}
				
				CagMarkerModel betweenMarker = null;
								
				if(arrEquals.Count > 0)
				{
					placedMarkerType = MarkerPositionEnum.On;
					placedMarker = GetTopMarker(arrEquals);
				}

				// An On/Between hit returns at once, so Before and After candidates found in this
				// call are dropped even though they were already removed from the temp copy.
				if(arrOn.Count > 0)
				{
					betweenMarker = GetTopMarker(arrOn);
					placedMarker = GetTopMarker(placedMarker, betweenMarker);

					// Between is reported only when the On-range marker wins on stacking order; a
					// tie on stacking order keeps the exact-match marker and the On type.
					if(placedMarker == betweenMarker)
					{
						placedMarkerType = MarkerPositionEnum.Between;
					}
					return true;
				}

				if((arrBefore.Count > 0) && (placedMarker == null))
				{
					// Descendant sorts latest MarkerTime first, so the first Before candidate is
					// the nearest one; the sort also reorders arrBefore in place.
					placedMarker = GetTopMarker(arrBefore, SortDirection.Descendant);
					placedMarkerType = MarkerPositionEnum.Before;
				}

				if((arrAfter.Count > 0) && (placedMarker == null))
				{
					// Asc sorts earliest MarkerTime first, so the first After candidate is the
					// nearest one.
					placedMarker = GetTopMarker(arrAfter, SortDirection.Asc);
					placedMarkerType = MarkerPositionEnum.After;
				}
			}
			
			if(placedMarker != null)
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		// Returns the first marker found when the markers belongs to different ports and not same port
		// based on the neceddity
		public bool FindPlacedMarkerPCIE(long nTime, int sourceHandle, int recordNumber, MarkerPositionEnum markerPosition, Hashtable lookAheadHash , out CagMarkerModel placedMarker, out MarkerPositionEnum placedMarkerType)
		{
			placedMarker = null;
			placedMarkerType = MarkerPositionEnum.After;
			
			if(markerTempColection.Count > 0 )
			{
				ArrayList arrEquals = new ArrayList();
				ArrayList arrOn = new ArrayList();
				ArrayList arrBefore = new ArrayList();
				ArrayList arrAfter = new ArrayList();

				for(int i=0; i < markerTempColection.Count; i++)
				{
					CagMarkerModel marker = (CagMarkerModel)markerTempColection[i];
					// The PCIE path checks IsModuleTrigger where the FC path checks IsTriggerType;
					// the rest matches FindPlacedMarkerFC.
					if(marker.IsModuleTrigger)
					{
						if( marker.MarkerSourceHandle == sourceHandle && marker.MarkerTriggerPacket == recordNumber)
						{
							arrEquals.Add(marker);
						}
						else if((marker.MarkerSourceHandle == -1 || marker.MarkerTriggerPacket == Int32.MinValue) && marker.MarkerTime == nTime)
						{
							arrEquals.Add(marker);
						}
						else if( marker.SpecialMarkerTime == nTime)
						{
							long packetKey = marker.MarkerSourceHandle;
							packetKey = packetKey << 32;
							packetKey += marker.MarkerTriggerPacket;
							if(!lookAheadHash.ContainsKey(packetKey))
							{
								// Before or onmarker 
								if(markerPosition == MarkerPositionEnum.Before)
								{
									arrBefore.Add(marker);
								}
								else if(markerPosition == MarkerPositionEnum.On)
								{
									arrOn.Add(marker);
								}
							}
						}
						else if( marker.SpecialMarkerTime < nTime)
						{
							if(markerPosition == MarkerPositionEnum.Before)
							{
								arrBefore.Add(marker);
							}
							else if(markerPosition == MarkerPositionEnum.On)
							{
								arrOn.Add(marker);
							}
						}
						else if(markerPosition == MarkerPositionEnum.After && marker.SpecialMarkerTime > nTime)
						{
							arrAfter.Add(marker);
						}
					}
					else
					{
						if( marker.MarkerDetailsSourceHandle != -1 && marker.MarkerDetailsSourceHandle == sourceHandle && marker.MarkerDetailsRecordNumber == recordNumber)
						{
							arrEquals.Add(marker);
						}
						else if(marker.MarkerDetailsSourceHandle == -1 && marker.MarkerTime == nTime)
						{
							arrEquals.Add(marker);
						}
						else if( marker.MarkerTime == nTime)
						{
							long packetKey = marker.MarkerDetailsSourceHandle;
							packetKey = packetKey << 32; 
							packetKey += marker.MarkerDetailsRecordNumber;
							if(!lookAheadHash.ContainsKey(packetKey))
							{
								// Before or on marker
								if(markerPosition == MarkerPositionEnum.Before)
								{
									arrBefore.Add(marker);
								}
								else if(markerPosition == MarkerPositionEnum.On)
								{
									arrOn.Add(marker);
								}
							}
						}
						else if( marker.MarkerTime < nTime)
						{
							if(markerPosition == MarkerPositionEnum.Before)
							{
								arrBefore.Add(marker);
							}
							else if(markerPosition == MarkerPositionEnum.On)
							{
								arrOn.Add(marker);
							}
						}
						else if(markerPosition == MarkerPositionEnum.After && marker.MarkerTime > nTime)
						{
							arrAfter.Add(marker);
						}
					}

				}

				foreach(CagMarkerModel m in arrEquals)
				{
					markerTempColection.Remove(m);
				}

				foreach(CagMarkerModel m in arrOn)
				{
					markerTempColection.Remove(m);
				}			
			
				foreach(CagMarkerModel m in arrBefore)
				{
					markerTempColection.Remove(m);
				}			

				foreach(CagMarkerModel m in arrAfter)
				{
					markerTempColection.Remove(m);
				}
				
				CagMarkerModel betweenMarker = null;
								
				if(arrEquals.Count > 0)
				{
					placedMarkerType = MarkerPositionEnum.On;
					placedMarker = GetTopMarker(arrEquals);
				}

				if(arrOn.Count > 0)
				{
					betweenMarker = GetTopMarker(arrOn);
					placedMarker = GetTopMarker(placedMarker, betweenMarker);

					if(placedMarker == betweenMarker)
					{
						placedMarkerType = MarkerPositionEnum.Between;
					}
					return true;
				}

				if((arrBefore.Count > 0) && (placedMarker == null))
				{
					placedMarker = GetTopMarker(arrBefore, SortDirection.Descendant);
					placedMarkerType = MarkerPositionEnum.Before;
				}

	
				if((arrAfter.Count > 0) && (placedMarker == null))
				{
					placedMarker = GetTopMarker(arrAfter, SortDirection.Asc);
					placedMarkerType = MarkerPositionEnum.After;
				}
								
			}
			
			if(placedMarker != null)
			{
				return true;
			}
			else
			{
				return false;
			}

		}

		// finds the first marker that is snapped to the time place-holder 'nTime'
		// must match source handle as well as record number inorder to be return
		public CagMarkerModel[] GetMarkerModel(long nTime, int sourceHandle, int recordNumber)
		{
			CagApplicationModel myAppModel = this.ParentModel as CagApplicationModel;
			CagPortCollectionModel myPortCollectionModel = myAppModel.PortCollectionModel;
			if(myPortCollectionModel.IsPciExpressPortType(sourceHandle))
			{
				System.Console.WriteLine("GetMarkerModel - > for pcie");
				return GetMarkerModelPCIE(nTime, sourceHandle, recordNumber);	
			}
			else
			{
				System.Console.WriteLine("GetMarkerModel - > for fc");
				return GetMarkerModelFC(nTime, sourceHandle, recordNumber);
			}
		}

		// finds the first marker that is snapped to the time place-holder 'nTime'
		// must match source handle as well as record number inorder to be return
		public CagMarkerModel[] GetMarkerModelFC(long nTime, int sourceHandle, int recordNumber)
		{
			ArrayList arrMarkers = new ArrayList();

			foreach(CagMarkerModel marker in markerTempColection )
			{
				if(marker.IsTriggerType)
				{
					if( marker.MarkerSourceHandle == sourceHandle)
					{
						if(marker.MarkerTriggerPacket == recordNumber)
						{
							arrMarkers.Add(marker);
						}
					}
					else if((marker.MarkerSourceHandle == -1 || marker.MarkerTriggerPacket == Int32.MinValue) && marker.MarkerTime == nTime)
					{
						arrMarkers.Add(marker);
					}
				}
				else
				{
					if( marker.MarkerDetailsSourceHandle != -1 )
					{
						if(marker.MarkerDetailsSourceHandle == sourceHandle && marker.MarkerDetailsRecordNumber == recordNumber)
						{
							arrMarkers.Add(marker);
						}
					}
					else if(marker.MarkerTime == nTime)
					{
						// Binds an unbound marker to the packet that first shows it at its time,
						// so later lookups match it by source and record.
						marker.SetMarkerDetails( nTime, sourceHandle, -1, recordNumber, -1);
						arrMarkers.Add(marker);
					}
				}

			}

			foreach(CagMarkerModel m in arrMarkers)
			{
				markerTempColection.Remove(m);
			}
			return (CagMarkerModel[])arrMarkers.ToArray(typeof(CagMarkerModel));		
		}

		// finds the first marker that is snapped to the time place-holder 'nTime'
		// must match source handle as well as record number inorder to be return
		public CagMarkerModel[] GetMarkerModelPCIE(long nTime, int sourceHandle, int recordNumber)
		{
			ArrayList arrMarkers = new ArrayList();

			foreach(CagMarkerModel marker in markerTempColection )
			{
				if(marker.IsModuleTrigger)
				{
					if( marker.MarkerSourceHandle == sourceHandle)
					{
						if(marker.MarkerTriggerPacket == recordNumber)
						{
							arrMarkers.Add(marker);
						}
					}
					else if((marker.MarkerSourceHandle == -1 || marker.MarkerTriggerPacket == Int32.MinValue) && marker.MarkerTime == nTime)
					{
						arrMarkers.Add(marker);
					}
				}
				else
				{
					if( marker.MarkerDetailsSourceHandle != -1 )
					{
						if(marker.MarkerDetailsSourceHandle == sourceHandle && marker.MarkerDetailsRecordNumber == recordNumber)
						{
							arrMarkers.Add(marker);
						}
					}
					else if(marker.MarkerTime == nTime)
					{
						marker.SetMarkerDetails( nTime, sourceHandle, -1, recordNumber, -1);
						arrMarkers.Add(marker);
					}
				}

			}

			foreach(CagMarkerModel m in arrMarkers)
			{
				markerTempColection.Remove(m);
			}
			return (CagMarkerModel[])arrMarkers.ToArray(typeof(CagMarkerModel));		
		}

		// finds all marker that is snapped to the time place-holder 'nTime'
		public CagMarkerModel[] GetMarkerModel(long nTime, MarkerPositionEnum markerPosition)
		{
			ArrayList arrMarkers = new ArrayList();

			foreach(CagMarkerModel marker in markerTempColection )
			{
				switch(markerPosition)
				{
					case MarkerPositionEnum.Before:
					{
						// Before takes markers at or before nTime and After takes those at or
						// after it; any other position returns nothing and removes nothing.
						if(nTime >= marker.MarkerTime)
						{
							arrMarkers.Add(marker);
						}
						break;
					}
					case MarkerPositionEnum.After:
					{
						if(nTime <= marker.MarkerTime )
						{
							arrMarkers.Add(marker);
						}
						break;
					}
				}
			}

			foreach(CagMarkerModel m in arrMarkers)
			{
				markerTempColection.Remove(m);
			}
			return (CagMarkerModel[])arrMarkers.ToArray(typeof(CagMarkerModel));		
		}

		//-----------------------------------------------------------------------
		// Gets the Correlation Group of the parent's model
		//-----------------------------------------------------------------------
		public int CorrelationGroup
		{
			get
			{
				CagApplicationModel myAppModel = this.ParentModel as CagApplicationModel;
				CagPortCollectionModel myPortCollectionModel = myAppModel.PortCollectionModel;
				return myPortCollectionModel.CorrelationGroup;
			}
		}

		//-----------------------------------------------------------------------
		// Gets the Number of Markers in Session (actual count)
		//-----------------------------------------------------------------------
		public int NumMarkers
		{
			get
			{
				return ChildrenModels.Count;
			}
		}

		//-----------------------------------------------------------------------
		// Clones the children's model ordering, and sorts the clone children's collection by time
		//-----------------------------------------------------------------------
		public ArrayList GetMarkerModelsSortedByTime()
		{
			ArrayList TmpChildrenCollection = (ArrayList) this.ChildrenModels.Clone();
			TmpChildrenCollection.Sort(new CagMarkerModelComparer(SortDirection.Asc));
			return TmpChildrenCollection;
		}

		//-------------------------------------------------------------------
		// respond to the the observered actions
		//-------------------------------------------------------------------
		public void UpdateMVC(object sender, object message)
		{
			if (message is SagCorrelationHandleChanged)
			{
				AcquireMarkerInfo();
			}
			else if (message is SagAnalyzerNewAcqDataReady)
			{
				AcquireMarkerInfo();
				// The -1 and 0 go into SagNumMarkersChanged unchanged; observers are told after
				// the reload so they read the new count.
				UpdateObservers(this, new SagNumMarkersChanged(CorrelationGroup, -1, 0));
			}
			else if (message is SagPortChangesCompleted)
			{
				AcquireMarkerInfo();
				UpdateObservers(this, new SagNumMarkersChanged(CorrelationGroup, -1, 0));
			}
		}

		//-------------------------------------------------------------------
		// when a new model is attached to this heirarchy call this method to populate all dependancies
		//-------------------------------------------------------------------
		public override void CreateDependentModelData()
		{
			AcquireMarkerInfo();
		}

		//-------------------------------------------------------------------
		// observe various actions (if any occur then we need to recapture the marker info
		//-------------------------------------------------------------------
		public override void LinkModelObservers()
		{
			// Observes the port collection, which sends the correlation-change, new-data and
			// port-change notices that UpdateMVC reloads on.
			MakeHostNofityAttachments();
 
			CagApplicationModel appModel = this.ParentModel as CagApplicationModel;
			CagPortCollectionModel portCollectionModel = appModel.PortCollectionModel;

			StartObserving(portCollectionModel);
		}

		//-------------------------------------------------------------------
		// debug methods
		//-------------------------------------------------------------------
		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}
	}

	/// <summary>
	/// Helper class used to sort at various levels on a loist of lognodes.
	/// </summary>
	public class CagMarkerModelComparer : IComparer
	{
		private SortDirection m_direction = SortDirection.Asc;

		// must have a default constructor
		public CagMarkerModelComparer()
		{
		}

		public CagMarkerModelComparer(SortDirection direction)
		{
			m_direction = direction;
		}

		/// <summary>
		/// Implementation of a IComparer work object for the Array class'es SORT routine.
		/// </summary>
		int System.Collections.IComparer.Compare(object x, object y)
		{
			CagMarkerModel left  = (CagMarkerModel) x;
			CagMarkerModel right = (CagMarkerModel) y;

			// nulls are to be placed at the end
			if (left == null && right == null)
			{
				return 0;
			}
			else if (left == null && right != null)
			{
				// Nulls are placed last in either direction.
				return (m_direction==SortDirection.Asc) ? 1 : -1;	// nulls go after node objects
			}
			else if (left != null && right == null)
			{
				return (m_direction==SortDirection.Asc) ? -1 : 1;	// nulls go after node objects
			}

			// descendant is found by swapping the left and right parameters
			if (m_direction == SortDirection.Asc)
			{
				return left.MarkerTime.CompareTo(right.MarkerTime);
			}
			else
			{
				return right.MarkerTime.CompareTo(left.MarkerTime);
			}
		}
	}
}
