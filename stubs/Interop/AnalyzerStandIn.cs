// Stand-in for the analyzer's COM library: the one in-memory analyzer state and the setup calls that play the hardware.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AgtAnalyzerLib
{
	public delegate void AgtHandleEventHandler(int handle);
	public delegate void AgtRunStateEventHandler(int runState);
	public delegate void AgtStringEventHandler(string value);
	public delegate void AgtFileSaveEventHandler(string filePath, EAgtAnalyzerSaveCode status);
	public delegate void AgtMultiframeFlagEventHandler(EAgtMultiframeFlag[] flagMapping);

	internal class AgtRecord
	{
		public long Time;
		public byte[] Bytes;
		public int Parent;
	}

	internal class AgtSource
	{
		public int Handle, IsPort, Module, Port, OSFilter, Filter, Trigger = -1, Sequence = -1, Complement = -1;
		public string FileName = "";
		public EAgtModuleType ModuleType;
		public Dictionary<int, string> ChannelNames = new Dictionary<int, string>();
		public List<List<AgtRecord>> Levels = new List<List<AgtRecord>>();

		public List<AgtRecord> Level(int level)
		{
			return (level >= 0 && level < Levels.Count) ? Levels[level] : new List<AgtRecord>();
		}
	}

	internal class AgtMarkerData
	{
		public int Handle, Stacking, SourceHandle = -1, Channel = -1, Record = -1, Nesting = -1;
		public EagType Type;
		public EagSubType SubType;
		public EAgtMarkerCapability Capabilities;
		public string Name = "", Comment = "", DetailsSource = "";
		public int[] Text = new int[3], Background = new int[3];
		public long Time;
	}

	internal class AgtSessionData
	{
		public int Handle;
		public List<int> Ports = new List<int>();
		public string ApplicationParameters = "";
		public AgtStringEventHandler ApplicationParametersChanged;
	}

	internal class AgtRecordSetData
	{
		public int Handle, RequestID, Records, PayloadBytes;
		public byte[] MessageBytes;
		public int[] Offsets;
	}

	internal class AgtState
	{
		public int CorrelationGroup = AnalyzerStandIn.NewHandle();
		public int RunState;
		public Dictionary<int, AgtSessionData> Sessions = new Dictionary<int, AgtSessionData>();
		public Dictionary<int, AgtSource> Sources = new Dictionary<int, AgtSource>();
		public List<int> OpenFiles = new List<int>();
		public List<int> PortGroup = new List<int>();
		public Dictionary<int, string[]> Sequences = new Dictionary<int, string[]>();	// handle -> { name, text }
		public List<AgtMarkerData> Markers = new List<AgtMarkerData>();
		public List<int[]> Measurements = new List<int[]>();	// { handle, from marker, to marker }, in list order
		public Dictionary<int, AgtRecordSetData> RecordSets = new Dictionary<int, AgtRecordSetData>();	// by handle
		public Dictionary<int, AgtRecordSetData> Requests = new Dictionary<int, AgtRecordSetData>();	// by request id
		public int[] ActiveSources = new int[0], ActiveChannels = new int[0];
		public List<int> CancelledSources = new List<int>();
		public EAgtMultiframeFlag[] MultiframeFlagMapping;
		public Dictionary<int, string> MessageTexts = new Dictionary<int, string>();
		public int LastErrorCode;
		public string LastErrorText = "";
		public AgtRunStateEventHandler RunStateChanged;
		public AgtHandleEventHandler DataReady, SequenceRemoved, PortAdded, PortRemoved;
		public AgtFileSaveEventHandler FileSaveComplete;
		public AgtMultiframeFlagEventHandler MultiframeFlagMappingChanged;
	}

	/// <summary>
	/// The process-wide analyzer. The COM-shaped objects read and change this state; the static calls
	/// below are how the example and the tests play the hardware. Event handlers live in the state,
	/// so Reset also detaches them.
	/// </summary>
	public static class AnalyzerStandIn
	{
		internal const int E_INVALIDARG = unchecked((int)0x80070057);
		private static int s_LastHandle;
		internal static AgtState State = new AgtState();

		internal static int NewHandle() { return ++s_LastHandle; }

		internal static COMException Error(string text)
		{
			State.LastErrorCode = E_INVALIDARG;
			State.LastErrorText = text;
			return new COMException(text, E_INVALIDARG);
		}

		internal static AgtSource Source(int handle)
		{
			AgtSource source;
			if (!State.Sources.TryGetValue(handle, out source))
				throw Error("Unknown source handle " + handle);
			return source;
		}

		internal static AgtSessionData Session(int handle)
		{
			AgtSessionData session;
			if (!State.Sessions.TryGetValue(handle, out session))
				throw Error("Unknown session handle " + handle);
			return session;
		}

		internal static string[] Sequence(int handle)
		{
			string[] sequence;
			if (!State.Sequences.TryGetValue(handle, out sequence))
				throw Error("Unknown sequence handle " + handle);
			return sequence;
		}

		internal static AgtMarkerData Marker(int correlationGroup, int handle)
		{
			CheckGroup(correlationGroup);
			AgtMarkerData marker = State.Markers.Find(m => m.Handle == handle);
			if (marker == null)
				throw Error("Unknown marker handle " + handle);
			return marker;
		}

		internal static void CheckGroup(int correlationGroup)
		{
			if (correlationGroup != State.CorrelationGroup)
				throw Error("Unknown correlation group " + correlationGroup);
		}

		/// <summary>null for an empty list, as the callers expect of an empty SAFEARRAY</summary>
		internal static Array ToArray(ICollection<int> handles)
		{
			if (handles.Count == 0)
				return null;
			int[] result = new int[handles.Count];
			handles.CopyTo(result, 0);
			return result;
		}

		internal static int[] FromArray(int count, Array values)
		{
			int[] result = new int[values == null ? 0 : Math.Min(count, values.Length)];
			for (int i = 0; i < result.Length; i++)
				result[i] = Convert.ToInt32(values.GetValue(i));
			return result;
		}

		#region setup calls
		/// <summary>Forgets everything (sessions, sources, markers, sequences, record sets, handlers). Handles keep counting.</summary>
		public static void Reset() { State = new AgtState(); }

		public static int AddSession()
		{
			AgtSessionData session = new AgtSessionData();
			session.Handle = NewHandle();
			State.Sessions.Add(session.Handle, session);
			return session.Handle;
		}

		/// <summary>Adds a hardware port to the session (no event); channel names are those of channels 0, 1, ...</summary>
		public static int AddPort(int session, EAgtModuleType moduleType, int module, int port, params string[] channelNames)
		{
			AgtSessionData data = Session(session);
			AgtSource source = NewSource(1, "", moduleType, channelNames);
			source.Module = module;
			source.Port = port;
			data.Ports.Add(source.Handle);
			return source.Handle;
		}

		/// <summary>Takes the port out of the session's port list and the port group (no event); the port itself stays.</summary>
		public static void RemovePort(int session, int port)
		{
			Source(port);
			Session(session).Ports.Remove(port);
			State.PortGroup.Remove(port);
		}

		/// <summary>Opens a capture file as a source; a slave file's name ends "_MMM_P".</summary>
		public static int OpenCaptureFile(string fileName, EAgtModuleType moduleType, params string[] channelNames)
		{
			AgtSource source = NewSource(0, fileName, moduleType, channelNames);
			State.OpenFiles.Add(source.Handle);
			return source.Handle;
		}

		private static AgtSource NewSource(int isPort, string fileName, EAgtModuleType moduleType, string[] channelNames)
		{
			AgtSource source = new AgtSource();
			source.Handle = NewHandle();
			source.IsPort = isPort;
			source.FileName = fileName;
			source.ModuleType = moduleType;
			for (int i = 0; channelNames != null && i < channelNames.Length; i++)
				source.ChannelNames[i] = channelNames[i];
			State.Sources.Add(source.Handle, source);
			return source;
		}

		/// <summary>
		/// Appends a record (add them in time order) and returns its number within the source and level,
		/// counted from 0. Level 0 takes parent -1; a deeper level names its parent record on the level above.
		/// </summary>
		public static int AddRecord(int source, int level, long time, byte[] bytes, int parent)
		{
			AgtSource data = Source(source);
			if (level < 0 || level > data.Levels.Count || (level == 0 ? parent != -1 : (parent < 0 || parent >= data.Levels[level - 1].Count)))
				throw new ArgumentException("level " + level + " has no parent record " + parent);
			if (level == data.Levels.Count)
				data.Levels.Add(new List<AgtRecord>());
			AgtRecord record = new AgtRecord();
			record.Time = time;
			record.Bytes = bytes == null ? new byte[0] : (byte[])bytes.Clone();
			record.Parent = parent;
			data.Levels[level].Add(record);
			return data.Levels[level].Count - 1;
		}

		/// <summary>Marks a level-0 record as the source's trigger record (-1: none).</summary>
		public static void SetTrigger(int source, int record) { Source(source).Trigger = record; }

		/// <summary>Names the sequence the source was recorded with (IAgtAnalyzerModule2.GetSequence).</summary>
		public static void SetTriggerSequence(int source, int sequence)
		{
			Sequence(sequence);
			Source(source).Sequence = sequence;
		}

		public static int AddSequence(string name, string text)
		{
			int handle = NewHandle();
			State.Sequences.Add(handle, new string[] { name, text });
			return handle;
		}

		/// <summary>Removes a sequence and raises IAgtSequenceList's SequenceRemoved.</summary>
		public static void RemoveSequence(int sequence)
		{
			Sequence(sequence);
			State.Sequences.Remove(sequence);
			if (State.SequenceRemoved != null)
				State.SequenceRemoved(sequence);
		}

		/// <summary>Puts a new filter on the source and returns its handle (GetFilter answers it until ClearFilter).</summary>
		public static int SetFilter(int source)
		{
			AgtSource data = Source(source);
			data.Filter = NewHandle();
			return data.Filter;
		}

		/// <summary>Adds a marker the analyzer placed itself (e.g. a trigger) to the correlation group, on top of the stacking order.</summary>
		public static int AddMarker(EagSubType subType, string name, long time, int sourceHandle, EAgtMarkerCapability capabilities)
		{
			AgtMarkerData marker = NewMarker(EagType.EtDefault, subType, name);
			marker.Time = time;
			marker.SourceHandle = sourceHandle;
			marker.Capabilities = capabilities;
			return marker.Handle;
		}

		internal static AgtMarkerData NewMarker(EagType type, EagSubType subType, string name)
		{
			AgtMarkerData marker = new AgtMarkerData();
			marker.Handle = NewHandle();
			marker.Type = type;
			marker.SubType = subType;
			marker.Name = name;
			foreach (AgtMarkerData m in State.Markers)
				marker.Stacking = Math.Max(marker.Stacking, m.Stacking + 1);
			State.Markers.Add(marker);
			return marker;
		}

		/// <summary>Sets the analyzer group run value and raises IAgtAnalyzerControl2's RunStateChanged.</summary>
		public static void SetRunState(int runState)
		{
			State.RunState = runState;
			if (State.RunStateChanged != null)
				State.RunStateChanged(runState);
		}

		/// <summary>Another client stores the session's application parameters: AgtTestSession raises ApplicationParametersChanged.</summary>
		public static void SetApplicationParameters(int session, string applicationParameters)
		{
			AgtSessionData data = Session(session);
			data.ApplicationParameters = applicationParameters;
			if (data.ApplicationParametersChanged != null)
				data.ApplicationParametersChanged(applicationParameters);
		}

		/// <summary>Stores the multiframe flag mapping and raises AgtSptCommon's MultiframeFlagMappingChanged.</summary>
		public static void SetMultiframeFlagMapping(EAgtMultiframeFlag[] flagMapping)
		{
			State.MultiframeFlagMapping = flagMapping;
			if (State.MultiframeFlagMappingChanged != null)
				State.MultiframeFlagMappingChanged(flagMapping);
		}

		/// <summary>AgtPortSelector raises PortAdded for the port.</summary>
		public static void RaisePortAdded(int port)
		{
			Source(port);
			if (State.PortAdded != null)
				State.PortAdded(port);
		}

		/// <summary>AgtPortSelector raises PortRemoved for the port (known or not).</summary>
		public static void RaisePortRemoved(int port)
		{
			if (State.PortRemoved != null)
				State.PortRemoved(port);
		}

		/// <summary>AgtAnalyzerSource raises DataReady: the source's acquired data can be read.</summary>
		public static void RaiseDataReady(int source)
		{
			Source(source);
			if (State.DataReady != null)
				State.DataReady(source);
		}

		/// <summary>AgtAnalyzerSource raises FileSaveComplete.</summary>
		public static void RaiseFileSaveComplete(string filePath, EAgtAnalyzerSaveCode status)
		{
			if (State.FileSaveComplete != null)
				State.FileSaveComplete(filePath, status);
		}

		/// <summary>The text AgtMsgs.GetMessageText answers for an error code.</summary>
		public static void SetMessageText(int errorCode, string text) { State.MessageTexts[errorCode] = text; }

		public static int CorrelationGroup { get { return State.CorrelationGroup; } }
		public static int RunState { get { return State.RunState; } }
		public static int[] ActiveSources { get { return (int[])State.ActiveSources.Clone(); } }
		public static int[] ActiveChannels { get { return (int[])State.ActiveChannels.Clone(); } }
		public static int[] CancelledSources { get { return State.CancelledSources.ToArray(); } }
		#endregion
	}
}
