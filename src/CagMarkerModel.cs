/*
 * Holds a local copy of one analyzer marker's properties, addressed on the host by its handle and
 * by the correlation group of its parent marker collection. While MakeHostCOMCalls is true, the
 * colour, name, comment and time setters, the SetMarkerDetails methods and the stacking methods
 * also send each change to the host marker object from CreateCOMObjects.GetMarker(). The NHC
 * members and the ALLOW flags change only local fields. HostInitialize turns host calls on and
 * loads every field from the host. Copy, ShallowAssignment and PolymorphicClone duplicate markers,
 * and CompareTo sorts them by name.
 */
using System;
using System.Drawing;
using System.Timers;
using System.Runtime.InteropServices;
using Agilent.BRARENIA.SPT.Tools;
using System.Windows.Forms;
using AgtAnalyzerLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
public class CagMarkerModel : CagModelBase
{
	/// <summary>
	/// Off by default, so a new or cloned model makes no host calls until HostInitialize or the
	/// MakeHostCOMCalls setter turns them on.
	/// </summary>
	private bool m_MakeHostCOMCalls = false;
	/// <summary>
	/// Int32.MinValue and Int64.MinValue in these fields mean "not set"; SpecialMarkerTime and
	/// MarkerTriggerPacket test for those values.
	/// </summary>
	private int m_MarkerHandle = Int32.MinValue;
	private Color m_BG_Color = Color.FromArgb(0, 0, 0);
	private Color m_FG_Color = Color.FromArgb(0, 0, 0);
	private bool m_MarkerMoveable = false;
	private string m_MarkerName = "";
	private string m_MarkerComment = "";
	private int m_MarkerStackingOrder = Int32.MinValue;
	private long m_MarkerTime = Int64.MinValue;
	private long m_SpecialMarkerTime = Int64.MinValue;
	private EagSubType m_MarkerSubType = EagSubType.eagSubTypeNone;
	private int m_MarkerSourceHandle = Int32.MinValue;
	/// <summary>
	/// The details fields use -1 for "none", and the SetMarkerDetails methods fall back to -1 when
	/// the host rejects a call.
	/// </summary>
	private int m_MarkerDetailsSourceHandle = -1;
	private int m_MarkerDetailsRecordNumber = -1;
	private int m_MarkerDetailsChannelNumber = -1;
	private int m_MarkerDetailsNestingLevel = -1;

	// Options to allow/disallow convenient modifcations from GUI
	private bool _ALLOW_RENAME = false;
	private bool _ALLOW_FOREGROUND_COLOR = false;
	private bool _ALLOW_DELETE = false;
	private bool _ALLOW_COMMENTS = false;
	private bool _ALLOW_BACKGROUND_COLOR = false;

	/// <summary>
	/// Private, so outside code must always supply a model name and a handle.
	/// </summary>
	private CagMarkerModel() { }
	public CagMarkerModel(string strInternalModelName, int handle): base(strInternalModelName)
	{
		m_MarkerHandle = handle;
	}

	/// <summary>
	/// Copy runs while this new model still has host calls off, so its property setters change only
	/// local fields here.
	/// </summary>
	public CagMarkerModel(CagMarkerModel rhs): base(rhs)
	{
		Copy(rhs);
	}

