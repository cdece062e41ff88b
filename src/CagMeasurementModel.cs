/*
 * Represents one time measurement between two markers in a host analyzer correlation group, with
 * the measurement and markers held as integer handles. HostInitialize turns on MakeHostCOMCalls
 * and fetches the measurement's marker handles from the COM marker object. After that,
 * AddMeasurement, DeleteMeasurement and MoveMeasurement forward to the host; before it they do
 * nothing. Marker models, and from them the delta time text, are looked up on demand in the
 * MarkerCollectionModel two levels up the model tree. The correlation group comes from the parent
 * CagMeasurementCollectionModel.
 */
using System;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public class CagMeasurementModel : CagModelBase
	{
		// Members
		private bool	m_MakeHostCOMCalls = false;
		/// <summary>
		/// int.MinValue here and in the two marker handle fields marks a handle that has not been
		/// assigned yet.
		/// </summary>
		private int	m_MeasurementHandle = int.MinValue;
		private string	m_ToolTip = "";
		private string m_DeltaTimeText = "";
		private int	m_FromMarkerHandle = int.MinValue;
		private int	m_ToMarkerHandle = int.MinValue;
		
		private CagMeasurementModel()
			: base()
		{
		}


		public CagMeasurementModel(string strInternalModelName, int handle)
			: base(strInternalModelName)
		{
			m_MeasurementHandle = handle;
		}

		public CagMeasurementModel(CagMeasurementModel rhs)
			: base(rhs)
		{
			Copy(rhs);
		}

		public void Copy(CagMeasurementModel rhs)
		{
			// Host calls always start off on a copy, so a model filled by the copy constructor or
			// ShallowAssignment does not reach the host until HostInitialize runs.
			m_MakeHostCOMCalls	= false;
			m_MeasurementHandle	= rhs.m_MeasurementHandle;
			m_DeltaTimeText		= rhs.m_DeltaTimeText;
			m_ToolTip			= rhs.m_ToolTip;
			m_FromMarkerHandle  = rhs.m_FromMarkerHandle;
			m_ToMarkerHandle	= rhs.m_ToMarkerHandle;
		}

		public void ShallowAssignment(
			CagMeasurementModel lhs,
			CagMeasurementModel rhs)
		{
			if (lhs != rhs)
			{
				lhs.Copy(rhs);
				base.ShallowAssignment(lhs, rhs);
			}
		}

		public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
		{
			CagMeasurementModel lhsObj = (CagMeasurementModel)lhs;
			CagMeasurementModel rhsObj = (CagMeasurementModel)rhs;

			if (lhsObj != rhsObj)
			{
				lhsObj.Copy(rhsObj);
				base.ShallowAssignment(lhsObj, rhsObj);
			}
		}

		/// <summary>
		/// Without model data, the clone keeps only the name and the measurement handle. Its marker
		/// handles and tooltip are left at their defaults.
		/// </summary>
		public override CagModelBase PolymorphicClone(bool bCopyModelData) 
		{  
			if (bCopyModelData)
				return new CagMeasurementModel(this);
			else
				return new CagMeasurementModel(m_strInternalModelName, m_MeasurementHandle);
		}

		// Implementation

		public string MeasurementToolTip
		{
			get
			{
				return m_ToolTip;
			}
			set 
			{
				m_ToolTip = value;
			}
		}

		public string DeltaTimeText
		{
			get 
			{ 
				// Worked out on each read as the To marker time minus the From marker time, then
				// formatted by EngineeringTimeFormat. A From marker later than the To marker gives
				// a negative difference.
				return CagStringUtils.EngineeringTimeFormat(ToMarkerModel.MarkerTime - FromMarkerModel.MarkerTime);
			}
		}

		public string DeltaTimeToolTipText
		{
			get 
			{ 
				return FromMarkerModel.MarkerName + " to " + ToMarkerModel.MarkerName + " = " + DeltaTimeText;
			}
		}

		public void AddMeasurement(int FromMarkerHandle, int ToMarkerHandle)
		{
			// Passes the handles given as arguments, not the ones stored in this model.
			if (MakeHostCOMCalls)
			{
				CreateCOMObjects.GetMarker().AddMeasurement(
					CorrGroup, 
					FromMarkerHandle, 
					ToMarkerHandle);
			}
		}

		public void DeleteMeasurement()
		{
			if (MakeHostCOMCalls)
			{
				CreateCOMObjects.GetMarker().DeleteMeasurement(
					CorrGroup,
					MeasurementHandle);
			}
		}



		public void MoveMeasurement(
			int FromMeasurementHandle, 
			int ToMeasurementHandle,
			int MoveAfter)
		{
			if (MakeHostCOMCalls)
			{
				CreateCOMObjects.GetMarker().MoveMeasurement(
					CorrGroup,
					FromMeasurementHandle,
					ToMeasurementHandle,
					MoveAfter);
			}
		}

		public int FromMarkerHandle
		{
			get{return m_FromMarkerHandle;}
			set{m_FromMarkerHandle = value;}
		}

		public int ToMarkerHandle
		{
			get{return m_ToMarkerHandle;}
			set{m_ToMarkerHandle = value;}
		}

		public CagMarkerModel ToMarkerModel
		{
			get 
			{ 
				// The relative path requires a MarkerCollectionModel two levels above this model.
				// The cast throws if the model found there is some other type.
				CagMarkerCollectionModel MCM = (CagMarkerCollectionModel)Access("../../MarkerCollectionModel", true);
				return MCM.GetMarkerModel(
					m_ToMarkerHandle);
			}
		}

		public CagMarkerModel FromMarkerModel
		{
			get 
			{ 
				CagMarkerCollectionModel MCM = (CagMarkerCollectionModel)Access("../../MarkerCollectionModel", true);
				return MCM.GetMarkerModel(
					m_FromMarkerHandle);
			}
		}

		public int MeasurementHandle
		{
			get{return m_MeasurementHandle;}
			set{m_MeasurementHandle = value;}
		}

		public override void DisplayInformation()
		{
			base.DisplayInformation();
		}

		public bool MakeHostCOMCalls
		{
			get{return m_MakeHostCOMCalls;}
			set{m_MakeHostCOMCalls = value;}
		}

		private int CorrGroup
		{
			// Requires the parent to be a CagMeasurementCollectionModel; otherwise the cast
			// throws.
			get{return ((CagMeasurementCollectionModel)ParentModel).CorrelationGroup;}
		}

		public bool HostInitialize(int corrGroup_p)
		{
			MakeHostCOMCalls = true;

			AgtAnalyzerLib.AgtMarker marker = CreateCOMObjects.GetMarker();
			m_ToolTip = "";

			// These queries use the corrGroup_p argument rather than the CorrGroup property.
			m_DeltaTimeText = marker.GetDeltaTimeText(
				corrGroup_p,
				m_MeasurementHandle);

			int fromMarkerHandle;
			int toMarkerHandle;
			marker.GetMeasurementHandles(
				corrGroup_p, 
				m_MeasurementHandle, 
				out fromMarkerHandle, 
				out toMarkerHandle);

			m_FromMarkerHandle = fromMarkerHandle;
			m_ToMarkerHandle = toMarkerHandle;

			int numMarkers = 0;
			int i = 0;
			Array markers;

			marker.ListNumMarkers(
				corrGroup_p,
				out numMarkers,
				out markers);

			// Counts the group's markers that match either handle, and the method returns true
			// only for a count of exactly 2. Both markers present gives 2 and true; one deleted
			// gives 1 and false. A null array gives 0. From equal to To matches each entry at most
			// once, so it gives false unless the list repeats that handle.
			if (markers != null)
				foreach (int handle in markers)
				{
					// The marker handle is of type int
					if (handle == m_ToMarkerHandle || handle == m_FromMarkerHandle)
						i++;
				}

			if (i != 2)
				return false;
			else
				return true;
		}
	}
}
