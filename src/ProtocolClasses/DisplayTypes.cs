namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses
{
	/// <summary>
	/// How a field value is shown. Saved by name in layout files. Unset: no choice made (a column
	/// field keeps the packet's own type); DEFAULT: the protocol's own format, shown as hex.
	/// </summary>
	public enum DisplayTypes
	{
		Unset,
		DEFAULT,
		DEC
	}

	/// <summary>
	/// Where a decoded field is shown.
	/// </summary>
	public enum DisplayLocations
	{
		HEADER,
		INFO,
		SequenceAndMetrics,
		ListingOrDetailsOrSummaryAndMetrics
	}
}
