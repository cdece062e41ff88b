/*
 * Keeps the ordered list of packet columns for one protocol, where each column holds decode fields
 * grouped by integer level, and keeps that list in step with a port collection model. Construction
 * adds a channel selection child and fills m_ColumnList, either from saved settings through
 * DefaultColumns or from an XML node. It then registers as an observer of the port collection
 * model. Edit methods insert, replace, move or remove CagColumn entries and resolve each new
 * field's display type through the protocol manager; several of them then notify observers with
 * SagPacketColumnsChanged. When the port collection reports SagPortChangesCompleted, columns whose
 * sources no longer validate are dropped.
 */
using Agilent.BRARENIA.SPT.Tools;
using System;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using System.Xml;
using System.Collections;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    /// <summary>
    /// Model of the packet columns shown for a protocol.
    /// </summary>
    public class CagPacketColumnModel : CagPersistableModelBase, IagObserver
    {
        /// <summary>
        /// Name passed to CagProtocolMgr for display-format lookups and to the child and column
        /// list constructors; it is null when the parameterless constructor runs.
        /// </summary>
        private string m_ProtocolName;
        public CagChannelSelectionModel ChannelSelectionModel
        {
            // Looks the child up by type instead of keeping a field for it; the child found is the
            // one Initialize adds with this.Add.
            get { return (CagChannelSelectionModel)this.AccessChild(typeof(CagChannelSelectionModel), true); }
        }
        /// <summary>
        /// Ordered columns; every location parameter below is a position in this list, and entries
        /// are cast to CagColumn wherever they are read.
        /// </summary>
        private CagColumnArrayList m_ColumnList;
        /// <summary>
        /// Held by reference: Copy and PolymorphicClone hand the same port collection to the new
        /// model, and it is also the subject this model observes.
        /// </summary>
        CagPortCollectionModel m_PortCollectionModel = null;
        
        #region Construction
        /// <summary>
        /// Runs Initialize with m_ProtocolName and m_PortCollectionModel still null, so the child
        /// model, the default-column load and StartObserving all receive null.
        /// </summary>
        public CagPacketColumnModel()
        {
            Initialize();
        }
        /// <summary>
        /// The fields are set before Initialize because Initialize passes them to the child model,
        /// to DefaultColumns and to StartObserving.
        /// </summary>
        public CagPacketColumnModel(string strInternalModelName, string protocolName, CagPortCollectionModel pcm)
            : base(strInternalModelName)
        {
            m_ProtocolName = protocolName;
            m_PortCollectionModel = pcm;
            Initialize();
        }
        /// <summary>
        /// Builds the columns from CagColumnNode instead of saved defaults; Initialize(XmlNode)
        /// then fills in any DEFAULT display types.
        /// </summary>
        public CagPacketColumnModel(string strInternalModelName, string protocolName, CagPortCollectionModel pcm, XmlNode CagColumnNode)
            : base(strInternalModelName)
        {
            m_ProtocolName = protocolName;
            m_PortCollectionModel = pcm;
            Initialize(CagColumnNode);
        }

        /// <summary>
        /// Copy runs first so that Initialize sees rhs's protocol name and port collection.
        /// </summary>
        public CagPacketColumnModel(CagPacketColumnModel rhs)
            : base(rhs)
        {
            Copy(rhs);
            // Initialize rebuilds the column list from saved defaults, so rhs's columns are
            // cloned again after it.
            Initialize();
            m_ColumnList = rhs.m_ColumnList.CloneMe();
        }

        /// <summary>
        /// The column list is replaced with an empty one before DefaultColumns, so the loader
        /// starts from no columns; StartObserving comes last, so UpdateMVC is wired up only after
        /// the list exists.
        /// </summary>
        protected void Initialize()
        {
            this.Add(new CagChannelSelectionModel("ChannelSelectionModel", m_ProtocolName, m_PortCollectionModel));
            m_ColumnList = new CagColumnArrayList();

            DefaultColumns();
            StartObserving(m_PortCollectionModel);
        }
        /// <summary>
        /// Unlike the parameterless Initialize, this does not load saved defaults;
        /// ValidateDisplayTypes runs before observing starts, so fields read from XML already carry
        /// resolved formats.
        /// </summary>
        protected void Initialize(XmlNode CagColumnNode)
        {
            this.Add(new CagChannelSelectionModel("ChannelSelectionModel", m_ProtocolName, m_PortCollectionModel));
            m_ColumnList = new CagColumnArrayList(m_ProtocolName, CagColumnNode);
            ValidateDisplayTypes();
            StartObserving(m_PortCollectionModel);
        }
        #endregion
        #region Accessors
        public string ProtocolName
        {
            get
            {
                return m_ProtocolName;
            }
        }
        public CagColumnArrayList ColumnList
        {
            get
            {
                return m_ColumnList;
            }
            set
            {
                this.m_ColumnList = value;
            }
        }
        #endregion
        /// <summary>
        /// Resolves display types only for fields still set to DEFAULT and leaves fields with an
        /// explicit type alone. The model's own protocol is asked first. After that each entry of
        /// PossibleSubProtocols is tried in order, skipping any the manager returns as null, and
        /// the first non-DEFAULT answer wins. Example: if the main protocol and the first
        /// sub-protocol both return DEFAULT for a field but the second returns DEC, the field
        /// becomes DEC; if every lookup returns DEFAULT, the field stays DEFAULT.
        /// </summary>
        protected void ValidateDisplayTypes()
        {
            IAnalyzerProtocol AnalyzerProtocol = CagProtocolMgr.GetInstance().GetProtocol(m_ProtocolName);
            DisplayTypes DisplayFormat;
            foreach (CagColumn cc in m_ColumnList)
            {
                foreach (int FieldLevel in cc.FieldMap.Levels)
                {
                    foreach (CagDecodeField cdf in cc.GetFields(FieldLevel))
                    {
                        if (cdf.DisplayType == DisplayTypes.DEFAULT)
                        {
                            DisplayFormat = AnalyzerProtocol.GetDisplayFormat(cdf.FieldString);
                            if (DisplayFormat != DisplayTypes.DEFAULT)
                            {
                                cdf.DisplayType = DisplayFormat;
                            }
                            else
                            {
                                foreach (string SubProtocol in AnalyzerProtocol.PossibleSubProtocols)
                                {
                                    IAnalyzerProtocol SubAnalyzerProtocol = CagProtocolMgr.GetInstance().GetProtocol(SubProtocol);
                                    if (SubAnalyzerProtocol != null)
                                    {
                                        DisplayFormat = SubAnalyzerProtocol.GetDisplayFormat(cdf.FieldString);
                                        if (DisplayFormat != DisplayTypes.DEFAULT)
                                        {
                                            cdf.DisplayType = DisplayFormat;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores a CloneMe copy of rhs's column list instead of its reference, while the port
        /// collection reference is shared; the channel selection child is not touched here.
        /// </summary>
        public void Copy(CagPacketColumnModel rhs)
        {

            this.m_PortCollectionModel = rhs.m_PortCollectionModel;
            this.m_ColumnList = rhs.m_ColumnList.CloneMe();
            this.m_ProtocolName = rhs.m_ProtocolName;
        }

        /// <summary>
        /// Does nothing when both arguments are the same reference; otherwise it copies the fields,
        /// lets the base class assign its part, and notifies this model's observers with
        /// SagPacketColumnsChanged.
        /// </summary>
        public void ShallowAssignment(CagPacketColumnModel lhs, CagPacketColumnModel rhs)
        {
            if (lhs != rhs)
            {
                lhs.Copy(rhs);
                base.ShallowAssignment(lhs, rhs);
                UpdateObservers(this, new SagPacketColumnsChanged());
            }
        }

        /// <summary>
        /// Follows the same steps as the typed overload after casting; an argument of another model
        /// type throws InvalidCastException.
        /// </summary>
        public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
        {
            CagPacketColumnModel lhsL = (CagPacketColumnModel)lhs;
            CagPacketColumnModel rhsL = (CagPacketColumnModel)rhs;
            if (lhsL != rhsL)
            {
                lhsL.Copy(rhsL);
                base.ShallowAssignment(lhsL, rhsL);
                UpdateObservers(this, new SagPacketColumnsChanged());
            }
        }
        /// <summary>
        /// true keeps this model's columns through the copy constructor; false builds a model with
        /// the same name, protocol and port collection whose columns come from saved defaults.
        /// </summary>
        public override CagModelBase PolymorphicClone(bool bCopyModelData)
        {
            if (bCopyModelData)
            {
                return new CagPacketColumnModel(this);
            }
            else
            {
                return new CagPacketColumnModel(m_strInternalModelName, m_ProtocolName, m_PortCollectionModel);
            }
        }

        public CagColumn JoinColumn(int fieldLevel, string fieldName, string protocolName, int location)
        {
            // -1 selects the last column through the three-argument overload; any other value
            // indexes m_ColumnList directly.
            if (location == -1)
                return JoinColumn(fieldLevel, fieldName, protocolName);
            CagColumn cc = m_ColumnList[location] as CagColumn;
            if (cc != null)
            {
                DisplayTypes DisplayFormat = DisplayTypes.DEFAULT;
                // With an empty protocol name no lookup is made and the new field keeps DEFAULT.
                if (protocolName != "")
                {
                    IAnalyzerProtocol AnalyzerProtocol = CagProtocolMgr.GetInstance().GetProtocol(protocolName);
                    DisplayFormat = AnalyzerProtocol.GetDisplayFormat(fieldName);
                }
                // A level that already has fields gets the new field appended to its list;
                // otherwise AddField creates the level.
                if (cc.HasFields(fieldLevel))
                    cc.GetFields(fieldLevel).Add(new CagDecodeField(fieldName, DisplayFormat));
                else
                    cc.AddField(fieldLevel, fieldName, DisplayFormat);
            }
            return cc;
        }
        /// <summary>
        /// Always joins the field to the final column, at index Count - 1.
        /// </summary>
        public CagColumn JoinColumn(int fieldLevel, string fieldName, string protocolName)
        {
            CagColumn cc = m_ColumnList[m_ColumnList.Count - 1] as CagColumn;
            if (cc != null)
            {
                DisplayTypes DisplayFormat = DisplayTypes.DEFAULT;
                if (protocolName != "")
                {
                    IAnalyzerProtocol AnalyzerProtocol = CagProtocolMgr.GetInstance().GetProtocol(protocolName);
                    DisplayFormat = AnalyzerProtocol.GetDisplayFormat(fieldName);
                }
                if (cc.HasFields(fieldLevel))
                    cc.GetFields(fieldLevel).Add(new CagDecodeField(fieldName, DisplayFormat));
                else
                    cc.AddField(fieldLevel, fieldName, DisplayFormat);
            }
            return cc;
        }
        /// <summary>
        /// Unlike JoinColumn, this builds a new CagColumn with the given port selection list and
        /// inserts it at index location, shifting later columns right. A location of -1 appends
        /// through the four-argument overload. No observer notification is sent.
        /// </summary>
        public CagColumn AddColumn(int fieldLevel, string fieldName, string protocolName, int location, CagPortSelectionList psl)
        {
            if (location == -1)
                return AddColumn(fieldLevel,fieldName,protocolName,psl);
            IAnalyzerProtocol AnalyzerProtocol;
            DisplayTypes DisplayFormat = DisplayTypes.DEFAULT;
            if (protocolName != "")
            {
                AnalyzerProtocol = CagProtocolMgr.GetInstance().GetProtocol(protocolName);
                DisplayFormat = AnalyzerProtocol.GetDisplayFormat(fieldName);
            }
            CagColumn cc = new CagColumn(protocolName, fieldLevel, fieldName, DisplayFormat, psl);
            m_ColumnList.Insert(location, cc);
            return cc;
        }
        public CagColumn AddColumn(int fieldLevel, string fieldName, string protocolName, CagPortSelectionList psl)
        {
            IAnalyzerProtocol AnalyzerProtocol;
            DisplayTypes DisplayFormat = DisplayTypes.DEFAULT;
            if (protocolName != "")
            {
                AnalyzerProtocol = CagProtocolMgr.GetInstance().GetProtocol(protocolName);
                DisplayFormat = AnalyzerProtocol.GetDisplayFormat(fieldName);
            }
            CagColumn cc = new CagColumn(protocolName, fieldLevel, fieldName, DisplayFormat, psl);
            m_ColumnList.Add(cc);
            return cc;
        }
        /// <summary>
        /// Any negative location appends and 0 puts the column first; observers are notified after
        /// either change.
        /// </summary>
        public void AddColumn(int location, CagColumn cc)
        {
            if (location >= 0)
            {
                m_ColumnList.Insert(location, cc);
            }
            else
            {
                m_ColumnList.Add(cc);
            }
            UpdateObservers(this, new SagPacketColumnsChanged());
        }
        /// <summary>
        /// Stores psl.Clone(true) rather than psl itself, and sends no observer notification.
        /// </summary>
        public CagColumn ModifyColumnFilter(CagPortSelectionList psl, int location)
        {
            CagColumn cc = m_ColumnList[location] as CagColumn;
            if (cc != null)
                cc.PortSelectionList = psl.Clone(true);
            return cc;
        }
        public CagColumn GetColumn(int location)
        {
            return m_ColumnList[location] as CagColumn;
        }
        public void SetColumn(int location, CagColumn cc)
        {
            m_ColumnList[location] = cc;
            UpdateObservers(this, new SagPacketColumnsChanged());
        }

        /// <summary>
        /// location and columns are parallel lists: the i-th column replaces the entry at the index
        /// held in location[i], which must be a boxed int. For example, location {2, 0} with
        /// columns {X, Y} puts X at 2 and Y at 0. A single notification follows all replacements.
        /// </summary>
        public void SetColumns(ArrayList location, ArrayList columns)
        {
            int i = 0;
            foreach (CagColumn cc in columns)        
                m_ColumnList[(int)location[i++]] = cc;         
            
            UpdateObservers(this, new SagPacketColumnsChanged());
        }
     

        public void RemoveColumn(int location)
        {
            m_ColumnList.RemoveAt(location);
            UpdateObservers(this, new SagPacketColumnsChanged());
        }

        /// <summary>
        /// Moves a column so that it ends at index location + delta, measured after its removal.
        /// With [A,B,C,D], location 1 and delta 2: removing B gives [A,C,D], and inserting at 3
        /// gives [A,C,D,B]. With location 2 and delta -1, C lands at 1, giving [A,C,B,D].
        /// </summary>
        public void RepositionColumn(int location, int delta)
        {
            if (delta == 0)
                return;
            CagColumn cc = (CagColumn)m_ColumnList[location];
            m_ColumnList.RemoveAt(location);
            if (delta > 0)
            {
                m_ColumnList.Insert(location + delta, cc);
            }
            else
            {
                m_ColumnList.Insert(location + delta, cc);
            }
        }


        /// <summary>
        ///  Load columns with person's saved settings
        /// </summary>
        public void DefaultColumns()
        {
            CagViewerModel.LoadPropertiesFromFile( null,m_ProtocolName, false, true, false, false, false, null, null, null, null, null, this, null, null);
            
        }
        public override void DisplayInformation()
        {
            base.DisplayInformation();            
        }

        /// <summary>
        /// Writes only the column list; this method does not write the channel selection child.
        /// </summary>
        public override void PersistWithXML(XmlTextWriter writer)
        {
            m_ColumnList.PersistWithXML(writer);
        }
        /// <summary>
        /// Walks backward so that RemoveAt only shifts entries already visited; walking forward
        /// would skip the entry that follows each removal.
        /// </summary>
        public void ValidateSources()
        {
            for (int i = m_ColumnList.Count - 1; i >= 0; i--)
            {
                CagColumn cc = m_ColumnList[i] as CagColumn;
                if (!cc.ValidateSources())
                {
                    m_ColumnList.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Called by the port collection this model observes; other message types are ignored, and
        /// the FileOriginatedChanges flag is not read.
        /// </summary>
        public void UpdateMVC(object sender, object message)
        {
            if (message is SagPortChangesCompleted)
            {
                ValidateSources();
            }
        }

        /// <summary>
        /// Clear empties the old list object before the field is pointed at a new one, so anyone
        /// still holding the old list from ColumnList sees it empty. Unlike the XML constructor,
        /// this load takes a remapping model and the port collection and does not run
        /// ValidateDisplayTypes.
        /// </summary>
        public void ReadFromXML(XmlNode node_p, CagPortRemappingCollectionModel prcm)
        {
            m_ColumnList.Clear();
            m_ColumnList = new CagColumnArrayList(m_ProtocolName, node_p, prcm, m_PortCollectionModel);
        }

        /// <summary>
        /// Compares every pair once, so an empty or one-column list counts as unique. Example:
        /// display names A, B, A fail when index 0 is compared with index 2.
        /// </summary>
        public bool AreColumnNamesUnique()
        {
            for (int Index = 0; Index < m_ColumnList.Count - 1; Index ++)
            {
                for (int nextIndex = Index+1; nextIndex < m_ColumnList.Count; nextIndex++)
                {
                    if (((CagColumn)m_ColumnList[Index]).DisplayString == ((CagColumn)m_ColumnList[nextIndex]).DisplayString)
                    {
                        return false;
                    }
                }                        
            }
            return true;
        }
    }
    
}
