using System.Collections;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses
{
	/// <summary>
	/// A protocol plug-in. The host loads every public class with this interface (and a parameterless
	/// constructor) from the protocol folder and hands each the table of all plug-ins by Name.
	/// </summary>
	public interface IAnalyzerProtocol
	{
		string Name { get; }
		string[] PossibleSubProtocols { get; }
		ICollection FieldNames { get; }

		void SetProtocols(Hashtable protocols);
		DisplayTypes GetDisplayFormat(string fieldName);
		void SetDisplayFormat(string fieldName, DisplayTypes displayType);
		string GetPacketTypeName(byte packetType);
		string GetPacketTypeGroupName(byte packetType);

		/// <summary>
		/// Decodes one packet; GetDecodedPacket then returns the result of the last call.
		/// </summary>
		void ProcessPacket(byte[] data, byte[] mask, byte port, long timestamp, long xmitTime, int packetNr,
			int count, string padding, bool ignoreDataUnderrun, Hashtable variables);
		DecodedPacket GetDecodedPacket();
	}
}
