/*
 * Holds payload view settings for one protocol, keeping one PayloadViewSettings record per integer
 * transaction level in a Hashtable. The first time a level is read or written, a record is created
 * for it with fixed defaults, so the getters and setters never meet a missing level. The model
 * round-trips through XML as a SettingsMap element with one Setting element per level. Copying or
 * cloning gives each model its own record objects. The parameterless and three-argument
 * constructors fill the map from saved settings, the XML constructor fills it from a node, and the
 * observer callback ignores every notification.
 */
using System;
using System.Collections;
using Agilent.BRARENIA.SPT.Tools;
using System.Xml;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    public class CagPayloadViewSettingsModel: CagPersistableModelBase, IagObserver
    {
        public const string kNodeName_PayloadViewSettingsModel = "PayloadViewSettingsModel";
        
        private string protocolName;
        private CagViewerModel viewerModel;

        /// <summary>
        /// Keys are boxed int levels and values are PayloadViewSettings; a level appears here only
        /// after it was read, written, copied or loaded.
        /// </summary>
        private Hashtable payLoadViewSettingsMap;

        #region Construction
        /// <summary>
        /// protocolName is still null when LoadDefaultSettings runs from this constructor.
        /// </summary>
        public CagPayloadViewSettingsModel()
        {
            payLoadViewSettingsMap = new Hashtable();
            this.LoadDefaultSettings();
        }
        public CagPayloadViewSettingsModel(string strInternalModelName, string protocolName, CagViewerModel viewerModel): base(strInternalModelName)
        {
            this.m_strInternalModelName = strInternalModelName;
            this.protocolName = protocolName;
            this.viewerModel = viewerModel;
            this.payLoadViewSettingsMap = new Hashtable();
            this.LoadDefaultSettings();
        }

        /// <summary>
        /// Does not load saved defaults; a node without SettingsMap leaves the map empty, and
        /// FromXml's result is discarded.
        /// </summary>
        public CagPayloadViewSettingsModel(string strInternalModelName, string protocolName, CagViewerModel viewerModel, XmlNode xmlNode)
            : base(strInternalModelName)
        {
            this.m_strInternalModelName = strInternalModelName;
            this.protocolName = protocolName;
            this.viewerModel = viewerModel;
            this.payLoadViewSettingsMap = new Hashtable();
            this.FromXml(xmlNode);
        }        

        /// <summary>
        /// Copy constructor
        /// </summary>
        public CagPayloadViewSettingsModel(CagPayloadViewSettingsModel rhs)
            : base(rhs)
        {
            // The map must exist before Copy, which clears and refills it.
            this.payLoadViewSettingsMap = new Hashtable();
            this.Copy(rhs);
        }       

        #endregion
               
        /// <summary>
        /// Clears first so that levels present only in this model are dropped, then clones every
        /// record so that setters on one model leave the other's records alone; viewerModel is
        /// shared by reference.
        /// </summary>
        private void Copy(CagPayloadViewSettingsModel rhs)
        {   
            this.viewerModel = rhs.viewerModel;
            this.protocolName = rhs.protocolName;
            this.payLoadViewSettingsMap.Clear();
            foreach (int level in rhs.payLoadViewSettingsMap.Keys)
            {
                this.payLoadViewSettingsMap[level] = ((PayloadViewSettings)rhs.payLoadViewSettingsMap[level]).Clone();
            }
        }

        /// <summary>
        /// Hashtable returns null for a missing key, so the first request for a level stores a
        /// fresh default record. For example, GetColsPerRow(2) on an empty map adds level 2 and
        /// returns 4, and PersistWithXML will then write that level.
        /// </summary>
        private PayloadViewSettings GetSettingsObj(int transLevel)
        {
            object settingsObj = this.payLoadViewSettingsMap[transLevel];
            if (settingsObj == null)
            {
                settingsObj = this.payLoadViewSettingsMap[transLevel] = new PayloadViewSettings(transLevel);
            }
            return (PayloadViewSettings)settingsObj;
        }            

        /// <summary>
        ///  Load columns with person's saved settings
        /// </summary>
        private void LoadDefaultSettings()
        {
            // Passes this model as the loader's last argument, where CagPacketColumnModel passes
            // itself in an earlier slot.
            CagViewerModel.LoadPropertiesFromFile(null, this.protocolName, false, false, false, false, true, null, null, null, null, null, null, null, this);
        }
        #region Shallow assignment
        /// <summary>
        /// Skips identical references; otherwise it copies the records, lets the base class assign
        /// its part and notifies with SagPayloadViewSettingsChanged.
        /// </summary>
        public void ShallowAssignment(CagPayloadViewSettingsModel lhs, CagPayloadViewSettingsModel rhs)
        {
            if (lhs != rhs)
            {
                lhs.Copy(rhs);
                base.ShallowAssignment(lhs, rhs);
                UpdateObservers(this, new SagPayloadViewSettingsChanged());
            }
        }       


        /// <summary>
        /// Performs a shallow assignment by having "this" model take on attributes from
        /// another model of this type.
        /// </summary>
        /// <param name="lhs">The model that will have the attribute shallow assigned to it (i.e "this")</param>
        /// <param name="rhs">The model that is the source of the shallow assignment</param>
        public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
        {
            // The casts throw InvalidCastException if either model is of another type.
            CagPayloadViewSettingsModel lhsModel = (CagPayloadViewSettingsModel)lhs;
            CagPayloadViewSettingsModel rhsModel = (CagPayloadViewSettingsModel)rhs;
            if (lhsModel != rhsModel)
            {
                lhsModel.Copy(rhsModel);
                base.ShallowAssignment(lhsModel, rhsModel);
                UpdateObservers(this, new SagPayloadViewSettingsChanged());
            }
        }

        /// <summary>
        /// Creates a clone with polymorphic behavior.
        /// </summary>
        public override CagModelBase PolymorphicClone(bool bCopyModelData)
        {
            if (bCopyModelData)
            {
                return new CagPayloadViewSettingsModel(this);
            }
            else
            {
                return new CagPayloadViewSettingsModel(this.m_strInternalModelName, this.protocolName, this.viewerModel);
            }
        }
        #endregion
     
        /// <summary>
        /// GetSettingsObj is only called here for keys that already exist, so it adds nothing and
        /// the Keys enumeration is not modified mid-loop. Levels are written in Hashtable order,
        /// not sorted.
        /// </summary>
        public override void PersistWithXML(XmlTextWriter writer)
        {
            writer.WriteStartElement("SettingsMap");

            foreach (int transLevel in this.payLoadViewSettingsMap.Keys)
            {
                PayloadViewSettings settingsObj = this.GetSettingsObj(transLevel);
                settingsObj.ToXml(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Returns false when there is no SettingsMap child or when anything throws; records added
        /// before a throw stay in the map. A Setting with the same Level as an earlier one replaces
        /// it.
        /// </summary>
        public bool FromXml(XmlNode node)
        {
            try
            {       
                XmlNode settingsMapNode = null;
                settingsMapNode = node.SelectSingleNode("SettingsMap");
                if(settingsMapNode == null)
                {
                    return false;
                }

                foreach (XmlNode settingNode in settingsMapNode.ChildNodes)
                {
                    // The per-record parse result is ignored: a Setting missing Level is stored
                    // under key -1, and one missing a later attribute keeps the values read before
                    // it and defaults for the rest.
                    PayloadViewSettings settingsObj = PayloadViewSettings.CreateFromXml(settingNode);
                    this.payLoadViewSettingsMap[settingsObj.transLevel] = settingsObj;                    
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private class PayloadViewSettings
        {
            /// <summary>
            /// Also serves as the map key; CreateFromXml starts it at -1 until the Level attribute
            /// is read.
            /// </summary>
            public int transLevel;
            public BytesPerCol bytesPerCol;
            public int colsPerRow;
            public bool isBigEndian;
            public DisplayTypes dataFormat;
            public UInt32 offset;

            /// <summary>
            /// These defaults apply to every new level: 4-byte columns, 4 columns per row,
            /// little-endian, decimal, offset 0.
            /// </summary>
            public PayloadViewSettings(int transLevel)
            {
                this.transLevel = transLevel;
                this.bytesPerCol = BytesPerCol.Byte_4;
                this.colsPerRow = 4;
                this.isBigEndian = false;
                this.dataFormat = DisplayTypes.DEC;
                this.offset = 0;
            }

            public PayloadViewSettings Clone()
            {
                PayloadViewSettings settingsObj = new PayloadViewSettings(this.transLevel);
                settingsObj.bytesPerCol = this.bytesPerCol;
                settingsObj.colsPerRow = this.colsPerRow;
                settingsObj.isBigEndian = this.isBigEndian;
                settingsObj.dataFormat = this.dataFormat;
                settingsObj.offset = this.offset;

                return settingsObj;
            }
            
            /// <summary>
            /// Enums and the bool are written with ToString, which Enum.Parse and Boolean.Parse in
            /// FromXml read back, so attribute names and text must stay in step with FromXml.
            /// </summary>
            public void ToXml(XmlTextWriter writer)
            {
                writer.WriteStartElement("Setting");
                writer.WriteAttributeString("Level", this.transLevel.ToString());
                writer.WriteAttributeString("BytesPerCol", this.bytesPerCol.ToString());
                writer.WriteAttributeString("ColsPerRow", this.colsPerRow.ToString());
                writer.WriteAttributeString("IsBigEndian", this.isBigEndian.ToString());
                writer.WriteAttributeString("DataFormat", this.dataFormat.ToString());
                writer.WriteAttributeString("Offset", this.offset.ToString());                                
                writer.WriteEndElement();
            }

            public static PayloadViewSettings CreateFromXml(XmlNode node)
            {                
                PayloadViewSettings obj = new PayloadViewSettings(-1);
                obj.FromXml(node);
                return obj;
            }

            /// <summary>
            /// Reads attributes in a fixed order and stops at the first missing one, returning
            /// false with the earlier fields already set. Parse errors, such as non-numeric text or
            /// a negative Offset, are caught and also return false.
            /// </summary>
            public bool FromXml(XmlNode node)
            {
                try
                {                    
                    XmlAttribute atr = null;

                    atr = node.Attributes["Level"];
                    if (atr == null)
                    {
                        return false;
                    }
                    this.transLevel = Int32.Parse(atr.Value);

                    atr = node.Attributes["BytesPerCol"];
                    if (atr == null)
                    {
                        return false;
                    }
                    this.bytesPerCol = (BytesPerCol)Enum.Parse(typeof(BytesPerCol), atr.Value);

                    atr = node.Attributes["ColsPerRow"];
                    if (atr == null)
                    {
                        return false;
                    }
                    this.colsPerRow = Int32.Parse(atr.Value);

                    atr = node.Attributes["IsBigEndian"];
                    if (atr == null)
                    {
                        return false;
                    }
                    this.isBigEndian = Boolean.Parse(atr.Value);

                    atr = node.Attributes["DataFormat"];
                    if (atr == null)
                    {
                        return false;
                    }
                    this.dataFormat = (DisplayTypes)Enum.Parse(typeof(DisplayTypes), atr.Value);

                    atr = node.Attributes["Offset"];
                    if (atr == null)
                    {
                        return false;
                    }
                    this.offset = UInt32.Parse(atr.Value);
                }
                catch
                {
                    return false;
                }

                return true;
            }
        }
        
        /// <summary>
        /// Every getter and setter goes through GetSettingsObj, so touching a level not yet seen
        /// creates it.
        /// </summary>
        public BytesPerCol GetBytesPerCol(int transLevel)
        {
            return GetSettingsObj(transLevel).bytesPerCol;
        }

        public void SetBytesPerCol(int transLevel, BytesPerCol bytesPerCol)
        {
            GetSettingsObj(transLevel).bytesPerCol = bytesPerCol;
        }

        public int GetColsPerRow(int transLevel)
        {
            return GetSettingsObj(transLevel).colsPerRow;
        }

        public void SetColsPerRow(int transLevel, int colsPerRow)
        {
            GetSettingsObj(transLevel).colsPerRow = colsPerRow;
        }

        public bool GetIsBigEndian(int transLevel)
        {
            return GetSettingsObj(transLevel).isBigEndian;
        }

        public void SetIsBigEndian(int transLevel, bool isBigEndian)
        {
            GetSettingsObj(transLevel).isBigEndian = isBigEndian;
        }

        public DisplayTypes GetDataFormat(int transLevel)
        {
            return GetSettingsObj(transLevel).dataFormat;
        }

        public void SetDataFormat(int transLevel, DisplayTypes dataFormat)
        {
            GetSettingsObj(transLevel).dataFormat = dataFormat;
        }

        public UInt32 GetOffset(int transLevel)
        {
            return GetSettingsObj(transLevel).offset;
        }

        public void SetOffset(int transLevel, UInt32 offset)
        {
            GetSettingsObj(transLevel).offset = offset;
        }

        /// <summary>
        /// Takes no action on any notification it receives.
        /// </summary>
        public void UpdateMVC(object sender, object notifyArgs)
        {            
        }                
    }
}
