/*
 * Declares how a row view scrolls and moves focus through cached records. Each navigation call
 * receives visible-row counts, writes the resulting scroll value into a ref int and returns a
 * bool. The focus calls set, read or move the focused SourceID.
 */
namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	public enum SortDirection { Asc, Descendant }

	public interface IDataCache
	{
		bool GetHomeValue(ref SourceID homeSourceID, int nMaxVisibleRows);
		bool GetEndValue(int nNumVisibleRows, ref int nNewValue, ref SourceID endSourceID, int nMaxVisibleRows);
		bool GetPageDownValue(int nNumVisibleRows, ref int nNewValue, int nMaxVisibleRows);
		bool GetPageUpValue(int nNumVisibleRows, ref int nNewValue, int nMaxVisibleRows);
		bool GetNextValue(ref int nNewValue, int nMaxVisibleRows);
		bool GetPreviousValue(ref int nNewValue, int nMaxVisibleRows);
		/// <summary>
		/// Takes both the previous and current thumb positions, so the cache can tell the direction
		/// and size of a drag.
		/// </summary>
		bool GetThumbPositionValue(int nPrevValue, int nCurrValue, ref int nNewValue, int nNumVisibleRows, int nMaxVisibleRows);
		void SetFocusedNode(SourceID sourceID);

		SourceID GetFocusedSourceID();
		bool MoveFocusedNodeUp(ref int nNewValue, int nNumVisibleRows, int nMaxVisibleRows, int currentPosition, bool applyHack);
		bool MoveFocusedNodeDown(ref int nNewValue, int nNumVisibleRows, int nMaxVisibleRows, int currentPosition, bool applyHack);
	}
}
