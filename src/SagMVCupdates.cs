/*
 * Defines small value-type messages that models pass to their observers' UpdateMVC callbacks, each
 * carrying handles, counts or names set through its constructor. Receivers tell them apart with
 * type tests; CagPacketColumnModel, for example, prunes its columns when it receives
 * SagPortChangesCompleted.
 */
using Agilent.BRARENIA.SPT;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    #region Analyzer updates

    /// <summary>
    /// As a struct the message is copied when passed, but both arrays are references, so every
    /// receiver shares the sender's arrays.
    /// </summary>
    public struct SagAnalyzerNewAcqDataReady
    {
        
        public System.Array SourceHandles;
        public System.Array NumPacketsArr;
        public SagAnalyzerNewAcqDataReady(System.Array sourceHandles, System.Array numPacketsArr)
        {
            this.SourceHandles = sourceHandles;
            this.NumPacketsArr = numPacketsArr;
        }
    }

    /// <summary>
    /// Has the same shape as SagAnalyzerNewAcqDataReady; only the type tells receivers which event
    /// occurred.
    /// </summary>
    public struct SagAnalyzerAcqDataChanged
    {
        public System.Array SourceHandles;
        public System.Array NumPacketsArr;

        public SagAnalyzerAcqDataChanged(System.Array sourceHandles, System.Array numPacketsArr)
        {
            this.SourceHandles = sourceHandles;
            this.NumPacketsArr = numPacketsArr;
        }
    }
    #endregion
    #region Ports Update Events

    public struct SagTriggerSequenceNameChanged
    {
        public int SourceHandle;
        public string SequenceName;
        public SagTriggerSequenceNameChanged(int SourceHandle_p, string SequenceName_p)
        {
            this.SourceHandle = SourceHandle_p;
            this.SequenceName = SequenceName_p;
        }
    }
    /// <summary>
    /// CagPacketColumnModel reacts to this type by calling ValidateSources and does not read
    /// FileOriginatedChanges.
    /// </summary>
    public struct SagPortChangesCompleted
    {
        public bool FileOriginatedChanges;
        public SagPortChangesCompleted(bool FileOriginatedChanges_p)
        {
            this.FileOriginatedChanges = FileOriginatedChanges_p;
        }
    }

    public struct SagChannelNameChanged
    {

        public int PortHandle;
        public int ChannelHandle;
        public string ChannelName;
        public SagChannelNameChanged(int portHandle, int channelHandle, string Name)
        {
            this.PortHandle = portHandle;
            this.ChannelHandle = channelHandle;
            this.ChannelName = Name;
        }
    }

    /// <summary>
    /// NumPorts is stored separately from PortHandles, and nothing here checks that it matches the
    /// array length.
    /// </summary>
    public struct SagCorrelationHandleChanged
    {
        public int CorrelationHandle;
        public int NumPorts;
        public System.Array PortHandles;
        public SagCorrelationHandleChanged(int CorrelationHandle_p, int NumPorts_p, System.Array PortHandles_p)
        {
            this.CorrelationHandle = CorrelationHandle_p;
            this.NumPorts = NumPorts_p;
            this.PortHandles = PortHandles_p;
        }
    }

    public struct SagOSFilterChanged
    {
        public int SourceHandle;
        public int Enable;
        public SagOSFilterChanged(int SourceHandle_p, int Enable_p)
        {
            this.SourceHandle = SourceHandle_p;
            this.Enable = Enable_p;
        }
    }

    public struct SagFilterSequenceChanged
    {
        public int SourceHandle;
        public string Value;
        public int SequenceHandle;
        public SagFilterSequenceChanged(int SourceHandle_p, string Value_p, int SequenceHandle_p)
        {
            this.SourceHandle = SourceHandle_p;
            this.Value = Value_p;
            this.SequenceHandle = SequenceHandle_p;
        }
    }

    /// <summary>
    /// As with SagCorrelationHandleChanged, the count and the handle array are passed in
    /// independently.
    /// </summary>
    public struct SagNumRunPortsChanged
    {
        public int NumPorts;
        public System.Array PortHandles;
        public SagNumRunPortsChanged(int NumPorts_p, System.Array PortHandles_p)
        {
            this.NumPorts = NumPorts_p;
            this.PortHandles = PortHandles_p;
        }
    }

    public struct SagPortSpeedChanged
    {

        public int SourceHandle;
        public string Speed;
        public SagPortSpeedChanged(int SourceHandle_p, string Speed_p)
        {
            this.SourceHandle = SourceHandle_p;
            this.Speed = Speed_p;
        }
    }
    #endregion
}
