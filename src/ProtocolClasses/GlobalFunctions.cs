namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses
{
	/// <summary>
	/// Byte and bit helpers shared by the host and the protocol plug-ins.
	/// </summary>
	public class GlobalFunctions
	{
		/// <summary>
		/// Two upper-case hex digits for each byte value, "00" to "FF".
		/// </summary>
		public static readonly string[] ByteToHexString = MakeHexStrings();

		private static string[] MakeHexStrings()
		{
			string[] hex = new string[256];
			for (int i = 0; i < 256; i++)
				hex[i] = i.ToString("X2");
			return hex;
		}

		/// <summary>
		/// Packs the eight bits (one byte each, 0 or 1) from offset on into a byte, the first as the
		/// highest bit.
		/// </summary>
		public static byte BitArrayToByte(byte[] bits, int offset)
		{
			int value = 0;
			for (int i = 0; i < 8; i++)
				value = (value << 1) | (bits[offset + i] & 1);
			return (byte)value;
		}

		/// <summary>
		/// The four bytes from offset on as one unsigned value.
		/// </summary>
		public static uint ByteArrayToDWord(byte[] bytes, int offset, bool bigEndian)
		{
			return (uint)ToNumber(bytes, offset, 4, bigEndian);
		}

		/// <summary>
		/// The bytes from offset to the end (at most eight; durations have six) as one unsigned value.
		/// </summary>
		public static ulong byteArrayToTimestamp(byte[] bytes, int offset, bool bigEndian)
		{
			return ToNumber(bytes, offset, System.Math.Min(8, bytes.Length - offset), bigEndian);
		}

		private static ulong ToNumber(byte[] bytes, int offset, int count, bool bigEndian)
		{
			ulong value = 0;
			for (int i = 0; i < count; i++)
				value = (value << 8) | bytes[bigEndian ? offset + i : offset + count - 1 - i];
			return value;
		}
	}
}