	/// <summary>
	/// Assigns plain fields directly and the listed properties through their setters. Those setters
	/// send changes to the host when this model has host calls on, and skip equal values. The
	/// host-call flag itself is not copied.
	/// </summary>
	public void Copy(CagMarkerModel rhs)
	{
		m_SpecialMarkerTime = rhs.m_SpecialMarkerTime;
		m_MarkerSourceHandle = rhs.m_MarkerSourceHandle;
		m_MarkerDetailsSourceHandle = rhs.m_MarkerDetailsSourceHandle;
		m_MarkerDetailsRecordNumber = rhs.m_MarkerDetailsRecordNumber;
		m_MarkerDetailsChannelNumber = rhs.m_MarkerDetailsChannelNumber;
		m_MarkerDetailsNestingLevel = rhs.m_MarkerDetailsNestingLevel;
		m_MarkerSubType = rhs.m_MarkerSubType;

		MarkerHandle = rhs.m_MarkerHandle;

		BackgroundMarkerColor = rhs.m_BG_Color;	// CAG LOCK
		ForegroundMarkerColor = rhs.m_FG_Color;	// CAG LOCK
		MarkerMoveable = rhs.m_MarkerMoveable;	// CAG LOCK
		MarkerName = rhs.m_MarkerName;	// CAG LOCK
		MarkerComment = rhs.m_MarkerComment;	// CAG LOCK
		MarkerStackingOrder = rhs.m_MarkerStackingOrder;	// CAG LOCK
		// The time goes through SetMarkerDetails only when it differs, because that call also
		// contacts the host and sets every details field to -1.
		if ( MarkerTime != rhs.m_MarkerTime )
		{
			SetMarkerDetails( rhs.m_MarkerTime, -1, -1, -1, -1 );	// CAG LOCK
		}

		ALLOW_RENAME = rhs._ALLOW_RENAME;
		ALLOW_FOREGROUND_COLOR = rhs._ALLOW_FOREGROUND_COLOR;
		ALLOW_DELETE = rhs._ALLOW_DELETE;
		ALLOW_COMMENTS = rhs._ALLOW_COMMENTS;
		ALLOW_BACKGROUND_COLOR = rhs._ALLOW_BACKGROUND_COLOR;

		// Copied a second time because the SetMarkerDetails call above may have overwritten the
		// details fields with -1.
		m_SpecialMarkerTime = rhs.m_SpecialMarkerTime;
		m_MarkerSourceHandle = rhs.m_MarkerSourceHandle;
		m_MarkerDetailsSourceHandle = rhs.m_MarkerDetailsSourceHandle;
		m_MarkerDetailsRecordNumber = rhs.m_MarkerDetailsRecordNumber;
		m_MarkerDetailsChannelNumber = rhs.m_MarkerDetailsChannelNumber;
		m_MarkerDetailsNestingLevel = rhs.m_MarkerDetailsNestingLevel;
		m_MarkerSubType = rhs.m_MarkerSubType;
	}

	/// <summary>
	/// Copies rhs into lhs and then the base state, and does nothing when the two compare equal.
	/// </summary>
	public void ShallowAssignment(CagMarkerModel lhs, CagMarkerModel rhs)
	{
		if (lhs != rhs)
		{
			lhs.Copy(rhs);
			base.ShallowAssignment(lhs, rhs);
		}
	}

	public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
	{
		// Casts both arguments, so passing any other model type throws InvalidCastException.
		CagMarkerModel localLhs = (CagMarkerModel) lhs;
		CagMarkerModel localRhs = (CagMarkerModel) rhs;

		if (localLhs != localRhs)
		{
			localLhs.Copy(localRhs);
			base.ShallowAssignment(localLhs, localRhs);
		}
	}

	public override CagModelBase PolymorphicClone(bool bCopyModelData)
	{
		// With bCopyModelData false, only the internal model name and the handle carry over; every
		// other field keeps its initial "not set" value.
		if (bCopyModelData)
		{
			return new CagMarkerModel(this);
		}
		else
		{
			return new CagMarkerModel(m_strInternalModelName, m_MarkerHandle);
		}
	}

	// Offical properties
	public Color BackgroundMarkerColor
	{
		get
		{
			return m_BG_Color; 
		}
		set
		{
			if (m_BG_Color != value)
			{
				m_BG_Color = value;
				if (m_MakeHostCOMCalls)
				{
					// Only R, G and B are sent, so the alpha channel does not reach the host.
					CreateCOMObjects.GetMarker().SetMarkerColor( CorrGroup, m_MarkerHandle, EAgtMarkerColorPlacement.eagBackground, m_BG_Color.R, m_BG_Color.G, m_BG_Color.B );
				}
			}
		}
	}

	// NHC == No Host Calls
	public Color BackgroundMarkerColorNHC
	{
		get
		{
			return m_BG_Color; 
		}
		set
		{
			if (m_BG_Color != value)
			{
				m_BG_Color = value;
			}
		}
	}

	public Color ForegroundMarkerColor
	{
		get
		{
			return m_FG_Color; 
		}
		set
		{
			if (m_FG_Color != value)
			{
				m_FG_Color = value;
				if (m_MakeHostCOMCalls)
				{
					CreateCOMObjects.GetMarker().SetMarkerColor( CorrGroup, m_MarkerHandle, EAgtMarkerColorPlacement.eagText, m_FG_Color.R, m_FG_Color.G, m_FG_Color.B );
				}
			}
		}
	}

