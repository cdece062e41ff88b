/*
 * Keeps a list of child measurement models for the correlation group of a port collection model.
 * Whenever an observed message reports a global update, new acquisition data or completed port
 * changes, it rebuilds that list from the analyzer's marker COM object. AcquireMeasurementInfo
 * clears the children, asks the marker for the group's measurement handles, and adds a model for
 * each handle that initializes. Add, delete and move requests reach the host only while
 * MakeHostCOMCalls is true, and the local list changes only on the next rebuild.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Timers;
using System.Runtime.InteropServices;
using Agilent.BRARENIA.SPT.Tools;
using AgtAnalyzerLib;


namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
/// <summary>
/// Carries a correlation group, a measurement handle and an integer Added value; the constructor
/// stores its three arguments in that order.
/// </summary>
public struct SagNumMeasurementsChanged
{
	public int CorrelationGroup;
	public int MeasurementHandle;
	public int Added;

	// Constructor
	public SagNumMeasurementsChanged(int corrGroup_p, int measurementHandle_p, int Added_p)
	{
		CorrelationGroup = corrGroup_p;
		MeasurementHandle = measurementHandle_p;
		Added = Added_p;
	}
}
/// <summary>
/// Carries a correlation group, a measurement handle and tooltip text, stored by the constructor in
/// that order.
/// </summary>
public struct SagMeasurementTooltipChanged
{
	public int CorrelationGroup;
	public int MeasurementHandle;
	public String Tooltip;

	// Constructor
	public SagMeasurementTooltipChanged(int corrGroup_p, int measurementHandle_p, String Tooltip_p)
	{
		CorrelationGroup = corrGroup_p;
		MeasurementHandle = measurementHandle_p;
		Tooltip = Tooltip_p;
	}
}

public class CagMeasurementCollectionModel : CagModelBase, IagObserver
{
	Form m_parentForm = null;
	private bool m_MakeHostCOMCalls = false;
	private CagPortCollectionModel m_PortCollectionModel = null;

	private CagMeasurementCollectionModel() { }
	public CagMeasurementCollectionModel(string strInternalModelName, CagPortCollectionModel pcm) : base(strInternalModelName )
	{
		m_PortCollectionModel = pcm;
	}

	public CagMeasurementCollectionModel(CagMeasurementCollectionModel rhs): base(rhs) 
	{
		Copy(rhs);
	}

	/// <summary>
	/// The body is empty, so copy construction and ShallowAssignment transfer only what the base
	/// class copies.
	/// </summary>
	public void Copy(CagMeasurementCollectionModel rhs)
	{
	}

	public void ShallowAssignment(CagMeasurementCollectionModel lhs, CagMeasurementCollectionModel rhs)
	{
		if (lhs != rhs)
		{
			lhs.Copy(rhs);
			base.ShallowAssignment(lhs, rhs);
		}
	}

	/// <summary>
	/// Both arguments are cast, so passing a model of another type throws InvalidCastException; the
	/// reference comparison skips self-assignment.
	/// </summary>
	public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
	{
		CagMeasurementCollectionModel localLhs = (CagMeasurementCollectionModel) lhs;
		CagMeasurementCollectionModel localRhs = (CagMeasurementCollectionModel) rhs;
	
		if (localLhs != localRhs)
		{
			localLhs.Copy(localRhs);
			base.ShallowAssignment(localLhs, localRhs);
		}
	}

	/// <summary>
	/// With bCopyModelData true the clone comes from the copy constructor; otherwise it is a new
	/// model with the same name and port collection.
	/// </summary>
	public override CagModelBase PolymorphicClone(bool bCopyModelData)
	{
		if (bCopyModelData)
		{
			return new CagMeasurementCollectionModel(this);
		}
		else
		{
			return new CagMeasurementCollectionModel(m_strInternalModelName, m_PortCollectionModel);
		}
	}

	public void SetParentForm(Form parentForm)
	{
		m_parentForm = parentForm;
	}

	public override void CreateDependentModelData()
	{
		AcquireMeasurementInfo();
	}

	/// <summary>
	/// A correlation group of -1 empties the list without querying the host. A COMException is
	/// swallowed, which can leave the list empty or only partly filled.
	/// </summary>
	public void AcquireMeasurementInfo()
	{
		int corrGroup = CorrelationGroup;
		if ( corrGroup == -1)
		{
			RemoveAll();
			return;
		}

		int numMeasurements = 0;
		RemoveAll();

		Array measurementHandleArray = null;
		try
		{
			AgtMarker markerObj = CreateCOMObjects.GetMarker();
			markerObj.ListNumMeasurements( corrGroup, ref numMeasurements, ref measurementHandleArray );
			if (measurementHandleArray != null)
			{
				CagMeasurementModel measModel;
				foreach (int measurementHandle in measurementHandleArray)
				{
					measModel = new CagMeasurementModel( "MeasurementModel", measurementHandle );
					if ( measModel.HostInitialize( corrGroup ) )
					{
						Add( measModel );
					}
					else
					{
						// A handle whose model fails HostInitialize is deleted on the host, but
						// only while MakeHostCOMCalls is true.
						DeleteMeasurement( measurementHandle );
					}
				}
			}
		}
		catch (System.Runtime.InteropServices.COMException)
		{
		}
	}

	/// <summary>
	/// Linear search that returns the first child with a matching handle, or null if there is none.
	/// </summary>
	public CagMeasurementModel GetMeasurementModel(int MeasurementHandle)
	{
		foreach (CagMeasurementModel measModel in ChildrenModels)
		{
			if (measModel.MeasurementHandle == MeasurementHandle)
			{
				return measModel;
			}
		}
		return null;
	}

	public int CorrelationGroup
	{
		// Read through on every access, so it depends on the port collection passed to the
		// constructor being non-null.
		get { return m_PortCollectionModel.CorrelationGroup; }
	}

	public int NumMeasurements
	{
		get { return ChildrenModels.Count; }
	}

	public void AddMeasurement(int FromMarkerHandle, int ToMarkerHandle)
	{
		// Equal handles make no host call at all.
		if (FromMarkerHandle == ToMarkerHandle)	// If the handles are the same, just return
		{
			return;
		}
		if (m_MakeHostCOMCalls)
		{
			CreateCOMObjects.GetMarker().AddMeasurement( CorrelationGroup, FromMarkerHandle, ToMarkerHandle );
		}
	}

	public void DeleteMeasurement(int MeasurementHandle)
	{
		if (m_MakeHostCOMCalls)
		{
			CreateCOMObjects.GetMarker().DeleteMeasurement( CorrelationGroup, MeasurementHandle );
		}
	}

	public void MoveMeasurement(int FromMeasurementHandle, int ToMeasurementHandle, int MoveAfter)
	{
		if (m_MakeHostCOMCalls)
		{
			CreateCOMObjects.GetMarker().MoveMeasurement( CorrelationGroup, FromMeasurementHandle, ToMeasurementHandle, MoveAfter );
		}
	}

	public void DeleteAllMeasurements()
	{
		// Each deletion goes only to the host, and the children stay in the list until the next
		// AcquireMeasurementInfo. While MakeHostCOMCalls is false, nothing happens.
		foreach (CagMeasurementModel measModel in ChildrenModels)
		{
			DeleteMeasurement(measModel.MeasurementHandle);
		}
	}

	public ArrayList MeasurementModels
	{
		get	{ return ChildrenModels; }
	}

	/// <summary>
	/// Joins the tooltips of every measurement that starts or ends at the marker. For example, two
	/// matches give "A\nB", and no match gives an empty string.
	/// </summary>
	public string DeltaTimeText(int MarkerHandle)
	{
		string text = "";
		int count = 0;
		foreach (CagMeasurementModel measModel in ChildrenModels)
		{
			if (measModel.ToMarkerHandle == MarkerHandle || measModel.FromMarkerHandle == MarkerHandle)
			{
				if (count > 0)
				{
					text += "\n";
				}
				text += measModel.DeltaTimeToolTipText;
				count++;
			}
		}
		return text;
	}

	public bool  MakeHostCOMCalls
	{
		get
		{
			return m_MakeHostCOMCalls; 
		}
		set
		{
			m_MakeHostCOMCalls = value;
		}
	}

	public override void LinkModelObservers()
	{
		// Host notifications are attached first, and observing the port collection then routes its
		// messages to UpdateMVC.
		MakeHostNofityAttachments();
		StartObserving(m_PortCollectionModel);
	}

	public void UpdateMVC(object sender, object message)
	{
		// All three handled message types trigger the same full rebuild, and any other message is
		// ignored.
		if (message is SagGlobalUpdate)
		{
			AcquireMeasurementInfo();
		}
		else if (message is SagAnalyzerNewAcqDataReady)
		{
			AcquireMeasurementInfo();
		}
		else if (message is SagPortChangesCompleted)
		{
			AcquireMeasurementInfo();
		}
	}

	public override void DisplayInformation()
	{
		base.DisplayInformation();
	}
	
}

}
