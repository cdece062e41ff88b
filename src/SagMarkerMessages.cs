/*
 * Defines small value types that each describe one change to a marker. Each holds the correlation
 * group and marker handle that pick out the marker, plus the new value, typed like the matching
 * CagMarkerModel property. Some also carry the CagMarkerModel itself. The constructors only copy
 * their arguments into the public fields.
 */
using System.Drawing;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	#region Local Structs
    public struct SagNumMarkersChanged
    {
        /// <summary>
        /// CorrelationGroup and MarkerHandle together identify one marker, the same pair
        /// CagMarkerModel passes to every host marker call.
        /// </summary>
        public int CorrelationGroup;
        public int MarkerHandle;
        /// <summary>
        /// An int rather than a bool; it is stored exactly as given.
        /// </summary>
        public int Added;

        /// <summary>
        /// Each constructor here assigns every field, whereas default(...) leaves the numbers at 0
        /// and any string or model reference null.
        /// </summary>
        public SagNumMarkersChanged(int corrGroup_p, int markerHandle_p, int Added_p)
        {
            this.CorrelationGroup = corrGroup_p;
            this.MarkerHandle = markerHandle_p;
            this.Added = Added_p;
        }
    }
    public struct SagMarkerCommentChanged
    {
        public int CorrelationGroup;
        public int MarkerHandle;
        /// <summary>
        /// Holds the full new comment text, the same kind of value CagMarkerModel.MarkerComment
        /// keeps.
        /// </summary>
        public string Comment;

        public SagMarkerCommentChanged(int corrGroup_p, int markerHandle_p, string Comment_p)
        {
            this.CorrelationGroup = corrGroup_p;
            this.MarkerHandle = markerHandle_p;
            this.Comment = Comment_p;
        }
    }
    public struct SagMarkerNameChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public string Name;
        /// <summary>
        /// A reference, so copying the struct shares this model object, and a receiver sees any
        /// later changes made to it.
        /// </summary>
        public CagMarkerModel MarkerModel;

        /// <summary>
        /// Assigns the fields in a different order from their declaration, which does not change
        /// the result.
        /// </summary>
        public SagMarkerNameChanged(int corrGroup_p, int markerHandle_p, string Name_p, CagMarkerModel MarkerModel_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerModel = MarkerModel_p;
			this.Name = Name_p;
			this.MarkerHandle = markerHandle_p;
		}
	}
	public struct SagMarkerMoveableChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public bool Moveable;

        public SagMarkerMoveableChanged(int corrGroup_p, int markerHandle_p, bool Moveable_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.Moveable = Moveable_p;
		}
	}
	/// <summary>
	/// This struct and the three Allow...Changed structs that follow each carry one of
	/// CagMarkerModel's ALLOW flags.
	/// </summary>
	public struct SagMarkerAllowRenameChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public bool AllowRename;

        public SagMarkerAllowRenameChanged(int corrGroup_p, int markerHandle_p, bool AllowRename_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.AllowRename = AllowRename_p;
		}
	}
	public struct SagMarkerAllowForegroundColorChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public bool AllowForegroundColor;

        public SagMarkerAllowForegroundColorChanged(int corrGroup_p, int markerHandle_p, bool AllowForegroundColor_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.AllowForegroundColor = AllowForegroundColor_p;
		}
	}
	public struct SagMarkerAllowBackgroundColorChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public bool AllowBackgroundColor;

        public SagMarkerAllowBackgroundColorChanged(int corrGroup_p, int markerHandle_p, bool AllowBackgroundColor_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.AllowBackgroundColor = AllowBackgroundColor_p;
		}
	}
	public struct SagMarkerAllowDeleteChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public bool AllowDelete;

        public SagMarkerAllowDeleteChanged(int corrGroup_p, int markerHandle_p, bool AllowDelete_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.AllowDelete = AllowDelete_p;
		}
	}
	public struct SagMarkerAllowCommentsChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public bool AllowComments;

        public SagMarkerAllowCommentsChanged(int corrGroup_p, int markerHandle_p, bool AllowComments_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.AllowComments = AllowComments_p;
		}
	}
	public struct SagMarkerForegroundColorChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        /// <summary>
        /// Holds the full Color including alpha, while CagMarkerModel sends only R, G and B to the
        /// host.
        /// </summary>
        public Color color;
        public CagMarkerModel MarkerModel;

        public SagMarkerForegroundColorChanged(int corrGroup_p, int markerHandle_p, Color color_p, CagMarkerModel MarkerModel_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.color = color_p;
			this.MarkerModel = MarkerModel_p;
		}
	}
	public struct SagMarkerBackgroundColorChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        public Color color;
        public CagMarkerModel MarkerModel;

        public SagMarkerBackgroundColorChanged(int corrGroup_p, int markerHandle_p, Color color_p, CagMarkerModel MarkerModel_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.color = color_p;
			this.MarkerModel = MarkerModel_p;
		}
	}
	public struct SagMarkerStackingOrderChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        /// <summary>
        /// The stacking order as an int, the same type CagMarkerModel.MarkerStackingOrder uses.
        /// </summary>
        public int Order;

        public SagMarkerStackingOrderChanged(int corrGroup_p, int markerHandle_p, int Order_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.Order = Order_p;
		}
	}
	public struct SagMarkerTimePositionChanged
	{
        public int CorrelationGroup;
        public int MarkerHandle;
        /// <summary>
        /// A 64-bit time, the same width as CagMarkerModel.MarkerTime and DisplayTime.
        /// </summary>
        public long Time;
        public CagMarkerModel MarkerModel;

        public SagMarkerTimePositionChanged(int corrGroup_p, int markerHandle_p, long Time_p, CagMarkerModel MarkerModel_p)
		{
			this.CorrelationGroup = corrGroup_p;
			this.MarkerHandle = markerHandle_p;
			this.Time = Time_p;
			this.MarkerModel = MarkerModel_p;
		}
	}
	#endregion

}
