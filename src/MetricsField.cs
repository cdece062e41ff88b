namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Specifies how the given fields are limited on display 
	/// </summary>
	public enum eTimeFormatModes {ns, h_m_s_ms_us_ns, h_m_s_ms_us, h_m_s_ms, m_s_ms_us_ns, engineering};
	/// <summary>      
	/// Specifies how multiple field values are formated in the record summary column 
	/// </summary>
	public enum eSummaryColumnDisplayModes {SingleLineCommaSeparated, StackedVerticallyOnePerField, StackedVerticallyOptimized}
}
