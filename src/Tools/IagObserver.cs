namespace Agilent.BRARENIA.SPT.Tools
{
	/// <summary>
	/// Implemented by whoever observes a model; the message is a boxed Sag* struct, tested with 'is'.
	/// </summary>
	public interface IagObserver
	{
		void UpdateMVC(object sender, object message);
	}

	/// <summary>
	/// Broadcast over the whole model tree to ask every observer to refresh itself.
	/// </summary>
	public struct SagGlobalUpdate
	{
	}
}
