using System.Diagnostics;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses
{
	/// <summary>
	/// Diagnostic messages, written to the trace listeners.
	/// </summary>
	public class DebugLog
	{
		public static void Log(string message)
		{
			Trace.WriteLine(message, "DebugLog");
		}
	}
}
