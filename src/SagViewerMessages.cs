/*
 * Declares empty structs that carry no data, so each signals only by its type; an instance can be
 * the message passed to UpdateObservers, and each observer receives it boxed as an object in
 * UpdateMVC.
 */
namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	#region Viewer messages without data

	public struct SagPacketColumnsChanged { }
	public struct SagSubPacketColumnsChanged { }
	public struct SagPacketColorsChanged { }
	public struct SagPayloadViewSettingsChanged { }
	public struct SagSummaryColumnDisplayModeChanged { }
	public struct SagGeneralPreferencesChanged { }
	public struct SagPrependSummaryColumnsWithFieldNameChanged { }
	public struct SagViewerDecodeChanged { }
	public struct SagScsiModeChanged { }
	public struct SagViewerCreationCompleted { }
	public struct SagAllViewersRemoved { }

	#endregion
}
