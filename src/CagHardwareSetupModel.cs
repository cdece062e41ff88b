using System;
using System.Collections;

using Agilent.BRARENIA.SPT.Tools;


namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
  //======================================================================
  /// <summary>
  /// The holding class that contain lane informatrion reversed
  /// </summary>
  //======================================================================
  public struct SagLaneReversal
  {
    /// <summary>
    /// In default(SagLaneReversal) both tables are null.
    /// </summary>
    private Hashtable m_laneA;
    private Hashtable m_laneB;
    private int m_PortHandle;

    //======================================================================
    /// LaneA 
    //======================================================================
    public Hashtable LaneA { get { return m_laneA; } }

    //======================================================================
    /// LaneB 
    //======================================================================
    public Hashtable LaneB { get { return m_laneB; } }

    //======================================================================
    /// PortHandle 
    //======================================================================
    public int PortHandle { get { return m_PortHandle; } }

    //======================================================================
    /// Constructor 
    //======================================================================
    public SagLaneReversal(int portHandle_p, Hashtable laneA_p, Hashtable laneB_p)
    {
      m_PortHandle = portHandle_p;
      // The tables are cloned so that later changes by the caller do not alter a notice already
      // sent. Hashtable.Clone is shallow, so keys and values are still shared. A null table
      // throws.
      m_laneA = (Hashtable) laneA_p.Clone();
      m_laneB = (Hashtable) laneB_p.Clone();
    }
  }
  //======================================================================
  /// <summary>
  /// The holding class that contain lane informatrion reversed
  /// </summary>
  //======================================================================
  public struct SagLaneReversalx16
  {
    private Hashtable m_lane;
    private int m_PortHandle;

    //======================================================================
    /// Lane 
    //======================================================================
    public Hashtable Lane { get { return m_lane; } }

    //======================================================================
    /// PortHandle 
    //======================================================================
    public int PortHandle { get { return m_PortHandle; } }

    //======================================================================
    /// Constructor 
    //======================================================================
    public SagLaneReversalx16(int portHandle_p, Hashtable lane_p)
    {
      m_PortHandle = portHandle_p;
      // Shallow clone, as in SagLaneReversal. A null lane_p throws.
      m_lane = (Hashtable)lane_p.Clone();
    }
  }
  //======================================================================
  /// <summary>
  /// The HardwareSetupModel is an internal model used by the SerialProtocol
  /// Suite to store hardware specific information.
  /// </summary>
  //======================================================================
  public class CagHardwareSetupModel : CagPersistableModelBase, IagObserver
  {
    //======================================================================
    // Empty constructor is required for CAG implementation.
    //======================================================================
    public CagHardwareSetupModel()
    {
    }

    //======================================================================
    // Named Constructor
    //======================================================================
    public CagHardwareSetupModel(String strInternalModelName) : base(strInternalModelName)
    {
    }

    //======================================================================
    // Copy constructor
    //======================================================================
    public CagHardwareSetupModel(CagHardwareSetupModel rhs) : base(rhs)
    {
      // Copy has nothing to transfer, so this constructor carries only the base data.
      Copy(rhs);
    }


    //======================================================================
    /// Copy function that assigns data from rhs
    //======================================================================
    public void Copy(CagHardwareSetupModel rhs)
    {
    }

    //======================================================================
    /// Shallow Assignment
    //======================================================================
    public void ShallowAssignment(CagHardwareSetupModel lhs, CagHardwareSetupModel rhs)
    {
      // Only the base data changes, because this model holds no fields of its own.
      if (lhs != rhs)
      {
        lhs.Copy(rhs);
        base.ShallowAssignment(lhs, rhs);
      }
    }

    //======================================================================
    /// ShallowAssignment as a virtual function
    //======================================================================
    public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
    {
      // Both casts throw InvalidCastException if either argument is not a CagHardwareSetupModel.
      CagHardwareSetupModel lhsCagHardwareSetupModel = (CagHardwareSetupModel)lhs;
      CagHardwareSetupModel rhsCagHardwareSetupModel = (CagHardwareSetupModel)rhs;

      if (lhsCagHardwareSetupModel != rhsCagHardwareSetupModel)
      {
        lhsCagHardwareSetupModel.Copy(rhsCagHardwareSetupModel);
        base.ShallowAssignment(lhsCagHardwareSetupModel, rhsCagHardwareSetupModel);
      }
    }

    //======================================================================
    /// Polymorphic clone
    ///
    /// Copy only the base class data and metadata if the Copy flag is false.
    /// Copy both base class data, metadata, and model specific data and
    /// metadata if the copy flag is true.
    //======================================================================
    public override CagModelBase PolymorphicClone(bool bCopyModelData)
    {
      // Both branches produce a model with no data of its own; they differ only in what the base
      // receives.
      if (bCopyModelData == true)
        return new CagHardwareSetupModel(this);
      else
        return new CagHardwareSetupModel(m_strInternalModelName);
    }

    #region Implement IagObserver
    //======================================================================
    public void UpdateMVC(Object sender, Object message)
    {
    }
    #endregion

    //======================================================================
    /// Add member objects.
    //======================================================================
    public override void CreateDependentModelData()
    {
    }
    //======================================================================
    /// Add member objects into model observation pipeline.
    //======================================================================
    public override void LinkModelObservers()
    {
    }

    #region Read/write of Persistable attributes 
    //======================================================================
    // Carry out Persistence using the XML Writer
    //======================================================================
    public override void PersistWithXML(System.Xml.XmlTextWriter writer)
    {
    }
    #endregion

    //======================================================================
    // Display the information about the object
    //======================================================================
    public override void DisplayInformation()
    {
      base.DisplayInformation ();
    }
     
    //======================================================================
    // Update the Lane A & B information depending the value true or false
    //======================================================================
    public void UpdateLaneInfo(int portHandle_p, Hashtable laneA_p, Hashtable laneB_p)
    {
      // The struct is boxed as the notice. Observers tell the two-lane form from the x16 form by
      // its type.
      this.UpdateObservers (this, new SagLaneReversal(portHandle_p, laneA_p, laneB_p));
    }

    //======================================================================
    // Update the Lane information depending the value true or false
    //======================================================================
    public void UpdateLaneInfo(int portHandle_p, Hashtable lane_p)
    {
      // This is the single-lane overload, sent as SagLaneReversalx16.
      this.UpdateObservers(this, new SagLaneReversalx16(portHandle_p, lane_p));
    }
  }
} //end namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
