// Stand-in for the PCI Express protocol plug-in: decodes the small packet layout below into named fields.
using System.Collections;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace ProtocolPlugins
{
	/// <summary>
	/// Packet layout (bytes, most significant first):
	///   0     Type    packet type (PacketType): 0x00 MRd, 0x40 MWr, 0x04 CfgRd0, 0x44 CfgWr0, 0x0A Cpl, 0x4A CplD
	///   1     Tag
	///   2-3   Length  number of data bytes
	///   4-7   Address
	///   8-    Data    Length bytes
	/// Fields: "Type" (value description: the type name), "Tag", "Length", "Address" for the listing; "Header"
	/// (bytes 0-7) and "Data" for header and info displays. A packet shorter than its layout keeps the fields
	/// that it holds whole; short data carries the error "Data underrun" unless ignoreDataUnderrun. The padding
	/// text is kept as Overhead; the mask is not used.
	/// </summary>
	public class PciExpressProtocol : IAnalyzerProtocol
	{
		private static readonly string[] s_FieldNames = { "Type", "Tag", "Length", "Address", "Header", "Data" };
		private Hashtable m_DisplayFormats = new Hashtable();
		private Hashtable m_Protocols;
		private DecodedPacket m_Packet;

		public PciExpressProtocol()
		{
			m_DisplayFormats["Tag"] = DisplayTypes.DEC;
			m_DisplayFormats["Length"] = DisplayTypes.DEC;
		}

		public string Name { get { return "PCI Express"; } }

		public string[] PossibleSubProtocols { get { return new string[0]; } }

		public ICollection FieldNames { get { return (string[])s_FieldNames.Clone(); } }

		public void SetProtocols(Hashtable protocols) { m_Protocols = protocols; }

		/// <summary>DEFAULT for a field without a format of its own.</summary>
		public DisplayTypes GetDisplayFormat(string fieldName)
		{
			object format = m_DisplayFormats[fieldName];
			return format == null ? DisplayTypes.DEFAULT : (DisplayTypes)format;
		}

		public void SetDisplayFormat(string fieldName, DisplayTypes displayType) { m_DisplayFormats[fieldName] = displayType; }

		public string GetPacketTypeName(byte packetType)
		{
			switch (packetType)
			{
				case 0x00: return "MRd";
				case 0x40: return "MWr";
				case 0x04: return "CfgRd0";
				case 0x44: return "CfgWr0";
				case 0x0A: return "Cpl";
				case 0x4A: return "CplD";
				default: return "Type 0x" + GlobalFunctions.ByteToHexString[packetType];
			}
		}

		public string GetPacketTypeGroupName(byte packetType)
		{
			switch (packetType)
			{
				case 0x00: case 0x40: return "Memory";
				case 0x04: case 0x44: return "Configuration";
				case 0x0A: case 0x4A: return "Completion";
				default: return "Other";
			}
		}

		public void ProcessPacket(byte[] data, byte[] mask, byte port, long timestamp, long xmitTime, int packetNr,
			int count, string padding, bool ignoreDataUnderrun, Hashtable variables)
		{
			DecodedPacket dp = new DecodedPacket();
			dp.PacketNr = packetNr;
			dp.Port = port;
			dp.Timestamp = timestamp;
			dp.TransmissionTime = xmitTime;
			dp.Count = count;
			dp.Length = data.Length * 8;
			dp.Overhead = padding;
			dp.Protocol = this;
			dp.BitStream = new byte[data.Length * 8];
			for (int i = 0; i < dp.BitStream.Length; i++)
				dp.BitStream[i] = (byte)((data[i / 8] >> (7 - i % 8)) & 1);

			if (data.Length > 0)
			{
				dp.PacketType = data[0];
				Add(dp, "Type", data, 0, 1, DisplayLocations.ListingOrDetailsOrSummaryAndMetrics).ValueDescription = GetPacketTypeName(data[0]);
			}
			if (data.Length > 1)
				Add(dp, "Tag", data, 1, 1, DisplayLocations.ListingOrDetailsOrSummaryAndMetrics);
			if (data.Length > 3)
				Add(dp, "Length", data, 2, 2, DisplayLocations.ListingOrDetailsOrSummaryAndMetrics);
			if (data.Length > 7)
			{
				int length = (data[2] << 8) | data[3];
				Add(dp, "Address", data, 4, 4, DisplayLocations.ListingOrDetailsOrSummaryAndMetrics);
				Add(dp, "Header", data, 0, 8, DisplayLocations.HEADER);
				DataTransport dataField = Add(dp, "Data", data, 8, System.Math.Min(length, data.Length - 8), DisplayLocations.INFO);
				if (data.Length - 8 < length && !ignoreDataUnderrun)
					dataField.Error = "Data underrun";
			}
			m_Packet = dp;
		}

		public DecodedPacket GetDecodedPacket() { return m_Packet; }

		private DataTransport Add(DecodedPacket dp, string name, byte[] data, int offset, int length, DisplayLocations location)
		{
			byte[] raw = new byte[length];
			System.Array.Copy(data, offset, raw, 0, length);
			return dp.AddField(name, raw, GetDisplayFormat(name), location);
		}
	}
}
