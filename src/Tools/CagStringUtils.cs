using System;

namespace Agilent.BRARENIA.SPT.Tools
{
	/// <summary>
	/// String helpers shared by the models.
	/// </summary>
	public sealed class CagStringUtils
	{
		private CagStringUtils()
		{
		}

		// A time in ns scaled to ns, us, ms or s: 999 gives "999 ns", 1500 gives "1.500 us".
		public static string EngineeringTimeFormat(long ns)
		{
			string[] units = { "ns", "us", "ms", "s" };
			double value = ns;
			int i = 0;
			while (i < units.Length - 1 && Math.Abs(value) >= 1000)
			{
				value /= 1000;
				i++;
			}
			return value.ToString(i == 0 ? "0" : "0.000") + " " + units[i];
		}

		// Null, empty or white space only.
		public static bool IsBlank(string str)
		{
			return str == null || str.Trim().Length == 0;
		}
	}
}
