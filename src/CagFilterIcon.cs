namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// CagFilterIcon stores the current state of the filter icon button.
	/// </summary>
	public class CagFilterIcon
	{
		/// <summary>
		/// Pushed and enabled are kept apart, so a button can be disabled and still shown as
		/// pushed.
		/// </summary>
		public bool	bIconPushed;
		public bool bIconEnabled;
		public CagFilterIcon(bool bIconPushed_p, bool bIconEnabled_p)
		{
			bIconPushed  = bIconPushed_p ;
			bIconEnabled = bIconEnabled_p;
		}
	}

	/// <summary>
	/// Passed on unchanged by the viewer collection to its observers.
	/// </summary>
	public struct SagViewerFilterStateChanged
	{
		public bool FilterOn;
		public SagViewerFilterStateChanged(bool FilterOn_p)
		{
			FilterOn = FilterOn_p;
		}
	}
}