	// NHC == No Host Calls
	public Color ForegroundMarkerColorNHC
	{
		get
		{
			return m_FG_Color; 
		}
		set
		{
			if (m_FG_Color != value)
			{
				m_FG_Color = value;
			}
		}
	}

	public bool  MarkerMoveable
	{
		get
		{
			return m_MarkerMoveable; 
		}
		set
		{
			if (m_MarkerMoveable != value)
			{
				m_MarkerMoveable = value;
			}
		}
	}

	public string  MarkerName
	{
		get
		{
			return m_MarkerName; 
		}
		set
		{
			if (m_MarkerName != value)
			{
				m_MarkerName = value;
				if (m_MakeHostCOMCalls)
				{			
					CreateCOMObjects.GetMarker().MarkerPropSetString( CorrGroup , m_MarkerHandle , EAgtMarkerPropString.eagName , m_MarkerName );
				}
			}
		}
	}

	// NHC == No Host Calls
	public string  MarkerNameNHC
	{
		get
		{
			return m_MarkerName; 
		}
		set
		{
			if (m_MarkerName != value)
			{
				m_MarkerName = value;
			}
		}
	}

	public string ShortMarkerName
	{
		get
		{
			// Returns the first three characters; for example, "Trigger" gives "Tri". Names of
			// three characters or fewer come back whole.
			string shortName = m_MarkerName;
			if (m_MarkerName.Length > 3)
			{
				shortName = m_MarkerName.Substring( 0, 3 );
			}
			return shortName;
		}
	}

	public string  MarkerComment
	{
		get
		{
			return m_MarkerComment; 
		}
		set
		{
			if (m_MarkerComment != value)
			{
				m_MarkerComment = value;
				if (m_MakeHostCOMCalls)
				{
					CreateCOMObjects.GetMarker().MarkerPropSetString( CorrGroup , m_MarkerHandle , EAgtMarkerPropString.eagComment , m_MarkerComment );
				}
			}
		}
	}

	// NHC == No Host Calls
	public string  MarkerCommentNHC
	{
		get
		{
			return m_MarkerComment; 
		}
		set
		{
			if (m_MarkerComment != value)
			{
				m_MarkerComment = value;
			}
		}
	}

	public string MarkerDisplayName(int maxLength)
	{
		// Appends " - " and the comment when there is one, then cuts the result to maxLength. For
		// example, name M1, comment start and maxLength 6 give "M1 - s". A negative maxLength
		// makes Substring throw.
		string displayMarkerName = m_MarkerName;
		if (m_MarkerComment.Length > 0)
		{
			displayMarkerName += " - " + m_MarkerComment;
		}
		if (displayMarkerName.Length > maxLength)
		{
			displayMarkerName = displayMarkerName.Substring( 0, maxLength );
		}
		return displayMarkerName;
	}

	public string MarkerDisplayNameWithTime(int maxLength)
	{
		// Puts " = " and the time relative to the timestamp origin after the name, so truncation
		// removes the comment first and then the time.
		string displayMarkerName = m_MarkerName + " = " + DisplayTimeEngineeringFormat;
		if (m_MarkerComment.Length > 0)
		{
			displayMarkerName += " - " + m_MarkerComment;
		}
		if (displayMarkerName.Length > maxLength)
		{
			displayMarkerName = displayMarkerName.Substring( 0, maxLength );
		}
		return displayMarkerName;
	}

	public int  MarkerStackingOrder
	{
		get
		{
			return m_MarkerStackingOrder; 
		}
		set
		{
			// Stores the value locally only, with no host call even while host calls are on.
			m_MarkerStackingOrder = value;
		}
	}

	public long  DisplayTime
	{
		get
		{	
			CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
			// Gives the time relative to the application's TimestampOrigin; for example, an origin
			// of 1000 and a marker time of 1500 give 500. The setter adds the origin back and goes
			// through MarkerTime, so the host is updated.
			return m_MarkerTime - appModel.TimestampOrigin;
		}
		set
		{
			CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
			MarkerTime = value + appModel.TimestampOrigin;
		}
	}

	public string DisplayTimeEngineeringFormat
	{
		get
		{
			CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
			return CagStringUtils.EngineeringTimeFormat( m_MarkerTime - appModel.TimestampOrigin );
		}
	}

