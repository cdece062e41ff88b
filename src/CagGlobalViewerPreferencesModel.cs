/*
 * Holds viewer display preferences for one protocol: field-name prefixing of summary columns,
 * summary column layout, time format, line wrapping and text size. Values come from
 * DefaultPreferences, which hands this model and the protocol name to
 * CagViewerModel.LoadPropertiesFromFile. They can also come from a supplied XmlNode, from the
 * legacy GlobalViewerPreferencesModel node in the application parameters, or from a parameters
 * string passed to ReadFromXML. XML reads and property setters notify observers only when a value
 * changes. Copy writes fields silently, and ShallowAssignment then sends one general-preferences
 * notification. PersistWithXML writes the element names the readers look for.
 */
using System;
using System.Xml;

using Agilent.BRARENIA.SPT.Tools;


namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
  //======================================================================
  /// <summary>
  /// The CagGlobalViewerPreferencesModel
  /// </summary>
  //======================================================================
  public class CagGlobalViewerPreferencesModel : CagPersistableModelBase
  {
    #region Fields
    //========================================================================
    private String m_ProtocolName;
    /// <summary>
    /// Starting values; the XML constructor keeps them when neither a supplied nor a legacy node is
    /// found, since that constructor never calls DefaultPreferences.
    /// </summary>
    private eSummaryColumnDisplayModes m_SummaryColumnDisplayMode = eSummaryColumnDisplayModes.StackedVerticallyOnePerField;
    private eTimeFormatModes m_TimeFormatMode = eTimeFormatModes.ns;
    private bool m_bPrependSummaryColumnsWithFieldName = false;
    private bool m_bLineWrap = false;
    private TextSizes m_textSize = TextSizes.Medium;
    #endregion

    #region Enums
    //========================================================================
    // Text sizes enumerator used to support a precise measurement of text size
    //========================================================================
    public enum TextSizes
    {
      /// <summary>
      /// The stored XML holds member names, not these numbers, and TextSizeIndex maps by member.
      /// Renaming a member breaks saved settings; changing its number does not.
      /// </summary>
      Largest  = 12,
      Larger   = 10,
      Medium   = 8,
      Smaller  = 7,
      Smallest = 6,
    };
    #endregion

    #region Constructor
    //========================================================================
    public CagGlobalViewerPreferencesModel() 
    {
      // m_ProtocolName is still null here, so DefaultPreferences passes a null protocol name.
      Initialize();
    }

    //========================================================================
    // Named constructor
    //========================================================================
    public CagGlobalViewerPreferencesModel(String strInternalModelName, String protocolName) : base(strInternalModelName) 
    {
      // The protocol name must be stored before Initialize, because DefaultPreferences passes it
      // on.
      m_ProtocolName = protocolName;
      Initialize();            
    }

    //========================================================================
    // Open constructor that checks if a potential CagGVP is available, reads in
    // that node, otherwise it checks the legacy node. If neither exist then
    // the field defaults are kept
    //========================================================================
    public CagGlobalViewerPreferencesModel(String strInternalModelName, String protocolName, XmlNode CagGVPNode) : base(strInternalModelName) 
    {
      m_ProtocolName = protocolName;
      // A supplied node takes priority and the legacy node is consulted only when none is given;
      // if both are missing, the field initializers stay.
      if (CagGVPNode != null)
      {
        Initialize(CagGVPNode);
      }
      else
      {
        XmlNode node = GetLegacyNode();
        if (node != null)
        {
          Initialize(node);
        }
      }
    }

    //========================================================================
    // Copy constructor
    //========================================================================
    public CagGlobalViewerPreferencesModel(CagGlobalViewerPreferencesModel rhs) : base(rhs)
    {
      Copy(rhs);
    }

    //========================================================================
    // public interface to set individual CagGVP components
    //========================================================================
    public void ReadFromXML(XmlNode node_p)
    {
      // Values are applied through the property setters, so observers hear about each one that
      // changes.
      Initialize(node_p);
    }
    #endregion

    #region Private Methods
    #region Methods to initialize CAG
    //========================================================================
    // Get the legacy node from the application parameters
    //========================================================================
    private XmlNode GetLegacyNode()
    {
      String ApplicationParameters = CagApplicationMgr.GetInstance().ApplicationModel.ApplicationParameters;

      // Empty application parameters mean no legacy node and nothing is parsed.
      if (ApplicationParameters.Length == 0)
      {
        return null;
      }

      // The path is taken from the document, so it only matches when ApplicationParameters is the
      // root element.
      String pathToLoadFrom = "ApplicationParameters/ApplicationModel/GlobalViewerPreferencesModel";
      XmlDocument xml_doc = new XmlDocument();
      // LoadXml throws XmlException on malformed text; SelectSingleNode gives null when the path
      // is absent, which the constructor treats as no legacy node.
      xml_doc.LoadXml(ApplicationParameters);
      return xml_doc.SelectSingleNode(pathToLoadFrom);
    }

    //========================================================================
    // Initialize member objects. 
    //========================================================================
    protected void Initialize(XmlNode CagGVPNode)
    {
      // PrependSummaryColumnsWithFieldName is a gate: if that child is missing, none of the other
      // four are read, even when present. Each child is looked up relative to CagGVPNode.
      XmlNode node = CagGVPNode.SelectSingleNode("PrependSummaryColumnsWithFieldName");
      if(node!=null)
      {
        // bool.Parse accepts "True" or "False" in any letter case and throws FormatException
        // otherwise; a throw here leaves the later values unread.
        PrependSummaryColumnsWithFieldName = bool.Parse(node.InnerText);

        node = CagGVPNode.SelectSingleNode("SummaryColumnDisplayMode");
        if(node != null)
        {
          // Enum.Parse takes the member name written by PersistWithXML and throws
          // ArgumentException for an unknown name.
          SummaryColumnDisplayMode = (eSummaryColumnDisplayModes)Enum.Parse(typeof(eSummaryColumnDisplayModes), node.InnerText);
        }

        node = CagGVPNode.SelectSingleNode("TimeFormatMode");
        if (node != null)
        {
          TimeFormatMode = (eTimeFormatModes)Enum.Parse(typeof(eTimeFormatModes), node.InnerText);
        }

        node = CagGVPNode.SelectSingleNode("EnableLineWrap");
        if (node != null)
        {
          // Convert.ToBoolean on a string uses the same True/False parsing as bool.Parse.
          LineWrap = Convert.ToBoolean(node.InnerText);
        }

        node = CagGVPNode.SelectSingleNode("TextSize");
        if (node != null)
        {
          // Enum.Parse also accepts numeric text, so "8" yields Medium just as "Medium" does.
          TextSize = (TextSizes)Enum.Parse(typeof(TextSizes), node.InnerText);
        }
      }

    }
    //========================================================================
    // Initialize member objects
    //========================================================================
    protected void Initialize()
    {
      DefaultPreferences();
    }

    //========================================================================
    //========================================================================
    public void DefaultPreferences()
    {
      // Passes the protocol name and this model to CagViewerModel.LoadPropertiesFromFile with the
      // other arguments fixed as shown; whatever that call sets becomes the default state.
      CagViewerModel.LoadPropertiesFromFile(null, m_ProtocolName, true, false, false, 
                                            false, false, this, null, null, null, 
                                            null, null, null, null);
    }

    #endregion
    //========================================================================
    /// Copy function that assigns data from rhs
    //========================================================================
    public void Copy(CagGlobalViewerPreferencesModel rhs)
    {
      // Fields are assigned directly, bypassing the setters, so no per-property notifications are
      // sent; ShallowAssignment adds one combined notification afterwards.
      m_ProtocolName = rhs.m_ProtocolName;
      m_bPrependSummaryColumnsWithFieldName = rhs.m_bPrependSummaryColumnsWithFieldName;
      m_SummaryColumnDisplayMode = rhs.m_SummaryColumnDisplayMode;
      m_TimeFormatMode = rhs.m_TimeFormatMode;
      m_bLineWrap = rhs.LineWrap;
      m_textSize = rhs.TextSize;
    }

    //========================================================================
    /// ShallowAssignment.
    //========================================================================
    public void ShallowAssignment(CagGlobalViewerPreferencesModel lhs, CagGlobalViewerPreferencesModel rhs)
    {
      // Self-assignment skips the copy and the notification.
      if(lhs != rhs)
      {
        lhs.Copy(rhs);
        // After the fields and the base part are copied, one SagGeneralPreferencesChanged is sent
        // with this instance as sender, which need not be lhs. It replaces one message per changed
        // setting.
        base.ShallowAssignment(lhs, rhs);

        // Update observers that the model has changed to synchronize data views
        // ... ignore the arguments
        base.UpdateObservers(this, new SagGeneralPreferencesChanged());
      }
    }

    //========================================================================
    /// ShallowAssignment as a virtual function
    //========================================================================
    public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
    {
      // The casts throw InvalidCastException when either argument is another model type; the rest
      // matches the typed overload, notification included.
      CagGlobalViewerPreferencesModel lhsCagGlobalViewerPreferencesModel = (CagGlobalViewerPreferencesModel)lhs;
      CagGlobalViewerPreferencesModel rhsCagGlobalViewerPreferencesModel = (CagGlobalViewerPreferencesModel)rhs;

      if (lhsCagGlobalViewerPreferencesModel != rhsCagGlobalViewerPreferencesModel)
      {
        lhsCagGlobalViewerPreferencesModel.Copy(rhsCagGlobalViewerPreferencesModel);
        base.ShallowAssignment(lhsCagGlobalViewerPreferencesModel, rhsCagGlobalViewerPreferencesModel);

        // Update observers that the model has changed to synchronize data views
        // ... ignore the arguments
        base.UpdateObservers(this, new SagGeneralPreferencesChanged());
      }
    }

    //========================================================================
    /// Polymorphic clone
    ///
    /// Copy only the base class data and metadata if the Copy flag is false.
    /// Copy both base class data, metadata, and model specific data and
    /// metadata if the copy flag is true.
    //========================================================================
    public override CagModelBase PolymorphicClone(bool bCopyModelData)
    {
      // false still passes the protocol name, so the bare clone runs DefaultPreferences for the
      // same protocol.
      if (bCopyModelData == true)
        return new CagGlobalViewerPreferencesModel(this);
      else
        return new CagGlobalViewerPreferencesModel(m_strInternalModelName, m_ProtocolName);
    }
    #endregion

    #region Public Properties
    public eSummaryColumnDisplayModes SummaryColumnDisplayMode
    {
      get { return m_SummaryColumnDisplayMode; }
      set
      {
        // The equality check means assigning the current value sends nothing.
        if(m_SummaryColumnDisplayMode != value)
        {
          m_SummaryColumnDisplayMode = value;
          base.UpdateObservers(this, new SagSummaryColumnDisplayModeChanged());
        }
      }
    }

    public eTimeFormatModes TimeFormatMode
    {
      get { return m_TimeFormatMode; }
      set
      {
        if (m_TimeFormatMode != value)
        {
          m_TimeFormatMode = value;
          // Sends SagSummaryColumnDisplayModeChanged, the same message the column-mode, LineWrap,
          // TextSize and TextSizeIndex setters send.
          base.UpdateObservers(this, new SagSummaryColumnDisplayModeChanged());
        }
      }
    }

    public bool PrependSummaryColumnsWithFieldName
    {
      get { return m_bPrependSummaryColumnsWithFieldName; }
      set
      {
        if (m_bPrependSummaryColumnsWithFieldName != value)
        {
          m_bPrependSummaryColumnsWithFieldName = value;
          // This setting alone has its own message type.
          base.UpdateObservers(this, new SagPrependSummaryColumnsWithFieldNameChanged());
        }
      }
    }

    public bool LineWrap
    {
      get { return m_bLineWrap; }
      set
      {
        if(m_bLineWrap != value)
        {
          m_bLineWrap = value;
          base.UpdateObservers(this, new SagSummaryColumnDisplayModeChanged());
        }
      }
    }

    public TextSizes TextSize
    {
      get { return m_textSize; }
      set 
      {
        if (m_textSize != value)
        {
          m_textSize = value;
          base.UpdateObservers(this, new SagSummaryColumnDisplayModeChanged());
        }
      }
    }

    //========================================================================
    // get the index version of the text size - used in the
    // Formats Window for the Text Size combobox index
    //========================================================================
    public int TextSizeIndex
    {
      get 
      {
        // Maps sizes to combobox positions in ascending order, e.g. Larger (10) gives 3; a value
        // outside the five members falls back to 2, the Medium position.
        switch (m_textSize)
        {
          case TextSizes.Smallest: return 0;
          case TextSizes.Smaller:  return 1;
          case TextSizes.Medium:   return 2;
          case TextSizes.Larger:   return 3;
          case TextSizes.Largest:  return 4;
          default: return 2;
        }
      }
      set 
      {
        // An index outside 0 to 4, e.g. 7 or -1, leaves newSize at Medium.
        TextSizes newSize = TextSizes.Medium;
        switch (value)
        {
          case 0: newSize = TextSizes.Smallest; break;
          case 1: newSize = TextSizes.Smaller;  break;
          case 2: newSize = TextSizes.Medium;   break;
          case 3: newSize = TextSizes.Larger;   break;
          case 4: newSize = TextSizes.Largest;  break;
        }
        // Compared after mapping, so setting index 2 while already Medium sends nothing.
        if (m_textSize != newSize)
        {
          m_textSize = newSize;
          base.UpdateObservers(this, new SagSummaryColumnDisplayModeChanged());
        }
      }
    }        
    #endregion

    #region XML serialization/de-serialization
    /// <summary>
    /// Same gating and parsing as Initialize(XmlNode), applied to a whole parameters string with
    /// each element looked up under ApplicationParametersPath; values go through the setters and
    /// notify observers.
    /// </summary>
    public override void ReadFromXML(String ApplicationParameters)
    {
      // An empty string changes nothing.
      if (ApplicationParameters.Length == 0)
      {
        return;
      }

      XmlDocument xml_doc = new XmlDocument();
      // LoadXml throws XmlException on malformed text before any setting changes.
      xml_doc.LoadXml(ApplicationParameters);

      XmlNode node = xml_doc.SelectSingleNode(ApplicationParametersPath + "/PrependSummaryColumnsWithFieldName");
      if (node != null)
      {
        PrependSummaryColumnsWithFieldName = bool.Parse(node.InnerText);

        node = xml_doc.SelectSingleNode(ApplicationParametersPath + "/SummaryColumnDisplayMode");
        if (node != null)
        {
          SummaryColumnDisplayMode = (eSummaryColumnDisplayModes)Enum.Parse(typeof(eSummaryColumnDisplayModes), node.InnerText);
        }

        node = xml_doc.SelectSingleNode(ApplicationParametersPath + "/TimeFormatMode");
        if (node != null)
        {
          TimeFormatMode = (eTimeFormatModes)Enum.Parse(typeof(eTimeFormatModes), node.InnerText);
        }

        node = xml_doc.SelectSingleNode(ApplicationParametersPath + "/EnableLineWrap");
        if (node != null)
        {
          LineWrap = Convert.ToBoolean(node.InnerText);
        }

        node = xml_doc.SelectSingleNode(ApplicationParametersPath + "/TextSize");
        if (node != null)
        {
          TextSize = (TextSizes)Enum.Parse(typeof(TextSizes), node.InnerText);
        }
      }

    }

    //========================================================================
    // Carry out Persistence using the XML Writer
    //========================================================================
    public override void PersistWithXML(XmlTextWriter writer)
    {
      // Element names match both readers, with LineWrap stored as EnableLineWrap. Enums are
      // written by name, e.g. TextSize Medium writes "Medium", not 8, and bools as "True"/"False",
      // which bool.Parse reads back.
      writer.WriteElementString("PrependSummaryColumnsWithFieldName", PrependSummaryColumnsWithFieldName.ToString());
      writer.WriteElementString("SummaryColumnDisplayMode",           SummaryColumnDisplayMode.ToString());
      writer.WriteElementString("TimeFormatMode",                     TimeFormatMode.ToString());
      writer.WriteElementString("EnableLineWrap",                     LineWrap.ToString());
      writer.WriteElementString("TextSize",                           TextSize.ToString());
    }

    #endregion

    //=========================================================================
    // Display the information about the object
    //=========================================================================
    public override void DisplayInformation()
    {
      base.DisplayInformation();
    }
  }
} //end namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
