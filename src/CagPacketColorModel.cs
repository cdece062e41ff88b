/*
 * Keeps two per-protocol color tables and the background and foreground coloring modes that decide
 * how they are used. PacketColors, SetColor, GetColor and DefaultColors use m_packetColorsBG when
 * the background mode is ColorByField and m_packetColorsFG in every other mode. Colors are stored
 * as comma-separated ARGB integers in XML elements, which are read from an XmlNode, an XML string
 * under the base class's parameters path, or a layout file in isolated storage or the factory
 * default location. Copy, the PacketColors setter and both mode setters notify observers with
 * SagPacketColorsChanged, and the mode setters also push the new mode into the sibling models of
 * known sub-protocols through the parent collection model.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Xml;

using Agilent.BRARENIA.SPT.Tools;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    /// <summary>
    /// CagPacketColorModel	defines a handy model for representing arrays of packet colors and
    /// sends messages to observers when a single color or an array of colors changes
    /// </summary>
    public class CagPacketColorModel : CagPersistableModelBase
    {
        /// <summary>
        /// Only ColorByField selects the BG array; ColorByChannel and UseDefault both route to the
        /// FG array. Modes are written by name and read back with Enum.Parse, so renaming a member
        /// makes stored files fail to parse, and the catch blocks below swallow that failure.
        /// </summary>
        public enum BackgroundColorTypes
        {
            ColorByField = 0,
            ColorByChannel = 1,
            UseDefault = 2,
        }
        /// <summary>
        /// This class only stores, copies and persists the foreground mode; it never changes which
        /// color array is used.
        /// </summary>
        public enum ForegroundColorTypes
        {
            ColorByField = 0,
            ColorByChannel = 1,
            ColorByContrast = 2,
            UseDefault = 3,
        }
        //
        // Attributes
        //
        private Color[] m_packetColorsBG;
        /// <summary>
        /// This is the table PacketColors, SetColor and GetColor use whenever the background mode
        /// is anything other than ColorByField, and DefaultColorsFG fills it with black.
        /// </summary>
        private Color[] m_packetColorsFG;
        string m_protocolName;
        /// <summary>
        /// Fetched on first use by GetPacketTypeName or GetPacketTypeGroupName and then reused;
        /// Copy does not touch it.
        /// </summary>
        private IAnalyzerProtocol m_AnalyzerProtocol = null;
        private BackgroundColorTypes m_BackgroundColorType = BackgroundColorTypes.UseDefault;
        private ForegroundColorTypes m_ForegroundColorType = ForegroundColorTypes.UseDefault;
        //
        // Constructors
        //
        public CagPacketColorModel()
        {
            // Neither color array nor the protocol name is set here, so Initialize runs with a
            // null protocol name, and the arrays must be assigned later, for example by Copy or
            // the save-string setters, before colors are read.
            Initialize();
        }

        /// <summary>
        /// The base receives the name with spaces turned into underscores, for example "Serial Bus"
        /// becomes "Serial_Bus", while m_protocolName keeps the spaced form; DefaultColorsBG
        /// applies the same replacement to find its XML element.
        /// </summary>
        public CagPacketColorModel(string strInternalModelName)
            : base(strInternalModelName.Replace(" ", "_"))
        {
            m_protocolName = strInternalModelName;
            // 256 entries, one per packet-type index, matching the byte cast used for the
            // packet-type name lookups.
            m_packetColorsBG = new Color[256];
            m_packetColorsFG = new Color[256];

            // Initialize runs only after both arrays exist; the checks below then replace any mode
            // still at UseDefault.
            Initialize();

            if (m_ForegroundColorType == ForegroundColorTypes.UseDefault)
            {
                m_ForegroundColorType = ForegroundColorTypes.ColorByContrast;
            }
            if (m_BackgroundColorType == BackgroundColorTypes.UseDefault)
            {
                // An exact, case-sensitive match on the unreplaced protocol name picks
                // ColorByChannel; every other protocol gets ColorByField.
                if (m_protocolName == "FibreChannel")
                {
                    m_BackgroundColorType = BackgroundColorTypes.ColorByChannel;
                }
                else
                {
                    m_BackgroundColorType = BackgroundColorTypes.ColorByField;
                }
            }
        }


        /// <summary>
        /// Unlike the name constructor, this passes the name to the base unchanged and skips
        /// Initialize and default mode resolution. If BackgroundColorType is missing from the node,
        /// both modes stay UseDefault; if only ForegroundColorType is missing, just the foreground
        /// stays UseDefault.
        /// </summary>
        public CagPacketColorModel(string strInternalModelName, XmlNode PacketColorNode)
            : base(strInternalModelName)
        {
            m_protocolName = strInternalModelName;
            m_packetColorsBG = new Color[256];
            m_packetColorsFG = new Color[256];

            ReadFromXML(PacketColorNode);
        }

        /// <summary>
        /// CagPacketColorModel	copy constructor (performs a deep copy)
        /// </summary>
        /// <param name="rhs"> the right hand object</param>
        public CagPacketColorModel(CagPacketColorModel rhs) : base(rhs)
        {
            // The base copy runs first, then Copy clones the arrays and notifies observers.
            Copy(rhs);
        }

        //
        // Operations
        //

        /// <summary>
        /// Copy	performs deep copy
        /// </summary>
        /// <param name="rhs">  the right hand object</param>
        public void Copy(CagPacketColorModel rhs)
        {
            // Array Clone gives independent arrays, and Color is a struct, so later edits to
            // either model do not reach the other; rhs must have both arrays set.
            m_packetColorsBG = rhs.m_packetColorsBG.Clone() as Color[];
            m_packetColorsFG = rhs.m_packetColorsFG.Clone() as Color[];
            m_protocolName = rhs.m_protocolName;
            // copy modes
            m_ForegroundColorType = rhs.m_ForegroundColorType;
            m_BackgroundColorType = rhs.m_BackgroundColorType;

            // Observers are notified even when the copied values equal the current ones.
            UpdateObservers(this, new SagPacketColorsChanged());
        }

        public void ShallowAssignment(CagPacketColorModel lhs, CagPacketColorModel rhs)
        {
            // A reference check skips copying an object onto itself.
            if (lhs != rhs)
            {
                lhs.Copy(rhs);
                base.ShallowAssignment(lhs, rhs);
            }
        }

        /// <summary>
        /// ShallowAssignment	performs a shallow assignment amd invokes 
        /// ShallowAssignment on all base classes
        /// </summary>
        /// <param name="lhs"> the left hand object</param>
        /// <param name="rhs"> the right hand object</param>
        public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
        {
            // Throws InvalidCastException if either argument is not a CagPacketColorModel.
            CagPacketColorModel tLhs = (CagPacketColorModel)lhs;
            CagPacketColorModel tRhs = (CagPacketColorModel)rhs;
            
            if (tLhs != tRhs)
            {
                tLhs.Copy(tRhs);
                base.ShallowAssignment(tLhs, tRhs);
            }
        }

        public override CagModelBase PolymorphicClone(bool bCopyModelData)
        {
            // True gives a full copy through the copy constructor; false builds a fresh model from
            // the internal model name through the name constructor, which runs Initialize and
            // resolves default modes.
            if (bCopyModelData)
            {
                return new CagPacketColorModel(this);
            }
            return new CagPacketColorModel(m_strInternalModelName);
        }

        protected void Initialize()
        {
            // The parent is passed as CagPacketColorCollectionModel, which is null when there is
            // no parent or it is of another type.
            CagViewerModel.LoadPropertiesFromFile(null, m_protocolName, false, false, true, false, false, null, null, base.ParentModel as CagPacketColorCollectionModel, null, null, null, null, null);
        }

        /// <summary>
        /// ProtocolName	the protocol name
        /// </summary>
        public string ProtocolName
        {
            get
            {
                return m_protocolName;
            }
        }

        /// <summary>
        /// PacketColors	the array of 256 packet colors
        /// </summary>
        public Color[] PacketColors
        {
            get
            {
                // The live array is returned, not a copy, so writing into it changes the model
                // without notifying observers.
                return m_BackgroundColorType == BackgroundColorTypes.ColorByField? m_packetColorsBG : m_packetColorsFG;
            }
            set
            {
                // Replaces the array that the current background mode shows.
                if (m_BackgroundColorType == BackgroundColorTypes.ColorByField)
                {
                    // The reference is stored as given, with no length check.
                    m_packetColorsBG = value;
                }
                else
                    m_packetColorsFG = value;
                UpdateObservers(this, new SagPacketColorsChanged());
            }
        }

        public string PacketColorSaveStringBG
        {
            get
            {
                string[] tStrings = new string[m_packetColorsBG.Length];

                for (int i = 0; i < tStrings.Length; i++)
                {
                    // Each color becomes its signed ARGB integer, for example opaque red
                    // 0xFFFF0000 gives "-65536"; a 256-entry array yields 256 comma-separated
                    // numbers.
                    tStrings[i] = m_packetColorsBG[i].ToArgb().ToString();
                }

                return string.Join(",", tStrings);
            }
            set
            {
                // Null leaves the array untouched. Otherwise the array is resized to the token
                // count, so a string of 10 values gives 10 entries and later indices of 10 or more
                // throw. An empty or non-numeric token makes int.Parse throw after the array has
                // been replaced, leaving default Color values from that token on.
                if (value != null)
                {
                    string[] tStrings = Regex.Split(value, ",");
                    m_packetColorsBG = new Color[tStrings.Length];

                    for (int i = 0; i < tStrings.Length; i++)
                    {
                        m_packetColorsBG[i] = Color.FromArgb(int.Parse(tStrings[i]));
                    }
                }
            }
        }

        public string PacketColorSaveStringFG
        {
            get
            {
                string[] tStrings = new string[m_packetColorsFG.Length];

                for (int i = 0; i < tStrings.Length; i++)
                {
                    tStrings[i] = m_packetColorsFG[i].ToArgb().ToString();
                }

                return string.Join(",", tStrings);
            }
            set
            {
                // Same rules as the BG setter, applied to the FG array.
                if (value != null)
                {
                    string[] tStrings = Regex.Split(value, ",");
                    m_packetColorsFG = new Color[tStrings.Length];

                    for (int i = 0; i < tStrings.Length; i++)
                    {
                        m_packetColorsFG[i] = Color.FromArgb(int.Parse(tStrings[i]));
                    }
                }
            }
        }

        /// <summary>
        /// SetColor	sets the index entry to the given color
        /// </summary>
        /// <param name="index"> the array index</param>
        /// <param name="color"> the given color</param>
        public void SetColor(int index, Color color)
        {
            // No observers are notified here; index must be within the selected array's length.
            if (m_BackgroundColorType == BackgroundColorTypes.ColorByField)
            {
                m_packetColorsBG[index] = color;
            }
            else
            {
                m_packetColorsFG[index] = color;
            }
        }


        /// <summary>
        /// GetColor	gets a color of a given array index
        /// </summary>
        /// <param name="index">  the array index</param>
        /// <returns>the color at the given index</returns>
        public Color GetColor(int index)
        {
            // Reads from the same array that SetColor writes to under the same mode.
            return m_BackgroundColorType == BackgroundColorTypes.ColorByField ? m_packetColorsBG[index] : m_packetColorsFG[index];
        }


        /// <summary>
        /// DefaultColorsBG	because the Pkt Color is contained in the view layout
        /// need to read from the view xml to initialize the color dictionary array
        /// for default values
        /// </summary>
        /// <param name="ProtocolName_p"> the protocol name</param>
        public void DefaultColorsBG(string ProtocolName_p)
        {
            FileStream tFileStream = null;
            StreamReader tStreamReader = null;
            string tFile = null;

            // Per-user, per-assembly isolated storage holds the saved "<protocol>.vly" layout; the
            // factory default file is used only when that layout is absent.
            IsolatedStorageFile tMgr = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            string tFilename = ProtocolName_p + ".vly";
            // With the exact file name as the search pattern, zero matches means no saved layout
            // exists.
            if (tMgr.GetFileNames(tFilename).Length == 0)
            {
                tFile = CagViewerModel.FactoryDefaultViewerLayoutFile(ProtocolName_p);
                if (tFile == null)
                {
                    // No saved layout and no factory file leaves the colors unchanged.
                    return;
                }
                tFileStream = File.OpenRead(tFile);
                tStreamReader = new StreamReader(tFileStream);
            }
            else
            {
                IsolatedStorageFileStream tFileStreamIn = new IsolatedStorageFileStream(tFilename, FileMode.Open, FileAccess.Read, FileShare.Read, tMgr);
                tStreamReader = new StreamReader(tFileStreamIn);
            }

            XmlDocument tXmlDocument = new XmlDocument();
            // The layout must have a root-level ApplicationProperties element; otherwise node0 is
            // null and the next lookup throws.
            tXmlDocument.Load(tStreamReader);

            // Select the file-level node from the filename:
            XmlNode node0 = tXmlDocument.SelectSingleNode("ApplicationProperties");

            XmlNode node = null;

            // and again for the SPT_Protocol Node:
            node = node0.SelectSingleNode("PacketColorCollectionModel/" + ProtocolName_p.Replace(" ", "_"));
            if (node != null)
            {
                // Only colors are loaded; passing true keeps the current modes.
                ReadFromXML(node, true);
            }
            if (tStreamReader != null)
            {
                tStreamReader.Close();
            }

            if (tFileStream != null)
            {
                tFileStream.Close();
            }
        }

        public void DefaultColorsFG()
        {
            // Assumes the FG array has at least 256 entries; a shorter array from the FG
            // save-string setter makes this throw.
            for (int i = 0; i < 256; i++)
            {
                m_packetColorsFG[i] = Color.Black;
            }
        }

        public void DefaultColors(string ProtocolName_p)
        {
            // Resets only the array that is currently used, following the same mode test as
            // GetColor.
            if (m_BackgroundColorType == BackgroundColorTypes.ColorByField)
            {
                DefaultColorsBG(ProtocolName_p);
            }
            else
            {
                DefaultColorsFG();
            }
        }


        public string GetPacketTypeGroupName(int index)
        {
            if (m_AnalyzerProtocol == null)
            {
                // The protocol is resolved by name once and cached in m_AnalyzerProtocol.
                CagProtocolMgr tCagProtocolMgr = CagProtocolMgr.GetInstance();
                m_AnalyzerProtocol = tCagProtocolMgr.GetProtocol(m_protocolName);
            }
            // The cast keeps the low byte, so 256 maps to 0 and 300 maps to 44.
            return m_AnalyzerProtocol.GetPacketTypeGroupName((byte)index);
        }

        public string GetPacketTypeName(int index)
        {
            if (m_AnalyzerProtocol == null)
            {
                CagProtocolMgr tCagProtocolMgr = CagProtocolMgr.GetInstance();
                m_AnalyzerProtocol = tCagProtocolMgr.GetProtocol(m_protocolName);
            }
            return m_AnalyzerProtocol.GetPacketTypeName((byte)index);
        }

        public BackgroundColorTypes BackgroundColorType
        {
            get
            {
                return m_BackgroundColorType;
            }
            set
            {
                // Each sibling's field is set directly rather than through this property, so the
                // change does not spread further and only this model notifies its observers. A
                // recognized sub-protocol needs ParentModel to be a CagPacketColorCollectionModel
                // that returns a model for that name.
                m_BackgroundColorType = value;
                CagProtocolMgr tCagProtocolMgr = CagProtocolMgr.GetInstance();
                IAnalyzerProtocol tProtocol = tCagProtocolMgr.GetProtocol(ProtocolName);
                if (tProtocol != null)
                {
                    foreach (string subProtocolName in tProtocol.PossibleSubProtocols)
                    {
                        IAnalyzerProtocol tSubProtocol = tCagProtocolMgr.GetProtocol(subProtocolName);
                        if (tSubProtocol != null)
                        {
                            CagPacketColorCollectionModel tPktColorColMdl = base.ParentModel as CagPacketColorCollectionModel;
                            CagPacketColorModel tPktColorModel = tPktColorColMdl.GetPacketColorModel(subProtocolName);
                            tPktColorModel.m_BackgroundColorType = value;
                        }
                    }
                }
                UpdateObservers(this, new SagPacketColorsChanged());
            }
        }

        public ForegroundColorTypes ForegroundColorType
        {
            get
            {
                return m_ForegroundColorType;
            }
            set
            {
                // Same spreading as BackgroundColorType: recognized sub-protocol models get the
                // field set directly, and only this model notifies observers.
                m_ForegroundColorType = value;
                CagProtocolMgr tCagProtocolMgr = CagProtocolMgr.GetInstance();
                IAnalyzerProtocol tProtocol = tCagProtocolMgr.GetProtocol(ProtocolName);
                if (tProtocol != null)
                {
                    foreach (string subProtocolName in tProtocol.PossibleSubProtocols)
                    {
                        IAnalyzerProtocol tSubProtocol = tCagProtocolMgr.GetProtocol(subProtocolName);
                        if (tSubProtocol != null)
                        {
                            CagPacketColorCollectionModel tPktColorColMdl = base.ParentModel as CagPacketColorCollectionModel;
                            CagPacketColorModel tPktColorModel = tPktColorColMdl.GetPacketColorModel(subProtocolName);
                            tPktColorModel.m_ForegroundColorType = value;
                        }
                    }
                }
                UpdateObservers(this, new SagPacketColorsChanged());
            }
        }

        /// <summary>
        /// DisplayInformation defers to the base class
        /// </summary>
        public override void DisplayInformation()
        {
            base.DisplayInformation();
        }


        /// <summary>
        /// ReadFromXML	reads packet color node
        /// </summary>
        /// <param name="node_p"> the xml node</param>
        public void ReadFromXML(XmlNode node_p)
        {
            // Color elements are optional, but the mode elements are required. A missing mode
            // element or an unknown enum name throws inside the try, is swallowed, and leaves any
            // earlier assignments in place.
            try
            {
                XmlNode node = node_p.SelectSingleNode("PacketColorSaveString");
                if (node != null)
                {
                    this.PacketColorSaveStringBG = node.InnerText;
                }
                node = node_p.SelectSingleNode("PacketColorSaveStringFG");
                if (node != null)
                {
                    this.PacketColorSaveStringFG = node.InnerText;
                }
                m_BackgroundColorType = (BackgroundColorTypes)Enum.Parse(typeof(BackgroundColorTypes), node_p.SelectSingleNode("BackgroundColorType").InnerText);
                m_ForegroundColorType = (ForegroundColorTypes)Enum.Parse(typeof(ForegroundColorTypes), node_p.SelectSingleNode("ForegroundColorType").InnerText);
            }
            catch (Exception tException)
            {
                tException.ToString(); // suppress default warnings
            }
        }


        public void ReadFromXML(XmlNode node_p, bool ignoreMode)
        {
            try
            {
                XmlNode node = node_p.SelectSingleNode("PacketColorSaveString");
                if (node != null)
                {
                    this.PacketColorSaveStringBG = node.InnerText;
                }
                node = node_p.SelectSingleNode("PacketColorSaveStringFG");
                if (node != null)
                {
                    this.PacketColorSaveStringFG = node.InnerText;
                }
                // ignore mode unless asked since the SetDefaultColors will get called from the startup Defaults
                if (!ignoreMode)
                {
                    m_BackgroundColorType = (BackgroundColorTypes)Enum.Parse(typeof(BackgroundColorTypes), node_p.SelectSingleNode("BackgroundColorType").InnerText);
                    m_ForegroundColorType = (ForegroundColorTypes)Enum.Parse(typeof(ForegroundColorTypes), node_p.SelectSingleNode("ForegroundColorType").InnerText);
                }
            }
            catch (Exception tException)
            {
                tException.ToString(); // suppress default warnings
            }
        }

        /// <summary>
        /// ReadFromXML - Populates the model with values from an XML string
        /// </summary>
        /// <param name="ApplicationParameters"></param>
        public override void ReadFromXML(string ApplicationParameters)
        {
            // An empty string returns at once; null throws here, and malformed XML throws from
            // LoadXml, because both are outside the try.
            if (ApplicationParameters.Length == 0)
            {
                return;
            }
            XmlDocument tXmlDocument = new XmlDocument();
            tXmlDocument.LoadXml(ApplicationParameters);
            try
            {

                // Paths are relative to base.ApplicationParametersPath and use the element names
                // that PersistWithXML writes.
                XmlNode tXmlNode = tXmlDocument.SelectSingleNode(base.ApplicationParametersPath + "/PacketColorSaveString");
                if (tXmlNode != null)
                {
                    this.PacketColorSaveStringBG = tXmlNode.InnerText;
                }
                tXmlNode = tXmlDocument.SelectSingleNode(base.ApplicationParametersPath + "/PacketColorSaveStringFG");
                if (tXmlNode != null)
                {
                    this.PacketColorSaveStringFG = tXmlNode.InnerText;
                }
                m_BackgroundColorType = (BackgroundColorTypes)Enum.Parse(typeof(BackgroundColorTypes), tXmlDocument.SelectSingleNode(base.ApplicationParametersPath + "/BackgroundColorType").InnerText);
                m_ForegroundColorType = (ForegroundColorTypes)Enum.Parse(typeof(ForegroundColorTypes), tXmlDocument.SelectSingleNode(base.ApplicationParametersPath + "/ForegroundColorType").InnerText);
            }
            catch (Exception tException)
            {
                tException.ToString(); // suppress default warnings
            }
        }


        /// <summary>
        /// PersistWithXML - Writes the model to the given XML writer
        /// </summary>
        public override void PersistWithXML(XmlTextWriter writer)
        {
            // The BG colors go under the element with no suffix, which the readers expect; modes
            // are written as enum names for Enum.Parse to read back.
            writer.WriteElementString("PacketColorSaveString", PacketColorSaveStringBG);
            writer.WriteElementString("PacketColorSaveStringFG", PacketColorSaveStringFG);
            writer.WriteElementString("BackgroundColorType", BackgroundColorType.ToString());
            writer.WriteElementString("ForegroundColorType", ForegroundColorType.ToString());
        }

        /// <summary>
        /// SetDefaultColors	included for framework completeness; invokes Initialize
        /// </summary>
        public void SetDefaultColors()
        {
            // Only Initialize runs again; UseDefault modes are not resolved and observers are not
            // notified.
            Initialize();
        }
    }
}