	public long  MarkerTime
	{
		get
		{
			return m_MarkerTime; 
		}
		set
		{
			// Has no equality check, so every assignment calls the host while host calls are on.
			// The details fields are left as they were.
			m_MarkerTime = value;
			if (m_MakeHostCOMCalls)
			{
				CreateCOMObjects.GetMarker().SetMarkerTimePos64( CorrGroup, m_MarkerHandle, m_MarkerTime );
			}
		}
	}

	public long SpecialMarkerTime
	{
		get
		{
			// For module and system trigger markers, fetches the timestamp of the source port's
			// trigger packet once and caches it. While the cache stays at Int64.MinValue, the
			// plain marker time is returned instead. That happens when the source is unset or -1,
			// when no port is found, or when the port returns that value. Outside this getter,
			// only Copy changes the cache.
			if(IsTriggerType)
			{
				if( m_SpecialMarkerTime == Int64.MinValue && m_MarkerSourceHandle != Int32.MinValue && m_MarkerSourceHandle != -1 )
				{
					CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
					CagPortModel portModel = appModel.PortCollectionModel.GetPortModel( m_MarkerSourceHandle );
					if( portModel != null)
					{
						m_SpecialMarkerTime = portModel.GetTimestamp( m_MarkerSourceHandle, MarkerTriggerPacket );
					}
				}
				if( m_SpecialMarkerTime != Int64.MinValue )
				{
					return m_SpecialMarkerTime;
				}
			}
			return m_MarkerTime;
		}
	}

	public int MarkerTimeUpper
	{
		get
		{
			// Returns the high 32 bits of the 64-bit time; for 0x100000002 this gives 1, and
			// MarkerTimeLower gives 2.
			return (int)(m_MarkerTime >> 32);
		}
	}

	public int MarkerTimeLower
	{
		get
		{
			// The low word is cast to int, so values with bit 31 set come out negative; for
			// example, 0xFFFFFFFF becomes -1.
			return (int)(m_MarkerTime & 0xFFFFFFFF);
		}
	}

	// NHC == No Host Calls
	public long  MarkerTimeNHC
	{
		get
		{
			return m_MarkerTime; 
		}
		set
		{
			if (m_MarkerTime != value)
			{
				m_MarkerTime = value;
			}
		}
	}

	public EagSubType MarkerSubType
	{
		get	{ return m_MarkerSubType; }
		set
		{
			if (m_MarkerSubType != value)
			{
				m_MarkerSubType = value;
			}
		}
	}

	public int MarkerSourceHandle
	{
		get
		{
			return m_MarkerSourceHandle;
		}
		set
		{
			if (m_MarkerSourceHandle != value)
			{
				m_MarkerSourceHandle = value;
			}
		}
	}

	public int MarkerTriggerPacket
	{
		get
		{
			// Returns Int32.MinValue when there is no source handle or no port model for it.
			if (m_MarkerSourceHandle != Int32.MinValue)
			{
				CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
				CagPortModel portModel = appModel.PortCollectionModel.GetPortModel( m_MarkerSourceHandle );
				if(portModel != null)
				{
					return portModel.TriggerPacket;
				}
			}
			return Int32.MinValue;
		}
	}

	/// <summary>
	/// The five ALLOW flags are plain local values. Setting them sends nothing to the host, and
	/// only HostInitialize reads them from the host.
	/// </summary>
	public bool ALLOW_BACKGROUND_COLOR
	{
		get
		{
			return _ALLOW_BACKGROUND_COLOR; 
		}
		set
		{
			_ALLOW_BACKGROUND_COLOR = value;
		}
	}

	public bool ALLOW_COMMENTS
	{
		get
		{
			return _ALLOW_COMMENTS; 
		}
		set
		{
			_ALLOW_COMMENTS = value;
		}
	}

	public bool ALLOW_DELETE
	{
		get
		{
			return _ALLOW_DELETE; 
		}
		set
		{
			_ALLOW_DELETE = value;
		}
	}

	public bool ALLOW_FOREGROUND_COLOR
	{
		get
		{
			return _ALLOW_FOREGROUND_COLOR; 
		}
		set
		{
			_ALLOW_FOREGROUND_COLOR = value;
		}
	}

	public bool ALLOW_RENAME
	{
		get
		{
			return _ALLOW_RENAME; 
		}
		set
		{
			_ALLOW_RENAME = value;
		}
	}

