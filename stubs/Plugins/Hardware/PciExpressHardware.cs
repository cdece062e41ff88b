// Stand-in hardware plug-in: IAnalyzerHardware for the four PCI Express module types; the members the library calls work, the rest throw NotImplementedException.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;

namespace PciExpressHardware
{
	/// <summary>
	/// The PCI Express modules. Transaction levels 0 (packets) and 1 (the records below a packet) carry
	/// the same decoded fields; field i has bit i of the lower transaction-field mask. The overhead text
	/// of a decoded packet is a list of name=value pairs separated by ';' (GetFieldValue). A port's
	/// stored settings are the HKCU values under the root key's \Hardware\{PortType}\{module}_{port}.
	/// </summary>
	public abstract class PciExpressHardwareBase : IAnalyzerHardware
	{
		private static readonly string[] FieldNames = { "Type", "Length", "Tag", "Address", "Data", "Header" };
		private readonly Hashtable m_Features = new Hashtable();
		private int m_LogicalPhysical;

		protected PciExpressHardwareBase()
		{
			m_Features["Realtime Statistics Visible"] = true;
		}

		public abstract string PortType { get; }

		/// <summary>Link width and rate of the module, e.g. "x8 2.5 GT/s".</summary>
		protected abstract string Speed { get; }

		public string ProtocolName { get { return "PCI Express"; } }
		public string FilterSequenceName { get { return "PCI Express Filter"; } }
		public int MaxLevel { get { return 1; } }

