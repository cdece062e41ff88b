/*
 * Holds a decoded field string together with the display type used to show it, and moves that pair
 * between objects and XML. PersistWithXML writes a CagDecodeField element with FieldString and
 * DisplayType children, and the XmlNode constructor reads them back by child name. Instances sort
 * by field string alone.
 */
using System;
using System.Xml;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    /// <summary>
    /// CagDecodeField  -- a decoded field string together with the type used to display it
    /// </summary>
    public class CagDecodeField : IComparable
    {
        #region Instance Data
        private string m_FieldString;
        private DisplayTypes m_DisplayType;
        #endregion

        #region Constructors & Destructors
        public CagDecodeField(string FieldString, DisplayTypes DisplayType)
        {
            this.m_FieldString = FieldString;
            this.m_DisplayType = DisplayType;
        }
        public CagDecodeField(CagDecodeField rhs)
        {
            this.Copy(rhs);
        }
        public CagDecodeField(XmlNode CagDecodeFieldNode)
        {
            this.m_FieldString = CagDecodeFieldNode.SelectSingleNode("FieldString").InnerText;
            // Enum.Parse here is case-sensitive and throws if the text is not a DisplayTypes
            // member name. A missing child makes SelectSingleNode return null, so reading
            // InnerText throws.
            this.m_DisplayType = (DisplayTypes)Enum.Parse(typeof(DisplayTypes), CagDecodeFieldNode.SelectSingleNode("DisplayType").InnerText);
        }
        #endregion

        #region Accessors
        public string FieldString
        { get { return this.m_FieldString; } set { this.m_FieldString = value; } }

        public DisplayTypes DisplayType
        { get { return this.m_DisplayType; } set { this.m_DisplayType = value; } }
        #endregion

        #region Methods
        public void Copy(CagDecodeField rhs)
        {
            this.m_FieldString = rhs.m_FieldString;
            this.m_DisplayType = rhs.m_DisplayType;
        }

        public void PersistWithXML(XmlTextWriter writer)
        {
            writer.WriteStartElement("CagDecodeField");
            writer.WriteElementString("FieldString", this.FieldString);
            // ToString writes the member name, which is the form Enum.Parse in the XML constructor
            // expects.
            writer.WriteElementString("DisplayType", this.DisplayType.ToString());
            writer.WriteEndElement();
        }
        #endregion

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (obj is CagDecodeField)
            {
                CagDecodeField dlf = (CagDecodeField)obj;
                // The order ignores DisplayType, so two fields with equal strings compare as 0
                // even if their display types differ. A null m_FieldString here throws.
                return this.m_FieldString.CompareTo(dlf.m_FieldString);
            }
            // Any other type, including null, throws instead of being ordered.
            throw (new ArgumentException("object is not a CagDecodeField"));
        }

        #endregion
    }
}