	// NHC == No Host Calls - used for data not stored by analyzer board
	public void SetMarkerDetailsNHC(int channel, int recordNumber, int nestingLevel)
	{
		// Changes the channel, record and nesting level only; the details source handle and the
		// host stay as they were.
		m_MarkerDetailsChannelNumber = channel;
		m_MarkerDetailsRecordNumber = recordNumber;
		m_MarkerDetailsNestingLevel = nestingLevel;
	}

	public void SetMarkerDetails(int sourceHandle, int channel, int recordNumber, int nestingLevel)
	{
		m_MarkerDetailsSourceHandle = sourceHandle;
		m_MarkerDetailsChannelNumber = channel;
		m_MarkerDetailsRecordNumber = recordNumber;
		m_MarkerDetailsNestingLevel = nestingLevel;

		if (m_MakeHostCOMCalls)
		{
			// Turns the handle into the port's SourceString for the host, or an empty string when
			// the handle is -1 or has no port. With CorrGroup at -1, nothing is sent and the new
			// values stay. If the host throws a COMException, all four detail fields go back to
			// -1.
			string sourceString = "";
			if (m_MarkerDetailsSourceHandle != -1)
			{
				CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
				CagPortModel portModel = appModel.PortCollectionModel.GetPortModel( m_MarkerDetailsSourceHandle );
				if(portModel != null)
				{
					sourceString = portModel.SourceString;
				}
			}
			if ( CorrGroup != -1 )
			{
				try {
					CreateCOMObjects.GetMarker().SetMarkerDetails( CorrGroup, m_MarkerHandle, sourceString, m_MarkerDetailsChannelNumber, m_MarkerDetailsRecordNumber, m_MarkerDetailsNestingLevel );
				}
				catch (System.Runtime.InteropServices.COMException)
				{
					m_MarkerDetailsSourceHandle = -1;
					m_MarkerDetailsChannelNumber = -1;
					m_MarkerDetailsRecordNumber = -1;
					m_MarkerDetailsNestingLevel = -1;
				}
			}
		}
	}

	/// <summary>
	/// Works like the four-argument overload, but also sets the time and sends time and details
	/// together in one host call. After a COMException the details are reset to -1, while the new
	/// time is kept.
	/// </summary>
	public void SetMarkerDetails(long time, int sourceHandle, int channel, int recordNumber, int nestingLevel)
	{
		m_MarkerDetailsSourceHandle = sourceHandle;
		m_MarkerDetailsChannelNumber = channel;
		m_MarkerDetailsRecordNumber = recordNumber;
		m_MarkerDetailsNestingLevel = nestingLevel;
		m_MarkerTime = time;

		if (m_MakeHostCOMCalls)
		{
			string sourceString = "";
			if (m_MarkerDetailsSourceHandle != -1)
			{
				CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
				CagPortModel portModel = appModel.PortCollectionModel.GetPortModel( m_MarkerDetailsSourceHandle );
				if(portModel != null)
				{
					sourceString = portModel.SourceString;
				}
			}
			if ( CorrGroup != -1 )
			{
				try {
					CreateCOMObjects.GetMarker().SetMarkerTimePos64Ex( CorrGroup, m_MarkerHandle, sourceString, m_MarkerDetailsChannelNumber, m_MarkerDetailsRecordNumber, m_MarkerDetailsNestingLevel, m_MarkerTime );
				}
				catch (System.Runtime.InteropServices.COMException)
				{
					m_MarkerDetailsSourceHandle = -1;
					m_MarkerDetailsChannelNumber = -1;
					m_MarkerDetailsRecordNumber = -1;
					m_MarkerDetailsNestingLevel = -1;
				}
			}
		}
	}

	/// <summary>
	/// Refreshes the channel, record and nesting level from the host. The source string the host
	/// returns is dropped, so MarkerDetailsSourceHandle keeps its value.
	/// </summary>
	public void ObtainMarkerDetails()
	{
		string dummy = null;
		if (m_MakeHostCOMCalls && CorrGroup != -1)
		{
			CreateCOMObjects.GetMarker().GetMarkerDetails( CorrGroup, m_MarkerHandle, ref dummy, ref m_MarkerDetailsChannelNumber, ref m_MarkerDetailsRecordNumber, ref m_MarkerDetailsNestingLevel  );
		}
	}

	public int MarkerDetailsSourceHandle
	{
		get
		{
			return m_MarkerDetailsSourceHandle;
		}
	}