		public int LogicalPhysical
		{
			get { return m_LogicalPhysical; }
			set
			{
				if (m_LogicalPhysical != value)
				{
					m_LogicalPhysical = value;
					if (LogicalPhysicalSwap != null)
						LogicalPhysicalSwap(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler LanesChanged;
		public event PortSpeedChangedDelegate PortSpeedChanged;
		public event EventHandler LogicalPhysicalSwap;

		public string GetPortSpeed(int portHandle) { return Speed; }

		public object GetFeature(string featureName) { return m_Features[featureName]; }

		public void DefaultViewerProperties(out string ViewerTypeName, out int ViewerTransactionLevel)
		{
			ViewerTypeName = "Packet";
			ViewerTransactionLevel = 0;
		}

		public ArrayList GetMetricsFieldList(int transLevel)
		{
			ArrayList list = new ArrayList();
			for (int i = 0; transLevel >= 0 && transLevel <= MaxLevel && i < FieldNames.Length; i++)
				list.Add(new PciExpressField(transLevel, FieldNames[i], i));
			return list;
		}

		public FieldMetaInfo GetFieldMetaInfo(string fieldName, int transLevel)
		{
			foreach (FieldMetaInfo field in GetMetricsFieldList(transLevel))
				if (field.FieldName == fieldName)
					return field;
			return null;
		}

		/// <summary>ORs the masks of the named fields; false when a name is not a field of the level.</summary>
		public bool GetCombinedTransField(ArrayList fieldNameList, int transLevel, ref int transFieldUpper, ref int transFieldLower)
		{
			ArrayList fields = new ArrayList();
			bool allKnown = true;
			foreach (string name in fieldNameList)
			{
				FieldMetaInfo field = GetFieldMetaInfo(name, transLevel);
				if (field == null)
					allKnown = false;
				else
					fields.Add(field);
			}
			transFieldUpper = FieldMetaInfo.GetCombinedTransFieldUpper(fields);
			transFieldLower = FieldMetaInfo.GetCombinedTransFieldLower(fields);
			return allKnown;
		}

		/// <summary>The value of "strField=value" in the overhead text, or "" when it has none.</summary>
		public string GetFieldValue(string strOverHead, string strField)
		{
			foreach (string pair in (strOverHead ?? "").Split(';'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && pair.Substring(0, eq).Trim() == strField)
					return pair.Substring(eq + 1).Trim();
			}
			return "";
		}

		/// <summary>Takes the port's stored LogicalPhysical setting (unchanged when none is stored; a capture file has none).</summary>
		public void LoadFromStorage(int SourceHandle_p)
		{
			int module, port;
			try
			{
				CreateCOMObjects.GetPortSelector().GetPortDetails(SourceHandle_p, out module, out port);
			}
			catch (COMException)
			{
				return;
			}
			LogicalPhysical = CagHKCURegistryMgr.GetInstance().ReadIntFromRegistry(@"\Hardware\" + PortType + @"\" + module + "_" + port, "LogicalPhysical", m_LogicalPhysical);
		}

		#region not used by the library
		public Hashtable LaneMap { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string ActivityStatisticsBaseName { get { throw new NotImplementedException(); } }
		public string PatternFileName { get { throw new NotImplementedException(); } }
		public string TrafficOverviewPatternFileName { get { throw new NotImplementedException(); } }
		public string TriggerSequenceName { get { throw new NotImplementedException(); } }
		public void Connect(Form parentForm) { throw new NotImplementedException(); }
		public void Disconnect() { throw new NotImplementedException(); }
		public void SetSourceHandles(ArrayList sourceHandles) { throw new NotImplementedException(); }
		public Control GetHardwareSetupPanel(string host, int sessionHandle, ArrayList portHandles) { throw new NotImplementedException(); }
		public Control GetHardwareStatusPanel(string host, int sessionHandle, int portHandle) { throw new NotImplementedException(); }
		public Crownwood.DotNetMagic.Controls.Command.CommandBase[] GetToolbarButtons() { throw new NotImplementedException(); }
		public Hashtable GetStatisticsGroups() { throw new NotImplementedException(); }
		public void GetStatisticsAttributes(string Stat, out string ShortName, out string Units, out string Description, out double UpperLimit, out double LowerLimit) { throw new NotImplementedException(); }
		public void SaveToStorage() { throw new NotImplementedException(); }
		public ListDictionary GetPortOverviewColsForHw() { throw new NotImplementedException(); }
		public ListDictionary GetPortOverviewColsForFile() { throw new NotImplementedException(); }
		public void UpdateFilterIconState() { throw new NotImplementedException(); }
		public void ResetFilterIconState() { throw new NotImplementedException(); }
		public int GetMaxFieldsVal(int Level) { throw new NotImplementedException(); }
		public ArrayList GetFieldNames() { throw new NotImplementedException(); }
		public ListDictionary GetLevelList() { throw new NotImplementedException(); }
		public string GetLevelName(int transLevel) { throw new NotImplementedException(); }
		public int GetDefaultTransFieldUpper(int transLevel) { throw new NotImplementedException(); }
		public int GetDefaultTransFieldLower(int transLevel) { throw new NotImplementedException(); }
		public string GetExtendedErrorString(int errorCode) { throw new NotImplementedException(); }
		#endregion
	}

	public class PciExpressX8 : PciExpressHardwareBase
	{
		public override string PortType { get { return "AGT_MODULE_ONEPORT_PCIEXPRESS_X8"; } }
		protected override string Speed { get { return "x8 2.5 GT/s"; } }
	}

	public class PciExpressX16 : PciExpressHardwareBase
	{
		public override string PortType { get { return "AGT_MODULE_ONEPORT_PCIEXPRESS_X16"; } }
		protected override string Speed { get { return "x16 2.5 GT/s"; } }
	}

	public class PciExpressGen2 : PciExpressHardwareBase
	{
		public override string PortType { get { return "AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2"; } }
		protected override string Speed { get { return "x8 5.0 GT/s"; } }
	}

	public class PciExpressGen2X16 : PciExpressHardwareBase
	{
		public override string PortType { get { return "AGT_MODULE_ONEPORT_PCIEXPRESS_GEN2_X16"; } }
		protected override string Speed { get { return "x16 5.0 GT/s"; } }
	}

	/// <summary>A decoded field of the packet, shown as its value text; a packet without it is skipped.</summary>
	public class PciExpressField : MetricsField
	{
		public PciExpressField(int transLevel, string name, int bit) : base(transLevel)
		{
			fieldName = name;
			displayString = name;
			fieldMask_Lower = 1 << bit;
		}

		public override FieldMetaInfo CreateObj() { return new PciExpressField(transLevel, fieldName, 0); }

		public override object GetValue(DecodedPacket decodedPacket, ref Color color, ref bool skip, ref FieldDataType dataType)
		{
			DataTransport field = decodedPacket.GetField(decodedPacket.IDforField(fieldName));
			skip = field == null;
			dataType = FieldDataType.String;
			return field == null ? null : field.Value;
		}
	}
}
