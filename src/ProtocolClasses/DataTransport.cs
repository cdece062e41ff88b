using System.Text;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses
{
	/// <summary>
	/// One decoded field: its raw bytes (most significant first) and how and where it is shown.
	/// </summary>
	public class DataTransport
	{
		public readonly byte[] RawValue;
		public readonly DisplayLocations Location;
		public DisplayTypes DisplayType;
		public string Error = "";
		public string ValueDescription = "";

		public DataTransport(byte[] rawValue, DisplayTypes displayType, DisplayLocations location)
		{
			RawValue = rawValue;
			DisplayType = displayType;
			Location = location;
		}

		/// <summary>
		/// The raw value as an unsigned number: decimal for DEC, else "0x" and two hex digits a byte.
		/// </summary>
		public string Value
		{
			get
			{
				if (RawValue == null || RawValue.Length == 0)
					return "";
				if (DisplayType == DisplayTypes.DEC)
					return ToDecimal(RawValue);
				StringBuilder sb = new StringBuilder("0x", 2 + 2 * RawValue.Length);
				foreach (byte b in RawValue)
					sb.Append(GlobalFunctions.ByteToHexString[b]);
				return sb.ToString();
			}
		}

		// Long division of the big-endian number by 10 until it is zero.
		private static string ToDecimal(byte[] rawValue)
		{
			byte[] n = (byte[])rawValue.Clone();
			StringBuilder digits = new StringBuilder();
			bool nonZero;
			do
			{
				int rest = 0;
				nonZero = false;
				for (int i = 0; i < n.Length; i++)
				{
					int cur = (rest << 8) | n[i];
					n[i] = (byte)(cur / 10);
					rest = cur % 10;
					nonZero |= n[i] != 0;
				}
				digits.Insert(0, (char)('0' + rest));
			} while (nonZero);
			return digits.ToString();
		}
	}
}
