/*
 * Holds one field name for a sub-column and saves it as XML. The XmlNode constructor reads the
 * FieldName child text that PersistWithXML writes inside a CagSubColumn element, so a saved
 * element can be passed back in to rebuild the object.
 */
using System;
using System.Xml;


namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    public class CagSubColumn
    {
        public CagSubColumn(string fieldName)
        {
            m_FieldName = fieldName;
        }

        public CagSubColumn(CagSubColumn rhs)
        {
            Copy(rhs);
        }

        /// <summary>
        /// Overwrites only the field name.
        /// </summary>
        public void Copy(CagSubColumn rhs)
        {
            m_FieldName = rhs.m_FieldName;
        }


        public CagSubColumn(XmlNode CagSubColumnNode)
        {
            m_FieldName = CagSubColumnNode.SelectSingleNode("FieldName").InnerText;
        }

        public string FieldName
        {
            get { return m_FieldName; }
        }
      
        public void PersistWithXML(XmlTextWriter writer)
        {
            writer.WriteStartElement("CagSubColumn");
            writer.WriteElementString("FieldName", FieldName);
            writer.WriteEndElement();
        }

        #region private members

        private String m_FieldName;

        #endregion
    }
}