	public int MarkerDetailsRecordNumber
	{
		get
		{
			return m_MarkerDetailsRecordNumber;
		}
	}

	public string MeasurementTooltip
	{
		get
		{
			CagMeasurementCollectionModel measModel =
				CagApplicationMgr.GetInstance().ApplicationModel.MeasurementCollectionModel;
			// The text comes from the application's measurement collection, looked up by this
			// marker's handle.
			return measModel.DeltaTimeText( m_MarkerHandle );
		}
	}

	public bool IsModuleTrigger
	{
		get	{	return (m_MarkerSubType == EagSubType.eagSubTypeModuleTrigger); }
	}
	public bool IsSystemTrigger
	{
		get	{	return (m_MarkerSubType ==  EagSubType.eagSubTypeSystemTrigger); }
	}
	public bool IsTriggerType
	{
		// True for module and system triggers; SpecialMarkerTime uses it to decide whether to look
		// up a trigger timestamp.
		get	{	return (IsModuleTrigger || IsSystemTrigger); }
	}
	public bool IsGeneralMarker
	{
		get	{	return (m_MarkerSubType ==  EagSubType.eagSubTypeNone); }
	}

	public int MarkerHandle
	{
		get { return m_MarkerHandle; }
		// Changes only which host marker later calls address; nothing is sent.
		set { m_MarkerHandle = value; }
	}


	/// <summary>
	/// Tells only the host; the local MarkerStackingOrder is left unchanged until the next
	/// HostInitialize reads it again.
	/// </summary>
	public void RaiseToTopOfStackingOrder()
	{
		if (m_MakeHostCOMCalls)
		{
			if (CorrGroup != -1)
			{
				CreateCOMObjects.GetMarker().RaiseToTopOfStackingOrder( CorrGroup, m_MarkerHandle );
			}
		}
	}

	public void LowerToBottomOfStackingOrder()
	{
		if (m_MakeHostCOMCalls)
		{
			if (CorrGroup != -1)
			{
				CreateCOMObjects.GetMarker().LowerToBottomOfStackingOrder( CorrGroup, m_MarkerHandle );
			}
		}
	}

	public override void DisplayInformation()
	{
		base.DisplayInformation();
  	}
	
	public bool MakeHostCOMCalls
	{
		set { m_MakeHostCOMCalls = value; }
		get { return m_MakeHostCOMCalls; }
	}

	int CorrGroup
	{
		get
		{
			// The parent must be a CagMarkerCollectionModel: any other parent type throws
			// InvalidCastException, and a null parent throws NullReferenceException. The detail
			// and stacking methods treat -1 as "no group" and skip the host, but the colour, name,
			// comment and time setters do not check it.
			return ((CagMarkerCollectionModel) ParentModel).CorrelationGroup;
		}
	}
	
