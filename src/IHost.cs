/*
 * Declares how records are fetched from the host: each Get call fills a caller-owned ArrayList
 * passed by ref and returns a bool. Time-based calls start from nTime, StartSourceHandle and
 * StartChannel. Child calls start from a record number. All of them take a level and a
 * doSetTransField flag with an upper/lower transaction-field pair, such as the pair that
 * IAnalyzerHardware.GetCombinedTransField produces.
 */
using System.Collections;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Summary description for IHost.
	/// </summary>
	public interface IHost
	{
		long GetRootNumRecords();

		bool GetRecords(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, int nLevel, 
			int nReqSize, bool doSetTransField, int transFieldsUpper, int transFieldsLower);
		/// <summary>
		/// The plural forms take a request size nReqSize and a bInclude flag. The singular
		/// GetForwardRecord and GetBackwardRecord below take neither.
		/// </summary>
		bool GetForwardRecords(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, bool bInclude, 
			int nLevel, int nReqSize, bool doSetTransField, int transFieldsUpper, int transFieldsLower);
		bool GetBackwardRecords(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, bool bInclude, 
			int nLevel, int nReqSize, bool doSetTransField, int transFieldsUpper, int transFieldsLower);
		bool GetForwardRecord(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, int nLevel, 
			bool doSetTransField, int transFieldsUpper, int transFieldsLower);
		bool GetBackwardRecord(long nTime, int StartSourceHandle, int StartChannel, ref ArrayList list, int nLevel, 
			bool doSetTransField, int transFieldsUpper, int transFieldsLower);
		bool GetChildForwardRecords(int StartSourceHandle, int nRecordNum, ref ArrayList list, int nLevel, int nReqSize, 
			bool doSetTransField, int transFieldsUpper, int transFieldsLower);
		bool GetChildBackwardRecords(int StartSourceHandle, int nRecordNum, ref ArrayList list, int nLevel, int nReqSize, 
			bool doSetTransField, int transFieldsUpper, int transFieldsLower);
		int GetNumChildren();
	}
}
