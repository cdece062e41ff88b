using System.Collections;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses
{
	/// <summary>
	/// One decoded record. The protocol plug-in fills the public fields and adds its named fields
	/// with AddField; the host sets SourceHandle for the source the record came from.
	/// </summary>
	public class DecodedPacket
	{
		public int PacketNr;
		public int SourceHandle;
		public int Port;
		public long Timestamp;
		public long TransmissionTime;
		public int Count;
		/// <summary>Length of the packet in bits.</summary>
		public int Length;
		public byte PacketType;
		public string Overhead = "";
		/// <summary>The packet's bits, one byte (0 or 1) per bit, first bit first.</summary>
		public byte[] BitStream;
		public IAnalyzerProtocol Protocol;

		private ArrayList m_Fields = new ArrayList();
		private Hashtable m_FieldIDs = new Hashtable();

		/// <summary>
		/// Adds a named field and returns it (to set ValueDescription or Error). A second field of
		/// the same name takes over the name.
		/// </summary>
		public DataTransport AddField(string name, byte[] rawValue, DisplayTypes displayType, DisplayLocations location)
		{
			DataTransport field = new DataTransport(rawValue, displayType, location);
			m_FieldIDs[name] = (ulong)m_Fields.Count;
			m_Fields.Add(field);
			return field;
		}

		/// <summary>
		/// The id of the named field, or ulong.MaxValue when the packet has no such field.
		/// </summary>
		public ulong IDforField(string name)
		{
			object id = m_FieldIDs[name];
			return id == null ? ulong.MaxValue : (ulong)id;
		}

		/// <summary>
		/// The field of an id from IDforField, or null for an unknown id.
		/// </summary>
		public DataTransport GetField(ulong id)
		{
			return id < (ulong)m_Fields.Count ? (DataTransport)m_Fields[(int)id] : null;
		}
	}
}
