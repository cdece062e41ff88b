// Stand-in for the analyzer's COM library: namespace AgtAnalyzerLib (sources, control, modules, sequences, record sets, markers).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace AgtAnalyzerLib
{
	#region enums
	public enum EAgtModuleType
	{
		MODULE_TYPE_INVALID = 0,
		AGTMOD_UNKNOWN = 0,
		AGT_MODULE_ONEPORT_PCIEXPRESS_X8,
		AGT_MODULE_ONEPORT_PCIEXPRESS_X16,
		AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2,
		AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2_X16
	}

	public enum EAgtMultiframeFlag { }

	public enum EAgtAnalyzerSaveCode { }

	public enum EagType { EtDefault = 0 }

	public enum EagSubType
	{
		EsNone = 0,
		eagSubTypeNone = 0,
		eagSubTypeModuleTrigger,
		eagSubTypeSystemTrigger
	}

	/// <summary>A general-purpose marker has every capability a user may change.</summary>
	[Flags]
	public enum EAgtMarkerCapability
	{
		eagMarkerCapabilityMovable = 0x1,
		eagMarkerCapabilityRename = 0x2,
		eagMarkerCapabilityForegroundColor = 0x4,
		eagMarkerCapabilityBackgroundColor = 0x8,
		eagMarkerCapabilityComments = 0x10,
		eagMarkerCapabilityDeletable = 0x20,
		amcGENERAL_PURPOSE = 0x3F,
		amcUNIQUE_ONLY = 0x40
	}

	public enum EAgtMarkerColorPlacement { eagText, eagBackground }

	public enum EAgtMarkerPropString { eagName, eagComment }
	#endregion

	#region interfaces
	public interface IAgtAnalyzerSource2
	{
		void GetSourceType(int sourceHandle, ref int isPort, ref string fileName, ref EAgtModuleType moduleType);
		void GetSourceTimes(int sourceHandle, ref int startTime1, ref int startTime0, ref int endTime1, ref int endTime0, ref int triggerTime1, ref int triggerTime0);
		void GetSourceStats(int sourceHandle, ref int startPacket, ref int numPackets, ref int numOctets, ref int triggerPacket);
		void GetOSFilter(int sourceHandle, ref int enable);
		void SetOSFilter(int sourceHandle, int enable);
		void GetFilter(int sourceHandle, ref int filterHandle);
		void ClearFilter(int sourceHandle, int filterHandle);
		void CancelAnalysis(int sourceHandle);
		void ListOpenCaptureFiles(ref int count, ref Array handles);
		void CloseCaptureFile(int sourceHandle);
		void SetActiveChannels(int numSources, ref Array sourceHandles, int numChannels, ref Array channels);
		int RequestRecordsByRange(int sourceHandle, int startRecord, int level, int count, int parentRecord, int direction);
	}

	public interface AgtAnalyzerSource : IAgtAnalyzerSource2
	{
		event AgtHandleEventHandler DataReady;
		event AgtFileSaveEventHandler FileSaveComplete;
	}

	public interface IAgtAnalyzerControl2
	{
		int GetAnalyzerGroupRunValue();
		void ListPortGroup(ref int count, ref Array handles);
		void SetPortGroup(int count, ref Array handles);
		void GetCorrelationGroup(int sourceHandle, ref int correlationGroup, ref int clock, ref Array sourceHandles);
		void ListNumCorrelationHandles(ref int count, ref Array correlationGroups);
	}

	public interface AgtAnalyzerControl : IAgtAnalyzerControl2
	{
		event AgtRunStateEventHandler RunStateChanged;
	}

	public interface IAgtAnalyzerModule2
	{
		void GetChannelName(int sourceHandle, int channel, ref string channelName);
		void SetChannelName(int sourceHandle, int channel, string channelName);
		void GetSequence(int sourceHandle, ref int sequenceHandle);
		void SetComplementPorts(int sourceHandle1, int sourceHandle2);
		void GetComplementPort(int sourceHandle, ref int complementHandle);
	}

	public interface AgtAnalyzerModule : IAgtAnalyzerModule2 { }

	public interface IAgtSequenceList
	{
		int Add(string name);
		string GetName(int sequenceHandle);
	}

	public interface AgtSequenceList : IAgtSequenceList
	{
		event AgtHandleEventHandler SequenceRemoved;
	}

	public interface IAgtSequence
	{
		string GetSequence(int sequenceHandle);
		void SetSequence(int sequenceHandle, string sequence);
	}

	public interface AgtSequence : IAgtSequence { }

	public interface IAgtRecordSetList
	{
		void WaitForRecordSets(int count, ref Array requestIDs);
		void GetHandleByRequestID(int requestID, ref int recordSetHandle);
		void Remove(int recordSetHandle);
	}

	public interface AgtRecordSetList : IAgtRecordSetList { }

	public interface IAgtRecordSet
	{
		void GetRecordSetDataEx(int recordSetHandle, ref int hasPayloadData, ref int hasMessageData, ref int numPayloadBytes, ref int numMessageBytes,
			ref Array messageBytes, ref int hasFlagData, ref Array numTS, ref int numFlags, ref Array flagData);
	}

	public interface AgtRecordSet : IAgtRecordSet { }

	public interface AgtMarker
	{
		int AddMarker(int correlationGroup, EagType type, EagSubType subType, string name);
		void DeleteMarker(int correlationGroup, int markerHandle);
		void ListNumMarkers(int correlationGroup, out int count, out Array markerHandles);
		void MarkerCapabilitySet(int correlationGroup, int markerHandle, EAgtMarkerCapability capability, int value);
		int MarkerCapabilityGet(int correlationGroup, int markerHandle, EAgtMarkerCapability capability);
		EagSubType MarkerSubTypeGet(int correlationGroup, int markerHandle);
		int GetMarkerSourceHandle(int correlationGroup, int markerHandle);
		void SetMarkerTimePos64(int correlationGroup, int markerHandle, long time);
		long GetMarkerTimePos64(int correlationGroup, int markerHandle);
		void SetMarkerTimePos64Ex(int correlationGroup, int markerHandle, string source, int channel, int record, int nestingLevel, long time);
		void SetMarkerDetails(int correlationGroup, int markerHandle, string source, int channel, int record, int nestingLevel);
		void GetMarkerDetails(int correlationGroup, int markerHandle, ref string source, ref int channel, ref int record, ref int nestingLevel);
		void SetMarkerColor(int correlationGroup, int markerHandle, EAgtMarkerColorPlacement placement, int r, int g, int b);
		void GetMarkerColor(int correlationGroup, int markerHandle, EAgtMarkerColorPlacement placement, ref int r, ref int g, ref int b);
		void MarkerPropSetString(int correlationGroup, int markerHandle, EAgtMarkerPropString property, string value);
		string MarkerPropGetString(int correlationGroup, int markerHandle, EAgtMarkerPropString property);
		int GetStackingOrder(int correlationGroup, int markerHandle);
		void RaiseToTopOfStackingOrder(int correlationGroup, int markerHandle);
		void LowerToBottomOfStackingOrder(int correlationGroup, int markerHandle);
		int AddMeasurement(int correlationGroup, int fromMarkerHandle, int toMarkerHandle);
		void DeleteMeasurement(int correlationGroup, int measurementHandle);
		void MoveMeasurement(int correlationGroup, int fromMeasurementHandle, int toMeasurementHandle, int moveAfter);
		void ListNumMeasurements(int correlationGroup, ref int count, ref Array measurementHandles);
		void GetMeasurementHandles(int correlationGroup, int measurementHandle, out int fromMarkerHandle, out int toMarkerHandle);
		string GetDeltaTimeText(int correlationGroup, int measurementHandle);
	}

	public interface AgtTestController { }
	#endregion

	#region classes
	public class AgtAnalyzerSourceClass : AgtAnalyzerSource
	{
		public event AgtHandleEventHandler DataReady
		{
			add { AnalyzerStandIn.State.DataReady += value; }
			remove { AnalyzerStandIn.State.DataReady -= value; }
		}

		public event AgtFileSaveEventHandler FileSaveComplete
		{
			add { AnalyzerStandIn.State.FileSaveComplete += value; }
			remove { AnalyzerStandIn.State.FileSaveComplete -= value; }
		}

		public void GetSourceType(int sourceHandle, ref int isPort, ref string fileName, ref EAgtModuleType moduleType)
		{
			AgtSource source = AnalyzerStandIn.Source(sourceHandle);
			isPort = source.IsPort;
			fileName = source.FileName;
			moduleType = source.ModuleType;
		}

		/// <summary>First, last and trigger record times of level 0, each as high and low half; long.MinValue where there is none.</summary>
		public void GetSourceTimes(int sourceHandle, ref int startTime1, ref int startTime0, ref int endTime1, ref int endTime0, ref int triggerTime1, ref int triggerTime0)
		{
			List<AgtRecord> records = AnalyzerStandIn.Source(sourceHandle).Level(0);
			int trigger = AnalyzerStandIn.Source(sourceHandle).Trigger;
			Split(records.Count > 0 ? records[0].Time : long.MinValue, out startTime1, out startTime0);
			Split(records.Count > 0 ? records[records.Count - 1].Time : long.MinValue, out endTime1, out endTime0);
			Split(trigger >= 0 && trigger < records.Count ? records[trigger].Time : long.MinValue, out triggerTime1, out triggerTime0);
		}

		private static void Split(long time, out int upper, out int lower)
		{
			upper = (int)(time >> 32);
			lower = unchecked((int)time);
		}

		public void GetSourceStats(int sourceHandle, ref int startPacket, ref int numPackets, ref int numOctets, ref int triggerPacket)
		{
			AgtSource source = AnalyzerStandIn.Source(sourceHandle);
			startPacket = 0;
			numPackets = source.Level(0).Count;
			numOctets = 0;
			foreach (AgtRecord record in source.Level(0))
				numOctets += record.Bytes.Length;
			triggerPacket = source.Trigger;
		}

		public void GetOSFilter(int sourceHandle, ref int enable) { enable = AnalyzerStandIn.Source(sourceHandle).OSFilter; }

		public void SetOSFilter(int sourceHandle, int enable) { AnalyzerStandIn.Source(sourceHandle).OSFilter = enable; }

		/// <summary>0 when the source has no filter.</summary>
		public void GetFilter(int sourceHandle, ref int filterHandle) { filterHandle = AnalyzerStandIn.Source(sourceHandle).Filter; }

		public void ClearFilter(int sourceHandle, int filterHandle)
		{
			AgtSource source = AnalyzerStandIn.Source(sourceHandle);
			if (filterHandle != 0 && filterHandle != source.Filter)
				throw AnalyzerStandIn.Error("Unknown filter handle " + filterHandle);
			source.Filter = 0;
		}

		public void CancelAnalysis(int sourceHandle)
		{
			AnalyzerStandIn.Source(sourceHandle);
			AnalyzerStandIn.State.CancelledSources.Add(sourceHandle);
		}

		public void ListOpenCaptureFiles(ref int count, ref Array handles)
		{
			count = AnalyzerStandIn.State.OpenFiles.Count;
			handles = AnalyzerStandIn.ToArray(AnalyzerStandIn.State.OpenFiles);
		}

		public void CloseCaptureFile(int sourceHandle)
		{
			if (!AnalyzerStandIn.State.OpenFiles.Remove(sourceHandle))
				throw AnalyzerStandIn.Error("Unknown capture file handle " + sourceHandle);
			AnalyzerStandIn.State.Sources.Remove(sourceHandle);
			AnalyzerStandIn.State.PortGroup.Remove(sourceHandle);
		}

		public void SetActiveChannels(int numSources, ref Array sourceHandles, int numChannels, ref Array channels)
		{
			int[] sources = AnalyzerStandIn.FromArray(numSources, sourceHandles);
			foreach (int handle in sources)
				AnalyzerStandIn.Source(handle);
			AnalyzerStandIn.State.ActiveSources = sources;
			AnalyzerStandIn.State.ActiveChannels = AnalyzerStandIn.FromArray(numChannels, channels);
		}

		/// <summary>
		/// Up to count records of one source and level. direction 0 runs forward from startRecord (inclusive),
		/// any other value backward from it (inclusive); startRecord -1 starts at the first (forward) or last
		/// (backward) record. parentRecord -1 takes every record of the level, otherwise only the children of that
		/// record. The set is ready at once and always holds its records in ascending record order.
		/// </summary>
		public int RequestRecordsByRange(int sourceHandle, int startRecord, int level, int count, int parentRecord, int direction)
		{
			List<AgtRecord> records = AnalyzerStandIn.Source(sourceHandle).Level(level);
			List<int> numbers = new List<int>();
			if (direction == 0)
			{
				for (int i = Math.Max(startRecord, 0); i < records.Count && numbers.Count < count; i++)
					if (parentRecord == -1 || records[i].Parent == parentRecord)
						numbers.Add(i);
			}
			else
			{
				for (int i = (startRecord == -1 ? records.Count - 1 : Math.Min(startRecord, records.Count - 1)); i >= 0 && numbers.Count < count; i--)
					if (parentRecord == -1 || records[i].Parent == parentRecord)
						numbers.Insert(0, i);
			}

			AgtRecordSetData set = new AgtRecordSetData();
			set.Handle = AnalyzerStandIn.NewHandle();
			set.RequestID = AnalyzerStandIn.NewHandle();
			set.Records = numbers.Count;
			set.Offsets = new int[numbers.Count];
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			for (int n = 0; n < numbers.Count; n++)
			{
				AgtRecord record = records[numbers[n]];
				long delta = numbers[n] > 0 ? record.Time - records[numbers[n] - 1].Time : 0;
				set.Offsets[n] = (int)stream.Position;
				set.PayloadBytes += record.Bytes.Length;
				writer.Write(40 + record.Bytes.Length);
				writer.Write(numbers[n]);
				writer.Write((int)(record.Time >> 32));
				writer.Write(unchecked((uint)record.Time));
				writer.Write((int)(delta >> 32));
				writer.Write(unchecked((uint)delta));
				writer.Write(record.Parent);
				writer.Write(level);
				writer.Write(sourceHandle);
				writer.Write(record.Bytes.Length);
				writer.Write(record.Bytes);
			}
			writer.Flush();
			set.MessageBytes = stream.ToArray();
			AnalyzerStandIn.State.RecordSets.Add(set.Handle, set);
			AnalyzerStandIn.State.Requests.Add(set.RequestID, set);
			return set.RequestID;
		}
	}

	public class AgtAnalyzerControlClass : AgtAnalyzerControl
	{
		public event AgtRunStateEventHandler RunStateChanged
		{
			add { AnalyzerStandIn.State.RunStateChanged += value; }
			remove { AnalyzerStandIn.State.RunStateChanged -= value; }
		}

		public int GetAnalyzerGroupRunValue() { return AnalyzerStandIn.State.RunState; }

		public void ListPortGroup(ref int count, ref Array handles)
		{
			count = AnalyzerStandIn.State.PortGroup.Count;
			handles = AnalyzerStandIn.ToArray(AnalyzerStandIn.State.PortGroup);
		}

		public void SetPortGroup(int count, ref Array handles)
		{
			int[] group = AnalyzerStandIn.FromArray(count, handles);
			foreach (int handle in group)
				AnalyzerStandIn.Source(handle);
			AnalyzerStandIn.State.PortGroup = new List<int>(group);
		}

		/// <summary>Every source belongs to the one correlation group; the stand-in keeps no clock, so clock is left as passed.</summary>
		public void GetCorrelationGroup(int sourceHandle, ref int correlationGroup, ref int clock, ref Array sourceHandles)
		{
			AnalyzerStandIn.Source(sourceHandle);
			correlationGroup = AnalyzerStandIn.State.CorrelationGroup;
			sourceHandles = AnalyzerStandIn.ToArray(AnalyzerStandIn.State.Sources.Keys);
		}

		/// <summary>The one correlation group, once the analyzer has any source.</summary>
		public void ListNumCorrelationHandles(ref int count, ref Array correlationGroups)
		{
			count = AnalyzerStandIn.State.Sources.Count > 0 ? 1 : 0;
			correlationGroups = count == 0 ? null : new int[] { AnalyzerStandIn.State.CorrelationGroup };
		}
	}

	public class AgtAnalyzerModuleClass : AgtAnalyzerModule
	{
		public void GetChannelName(int sourceHandle, int channel, ref string channelName)
		{
			if (!AnalyzerStandIn.Source(sourceHandle).ChannelNames.TryGetValue(channel, out channelName))
				throw AnalyzerStandIn.Error("Unknown channel " + channel);
		}

		public void SetChannelName(int sourceHandle, int channel, string channelName) { AnalyzerStandIn.Source(sourceHandle).ChannelNames[channel] = channelName; }

		public void GetSequence(int sourceHandle, ref int sequenceHandle)
		{
			int sequence = AnalyzerStandIn.Source(sourceHandle).Sequence;
			if (sequence == -1)
				throw AnalyzerStandIn.Error("No trigger sequence for source " + sourceHandle);
			sequenceHandle = sequence;
		}

		public void SetComplementPorts(int sourceHandle1, int sourceHandle2)
		{
			AgtSource source1 = AnalyzerStandIn.Source(sourceHandle1), source2 = AnalyzerStandIn.Source(sourceHandle2);
			source1.Complement = sourceHandle2;
			source2.Complement = sourceHandle1;
		}

		public void GetComplementPort(int sourceHandle, ref int complementHandle)
		{
			int complement = AnalyzerStandIn.Source(sourceHandle).Complement;
			if (complement == -1)
				throw AnalyzerStandIn.Error("No complement port for source " + sourceHandle);
			complementHandle = complement;
		}
	}

	public class AgtSequenceListClass : AgtSequenceList
	{
		public event AgtHandleEventHandler SequenceRemoved
		{
			add { AnalyzerStandIn.State.SequenceRemoved += value; }
			remove { AnalyzerStandIn.State.SequenceRemoved -= value; }
		}

		public int Add(string name) { return AnalyzerStandIn.AddSequence(name, ""); }

		public string GetName(int sequenceHandle) { return AnalyzerStandIn.Sequence(sequenceHandle)[0]; }
	}

	public class AgtSequenceClass : AgtSequence
	{
		public string GetSequence(int sequenceHandle) { return AnalyzerStandIn.Sequence(sequenceHandle)[1]; }

		public void SetSequence(int sequenceHandle, string sequence) { AnalyzerStandIn.Sequence(sequenceHandle)[1] = sequence; }
	}

	public class AgtRecordSetListClass : AgtRecordSetList
	{
		public void WaitForRecordSets(int count, ref Array requestIDs)
		{
			foreach (int requestID in AnalyzerStandIn.FromArray(count, requestIDs))
				if (!AnalyzerStandIn.State.Requests.ContainsKey(requestID))
					throw AnalyzerStandIn.Error("Unknown request id " + requestID);
		}

		public void GetHandleByRequestID(int requestID, ref int recordSetHandle)
		{
			AgtRecordSetData set;
			if (!AnalyzerStandIn.State.Requests.TryGetValue(requestID, out set))
				throw AnalyzerStandIn.Error("Unknown request id " + requestID);
			recordSetHandle = set.Handle;
		}

		public void Remove(int recordSetHandle)
		{
			AgtRecordSetData set = AgtRecordSetClass.Set(recordSetHandle);
			AnalyzerStandIn.State.RecordSets.Remove(set.Handle);
			AnalyzerStandIn.State.Requests.Remove(set.RequestID);
		}
	}

	public class AgtRecordSetClass : AgtRecordSet
	{
		internal static AgtRecordSetData Set(int recordSetHandle)
		{
			AgtRecordSetData set;
			if (!AnalyzerStandIn.State.RecordSets.TryGetValue(recordSetHandle, out set))
				throw AnalyzerStandIn.Error("Unknown record set handle " + recordSetHandle);
			return set;
		}

		/// <summary>
		/// messageBytes holds one entry per record, little endian: int entry length (40 + n), int record number,
		/// int time high, uint time low, int delta high, uint delta low (time minus that of the record before it
		/// on the same level, 0 for record 0), int parent record, int level, int source handle, int n, then the
		/// record's n bytes. numTS gets the entry offsets; the stand-in keeps no flags.
		/// </summary>
		public void GetRecordSetDataEx(int recordSetHandle, ref int hasPayloadData, ref int hasMessageData, ref int numPayloadBytes, ref int numMessageBytes,
			ref Array messageBytes, ref int hasFlagData, ref Array numTS, ref int numFlags, ref Array flagData)
		{
			AgtRecordSetData set = Set(recordSetHandle);
			hasPayloadData = set.PayloadBytes > 0 ? 1 : 0;
			hasMessageData = set.Records > 0 ? 1 : 0;
			numPayloadBytes = set.PayloadBytes;
			numMessageBytes = set.MessageBytes.Length;
			messageBytes = (byte[])set.MessageBytes.Clone();
			numTS = (int[])set.Offsets.Clone();
			hasFlagData = 0;
			numFlags = 0;
			flagData = null;
		}
	}

	public class AgtMarkerClass : AgtMarker
	{
		private static AgtMarkerData Marker(int correlationGroup, int markerHandle) { return AnalyzerStandIn.Marker(correlationGroup, markerHandle); }

		public int AddMarker(int correlationGroup, EagType type, EagSubType subType, string name)
		{
			AnalyzerStandIn.CheckGroup(correlationGroup);
			return AnalyzerStandIn.NewMarker(type, subType, name).Handle;
		}

		public void DeleteMarker(int correlationGroup, int markerHandle) { AnalyzerStandIn.State.Markers.Remove(Marker(correlationGroup, markerHandle)); }

		public void ListNumMarkers(int correlationGroup, out int count, out Array markerHandles)
		{
			AnalyzerStandIn.CheckGroup(correlationGroup);
			List<int> handles = AnalyzerStandIn.State.Markers.ConvertAll(m => m.Handle);
			count = handles.Count;
			markerHandles = AnalyzerStandIn.ToArray(handles);
		}

		public void MarkerCapabilitySet(int correlationGroup, int markerHandle, EAgtMarkerCapability capability, int value)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			marker.Capabilities = value != 0 ? marker.Capabilities | capability : marker.Capabilities & ~capability;
		}

		public int MarkerCapabilityGet(int correlationGroup, int markerHandle, EAgtMarkerCapability capability)
		{
			return (capability != 0 && (Marker(correlationGroup, markerHandle).Capabilities & capability) == capability) ? 1 : 0;
		}

		public EagSubType MarkerSubTypeGet(int correlationGroup, int markerHandle) { return Marker(correlationGroup, markerHandle).SubType; }

		public int GetMarkerSourceHandle(int correlationGroup, int markerHandle) { return Marker(correlationGroup, markerHandle).SourceHandle; }

		public void SetMarkerTimePos64(int correlationGroup, int markerHandle, long time) { Marker(correlationGroup, markerHandle).Time = time; }

		public long GetMarkerTimePos64(int correlationGroup, int markerHandle) { return Marker(correlationGroup, markerHandle).Time; }

		public void SetMarkerTimePos64Ex(int correlationGroup, int markerHandle, string source, int channel, int record, int nestingLevel, long time)
		{
			SetMarkerDetails(correlationGroup, markerHandle, source, channel, record, nestingLevel);
			Marker(correlationGroup, markerHandle).Time = time;
		}

		public void SetMarkerDetails(int correlationGroup, int markerHandle, string source, int channel, int record, int nestingLevel)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			marker.DetailsSource = source ?? "";
			marker.Channel = channel;
			marker.Record = record;
			marker.Nesting = nestingLevel;
		}

		public void GetMarkerDetails(int correlationGroup, int markerHandle, ref string source, ref int channel, ref int record, ref int nestingLevel)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			source = marker.DetailsSource;
			channel = marker.Channel;
			record = marker.Record;
			nestingLevel = marker.Nesting;
		}

		public void SetMarkerColor(int correlationGroup, int markerHandle, EAgtMarkerColorPlacement placement, int r, int g, int b)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			int[] color = placement == EAgtMarkerColorPlacement.eagText ? marker.Text : marker.Background;
			color[0] = r;
			color[1] = g;
			color[2] = b;
		}

		public void GetMarkerColor(int correlationGroup, int markerHandle, EAgtMarkerColorPlacement placement, ref int r, ref int g, ref int b)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			int[] color = placement == EAgtMarkerColorPlacement.eagText ? marker.Text : marker.Background;
			r = color[0];
			g = color[1];
			b = color[2];
		}

		public void MarkerPropSetString(int correlationGroup, int markerHandle, EAgtMarkerPropString property, string value)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			if (property == EAgtMarkerPropString.eagName)
				marker.Name = value;
			else
				marker.Comment = value;
		}

		public string MarkerPropGetString(int correlationGroup, int markerHandle, EAgtMarkerPropString property)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			return property == EAgtMarkerPropString.eagName ? marker.Name : marker.Comment;
		}

		/// <summary>Rank from the bottom (0) to the top (count - 1).</summary>
		public int GetStackingOrder(int correlationGroup, int markerHandle)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			return AnalyzerStandIn.State.Markers.FindAll(m => m.Stacking < marker.Stacking).Count;
		}

		public void RaiseToTopOfStackingOrder(int correlationGroup, int markerHandle)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			foreach (AgtMarkerData m in AnalyzerStandIn.State.Markers)
				if (m != marker)
					marker.Stacking = Math.Max(marker.Stacking, m.Stacking + 1);
		}

		public void LowerToBottomOfStackingOrder(int correlationGroup, int markerHandle)
		{
			AgtMarkerData marker = Marker(correlationGroup, markerHandle);
			foreach (AgtMarkerData m in AnalyzerStandIn.State.Markers)
				if (m != marker)
					marker.Stacking = Math.Min(marker.Stacking, m.Stacking - 1);
		}

		private static int[] Measurement(int correlationGroup, int measurementHandle)
		{
			AnalyzerStandIn.CheckGroup(correlationGroup);
			int[] measurement = AnalyzerStandIn.State.Measurements.Find(m => m[0] == measurementHandle);
			if (measurement == null)
				throw AnalyzerStandIn.Error("Unknown measurement handle " + measurementHandle);
			return measurement;
		}

		public int AddMeasurement(int correlationGroup, int fromMarkerHandle, int toMarkerHandle)
		{
			Marker(correlationGroup, fromMarkerHandle);
			Marker(correlationGroup, toMarkerHandle);
			int handle = AnalyzerStandIn.NewHandle();
			AnalyzerStandIn.State.Measurements.Add(new int[] { handle, fromMarkerHandle, toMarkerHandle });
			return handle;
		}

		/// <summary>Deleting a marker leaves its measurements; the callers find and delete those.</summary>
		public void DeleteMeasurement(int correlationGroup, int measurementHandle) { AnalyzerStandIn.State.Measurements.Remove(Measurement(correlationGroup, measurementHandle)); }

		/// <summary>Moves the first measurement in the list next to the second: after it when moveAfter is not 0, else before it.</summary>
		public void MoveMeasurement(int correlationGroup, int fromMeasurementHandle, int toMeasurementHandle, int moveAfter)
		{
			int[] from = Measurement(correlationGroup, fromMeasurementHandle);
			int[] to = Measurement(correlationGroup, toMeasurementHandle);
			List<int[]> list = AnalyzerStandIn.State.Measurements;
			list.Remove(from);
			list.Insert(list.IndexOf(to) + (moveAfter != 0 ? 1 : 0), from);
		}

		public void ListNumMeasurements(int correlationGroup, ref int count, ref Array measurementHandles)
		{
			AnalyzerStandIn.CheckGroup(correlationGroup);
			List<int> handles = AnalyzerStandIn.State.Measurements.ConvertAll(m => m[0]);
			count = handles.Count;
			measurementHandles = AnalyzerStandIn.ToArray(handles);
		}

		public void GetMeasurementHandles(int correlationGroup, int measurementHandle, out int fromMarkerHandle, out int toMarkerHandle)
		{
			int[] measurement = Measurement(correlationGroup, measurementHandle);
			fromMarkerHandle = measurement[1];
			toMarkerHandle = measurement[2];
		}

		/// <summary>Time of the "to" marker minus that of the "from" marker (ns) in engineering units, e.g. "1.5 us"; empty when a marker is gone.</summary>
		public string GetDeltaTimeText(int correlationGroup, int measurementHandle)
		{
			int[] measurement = Measurement(correlationGroup, measurementHandle);
			AgtMarkerData from = AnalyzerStandIn.State.Markers.Find(m => m.Handle == measurement[1]);
			AgtMarkerData to = AnalyzerStandIn.State.Markers.Find(m => m.Handle == measurement[2]);
			if (from == null || to == null)
				return "";
			double value = to.Time - from.Time;
			string[] units = { "ns", "us", "ms", "s" };
			int unit = 0;
			while (Math.Abs(value) >= 1000 && unit < units.Length - 1)
			{
				value /= 1000;
				unit++;
			}
			return value.ToString("0.###", CultureInfo.InvariantCulture) + " " + units[unit];
		}
	}

	public class AgtTestControllerClass : AgtTestController { }
	#endregion
}