	/// <summary>
	/// Turns host calls on first, but writes fields directly instead of through setters, so loading
	/// sends nothing back. All reads use the corrGroup_p argument rather than the parent's
	/// CorrelationGroup.
	/// </summary>
	public void HostInitialize(int corrGroup_p)
	{
		MakeHostCOMCalls = true;
		AgtMarker markerObj = CreateCOMObjects.GetMarker();

		// Get the marker position
		m_MarkerTime = markerObj.GetMarkerTimePos64(corrGroup_p, m_MarkerHandle);

		// Get the marker moveable property
		if ( markerObj.MarkerCapabilityGet(corrGroup_p, m_MarkerHandle, EAgtMarkerCapability.eagMarkerCapabilityMovable) == 0 )
			m_MarkerMoveable = false;
		else
			m_MarkerMoveable = true;

		// Get the marker time
		m_MarkerTime = markerObj.GetMarkerTimePos64(corrGroup_p, m_MarkerHandle);

		// Get the marker fg color
		int r = 0;
		int g = 0;
		int b = 0;
		markerObj.GetMarkerColor(corrGroup_p, m_MarkerHandle, EAgtMarkerColorPlacement.eagText, ref r, ref g, ref b);
		m_FG_Color = Color.FromArgb(r, g, b);

		// Get the marker bg color
		markerObj.GetMarkerColor(corrGroup_p, m_MarkerHandle, EAgtMarkerColorPlacement.eagBackground, ref r, ref g, ref b);
		m_BG_Color = Color.FromArgb(r, g, b);

		// Get the marker comment
		m_MarkerComment = markerObj.MarkerPropGetString( corrGroup_p, m_MarkerHandle, EAgtMarkerPropString.eagComment );

		// Get the marker name
		m_MarkerName = markerObj.MarkerPropGetString( corrGroup_p, m_MarkerHandle, EAgtMarkerPropString.eagName );

		// Get the marker stacking order
		m_MarkerStackingOrder = markerObj.GetStackingOrder( corrGroup_p, m_MarkerHandle );

		// Determine the marker sub type
		m_MarkerSubType = markerObj.MarkerSubTypeGet( corrGroup_p, m_MarkerHandle );

		// Determine the marker source handle
		m_MarkerSourceHandle = markerObj.GetMarkerSourceHandle( corrGroup_p, m_MarkerHandle );

		// Determine the marker details
		string details_source = null;
		markerObj.GetMarkerDetails( corrGroup_p, m_MarkerHandle, ref details_source, ref m_MarkerDetailsChannelNumber, ref m_MarkerDetailsRecordNumber, ref m_MarkerDetailsNestingLevel );

		CagApplicationModel appModel = CagApplicationMgr.GetInstance().ApplicationModel;
		CagPortCollectionModel portColModel = appModel.PortCollectionModel;

		// Determine analyzer source handle corresponding to GetMarkerSourceHandle
		CagPortModel portModel = portColModel.GetPortModel( m_MarkerSourceHandle);
		// When a port model matches, the host's source handle is replaced by that port's
		// DataSourceHandle; otherwise the host value is kept.
		if(portModel != null)
		{
			m_MarkerSourceHandle = portModel.DataSourceHandle;
		}

		// Determine analyzer source handle corresponding to GetMarkerDetails.source
		m_MarkerDetailsSourceHandle = -1;
		// The details source comes back as a name. A matching port supplies the details source
		// handle, and also fills in the marker source handle when that is still -1 or
		// Int32.MinValue.
		if(details_source.Length > 0)
		{
			CagPortModel portModel2 = portColModel.GetPortModel( details_source);
			if(portModel2 != null)
			{
				m_MarkerDetailsSourceHandle = portModel2.DataSourceHandle;
				// If we made it here, and there's no source handle for the marker, use the marker details version
				if( m_MarkerSourceHandle == -1 || m_MarkerSourceHandle == Int32.MinValue)
				{
					m_MarkerSourceHandle = m_MarkerDetailsSourceHandle;
				}
			}
		}

		// The host returns a number for each capability, and Convert.ToBoolean turns any nonzero
		// value into true.
		_ALLOW_RENAME = Convert.ToBoolean(markerObj.MarkerCapabilityGet(corrGroup_p, m_MarkerHandle, EAgtMarkerCapability.eagMarkerCapabilityRename));
		_ALLOW_FOREGROUND_COLOR = Convert.ToBoolean(markerObj.MarkerCapabilityGet(corrGroup_p, m_MarkerHandle, EAgtMarkerCapability.eagMarkerCapabilityForegroundColor));
		_ALLOW_DELETE = Convert.ToBoolean(markerObj.MarkerCapabilityGet(corrGroup_p, m_MarkerHandle, EAgtMarkerCapability.eagMarkerCapabilityDeletable));
		_ALLOW_COMMENTS = Convert.ToBoolean(markerObj.MarkerCapabilityGet(corrGroup_p, m_MarkerHandle, EAgtMarkerCapability.eagMarkerCapabilityComments));
		_ALLOW_BACKGROUND_COLOR = Convert.ToBoolean(markerObj.MarkerCapabilityGet(corrGroup_p, m_MarkerHandle, EAgtMarkerCapability.eagMarkerCapabilityBackgroundColor));

	}

    // Sorting markers by compairing names.
    public override int CompareTo( object obj )
    {
        // Only objects of exactly this runtime type can be compared: a subclass or any other type
        // throws ArgumentException, and a null obj throws NullReferenceException at GetType. Names
        // are compared with string.CompareTo, which is culture-sensitive.
        if ( obj.GetType() != this.GetType() )
        throw new System.ArgumentException( "object of different types not supported to be compared." );

        CagMarkerModel lhs_marker = this;
        CagMarkerModel rhs_marker = (CagMarkerModel) obj;

        return lhs_marker.m_MarkerName.CompareTo( rhs_marker.m_MarkerName );
    }
}

}
