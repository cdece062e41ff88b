using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Drawing.Text;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using Agilent.BRARENIA.SPT.SerialProtocolSuite;
using AGTMSGSLib;
using AGTRESOURCEMANAGERLib;
using AgtAnalyzerLib;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
	/// <summary>
	/// Raised with the port handle and the new speed as display text.
	/// </summary>
	public delegate void PortSpeedChangedDelegate(int handle, string speed);

	public enum BytesPerCol
	{
		/// <summary>
		/// Column width for a hex view; Nibble shows half a byte per column, and the others show 1,
		/// 2, 4 or 8 bytes.
		/// </summary>
		Nibble,
		Byte_1,
		Byte_2,
		Byte_4,
		Byte_8
	}

	// The data-type of the fields in the data transaction record.
	public enum FieldDataType
	{
		Byte,
		Int16,
		Int32,
		/// <summary>
		/// ByteSpeed, Percentage and TimeStamp are display kinds laid over numeric values, not
		/// separate storage widths.
		/// </summary>
		ByteSpeed,
		Percentage,
		Int64,
		TimeStamp,
		String
	}

	/// <summary>
	/// Interface for the Analyzer Hardware
	/// </summary>
	public interface IAnalyzerHardware
	{
		/// <summary>
		/// Raising LanesChanged after replacing this map lets views rebuild their lane columns.
		/// </summary>
		System.Collections.Hashtable LaneMap {get; set;}
		string ProtocolName {get;} 
		string PortType {get;}
		string ActivityStatisticsBaseName {get;}
		string PatternFileName {get;}
		string TrafficOverviewPatternFileName {get;}
		string FilterSequenceName {get;}
		string TriggerSequenceName {get;}
		/// <summary>
		/// Changing this value goes together with the LogicalPhysicalSwap event, which tells views
		/// to redraw.
		/// </summary>
		int LogicalPhysical {get; set;}
		int MaxLevel {get;}
	
		event EventHandler LanesChanged;
		event PortSpeedChangedDelegate PortSpeedChanged;
		event EventHandler LogicalPhysicalSwap;

		#region getter methods
		string GetFieldValue(string strOverHead, string strField);
		#endregion	

		#region anayzer initialization
		/// <summary>
		/// The parent form is passed so the hardware can own any dialogs it shows while connecting.
		/// </summary>
		void Connect(Form parentForm);
		void Disconnect();
		void SetSourceHandles(ArrayList sourceHandles);
		System.Windows.Forms.Control GetHardwareSetupPanel(string host, int sessionHandle, ArrayList portHandles);
		System.Windows.Forms.Control GetHardwareStatusPanel(string host, int sessionHandle, int portHandle);
		string GetPortSpeed(int portHandle);
		Crownwood.DotNetMagic.Controls.Command.CommandBase[] GetToolbarButtons();
		object GetFeature(string featureName);
		Hashtable GetStatisticsGroups();
		/// <summary>
		/// Results come back through out parameters, so every one is assigned even for an unknown
		/// statistic name.
		/// </summary>
		void GetStatisticsAttributes(string Stat, out string ShortName, out string Units, out string Description, out double UpperLimit, out double LowerLimit);
		void LoadFromStorage(int SourceHandle_p);
		void SaveToStorage();
		ListDictionary GetPortOverviewColsForHw();
		ListDictionary GetPortOverviewColsForFile();
		void UpdateFilterIconState();
		void ResetFilterIconState();
		int GetMaxFieldsVal(int Level);
		ArrayList GetFieldNames();
		/// <summary>
		/// used to get the dictionary with key=Level(as integer) and value is levelname(as string) 
		/// </summary>
		/// <returns></returns>
		ListDictionary GetLevelList();
		string GetLevelName(int transLevel);
		void DefaultViewerProperties(out string ViewerTypeName, out int ViewerTransactionLevel);
		ArrayList GetMetricsFieldList(int transLevel);
		/// <summary>
		/// returns the combined transLevel and transField that can be used as a parameter in the IHost.GetBackwardRecords method
		/// </summary>
		bool GetCombinedTransField(ArrayList fieldNameList, int transLevel, ref int transFieldUpper, ref int transFieldLower);
		FieldMetaInfo GetFieldMetaInfo(string fieldName, int transLevel);
		int GetDefaultTransFieldUpper(int transLevel);
		int GetDefaultTransFieldLower(int transLevel);
		string GetExtendedErrorString(int errorCode);
		#endregion
	}

	/// <summary>
	/// Interface to be implemented by the Window to be shown when the user clicks on the protocol configuration tool in the System configuration dialog
	/// of the application.
	/// The protocol can return its own implementation of this interface to return the dialog to be shown when the user clicks on the protocol configuration tool in the System configuration dialog.
	/// </summary>
	public interface IAnalyzerHardwareSetupWindow
	{
		event System.EventHandler NotifySettingsChanged;

		void StoreSettings();
		string GetContextSensitiveHelpPath();
		string PortName { get; set; }

		void PreDispose();
	}

	/// <summary>
	/// Interface to be implemented by the Window to be shown when the user clicks on the protocol configuration tool in the System configuration dialog of the application.
	/// The protocol can return its own implementation of this interface to return the dialog to be shown when the user clicks on the protocol configuration tool in the System configuration dialog.
	/// </summary>
	public interface IAnalyzerHardwareStatusWindow
	{
		void PreDispose();
	}
}
