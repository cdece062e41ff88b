using System.Xml;
using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication {

	/// <summary>
	/// The foreground colour of each channel string of one protocol; saved and loaded as the
	/// ChannelColorModelFG section of layouts and session parameters (ReadFromXML with port
	/// remapping as the background model's).
	/// </summary>
	public class CagChannelColorModelFG : CagChannelColorModel {

		public CagChannelColorModelFG(string strInternalModelName, string protocolName) : base(strInternalModelName, protocolName) {
		} // CagChannelColorModelFG

		public CagChannelColorModelFG(string strInternalModelName, string protocolName, XmlNode CCMNode) : base(strInternalModelName, protocolName, CCMNode) {
		} // CagChannelColorModelFG

		public CagChannelColorModelFG(CagChannelColorModelFG rhs) : base(rhs) {
		} // CagChannelColorModelFG

		public override CagModelBase PolymorphicClone(bool bCopyModelData) {
			if(bCopyModelData) { return new CagChannelColorModelFG(this); } // if

			return new CagChannelColorModelFG(m_strInternalModelName, m_ProtocolName);
		} // PolymorphicClone

		public override void DefaultColors() {
			// Only the ChannelColorModelFG section of the layout file is read into this model.
			CagViewerModel.LoadPropertiesFromFile(null, m_ProtocolName, false, false, true, false, false, null, null, null, null, this, null, null, null);
		} // DefaultColors
	} // CagChannelColorModelFG
} // namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
