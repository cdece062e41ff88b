/*
 * Checks the protocol side of the Communication layer: the protocol and plug-in managers loading
 * plug-ins from a folder kept in the registry, the PCI Express plug-in decoding raw packet bytes
 * into named fields, the bounded DecodedPacketCache, and the older PCIEGen1Ex helper with its
 * bindable packet list and COM connection. Protocol() installs the plug-ins before every lookup,
 * so each test can run alone. Tests that move the registry folder or reset the managers' private
 * static instance put both back afterwards, because the singletons are shared by the whole test
 * run. MixedFolder builds its folder once per process and returns the cached path after that.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.PCIEGen1Ex;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.ProtocolClasses;
using AgtAnalyzerLib;
using Microsoft.Win32;
using Xunit;
using OlderCOM = Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.PCIEGen1Ex.CreateCOMObjects;

namespace Communication.Tests
{
	// J28 protocol plug-ins, the plug-in's packet layout, J27 decoded-packet cache, J38 the PCIEGen1Ex folder.
	public class ProtocolTests
	{
		/// <summary>
		/// Installs the plug-ins first, then fetches the protocol by its display name from the
		/// manager singleton.
		/// </summary>
		private static IAnalyzerProtocol Protocol()
		{
			TestHost.InstallPlugins();
			return CagProtocolMgr.GetInstance().GetProtocol("PCI Express");
		}

		/// <summary>
		/// Cached result of MixedFolder; the folder and its saved assembly are built only on the
		/// first call.
		/// </summary>
		private static string s_MixedFolder;

		/// <summary>A protocol folder that holds the plug-ins, a DLL with an abstract class of it, and a native library.</summary>
		private static string MixedFolder()
		{
			if (s_MixedFolder != null)
				return s_MixedFolder;
			string protocols = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mixed", "Protocols");
			Directory.CreateDirectory(protocols);
			foreach (string dll in new[] { "PciExpressHardware.dll", "PciExpressProtocol.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(protocols, dll), true);
			// The native library is copied under a .dll name so the loader meets a file that is
			// not a managed assembly.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libshlwapi.so"), Path.Combine(protocols, "shlwapi.dll"), true);
			// Defines a public abstract subclass of the plug-in's protocol type with a protected
			// constructor and saves it next to the plug-ins, so the folder holds a protocol class
			// that cannot be instantiated.
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ProtocolBase"), AssemblyBuilderAccess.Save, protocols);
			TypeBuilder type = assembly.DefineDynamicModule("ProtocolBase", "ProtocolBase.dll").DefineType("ProtocolBase", TypeAttributes.Public | TypeAttributes.Abstract, Protocol().GetType());
			type.DefineDefaultConstructor(MethodAttributes.Family);
			type.CreateType();
			assembly.Save("ProtocolBase.dll");
			// Returns the folder above Protocols, which is the form stored as ProtocolDirectory.
			return s_MixedFolder = Path.GetDirectoryName(protocols);
		}

		private static DecodedPacket Decode(byte[] data, bool ignoreDataUnderrun)
		{
			IAnalyzerProtocol protocol = Protocol();
			// The decoded packet echoes these arguments back: timestamp 500, transmission time 8,
			// packet number 7 and the overhead string.
			protocol.ProcessPacket(data, null, 1, 500, 8, 7, 1, "LinkSpeed=2.5", ignoreDataUnderrun, null);
			return protocol.GetDecodedPacket();
		}

		/// <summary>
		/// Resolves a field by name to its ID, then reads the field by that ID.
		/// </summary>
		private static DataTransport Field(DecodedPacket dp, string name)
		{
			return dp.GetField(dp.IDforField(name));
		}

		[Fact]
		public void ProtocolManagerLoadsThePluginsOfTheProtocolFolder()
		{
			TestHost.InstallPlugins();
			CagProtocolMgr mgr = CagProtocolMgr.GetInstance();

			Assert.Equal(1, mgr.NumProtocols);
			Assert.Equal(new[] { "PCI Express" }, mgr.ProtocolNames);
			// The underscore form of the name resolves to the same protocol object as index 0.
			Assert.Same(mgr.GetProtocol(0), mgr.GetProtocol("PCI_Express"));
			Assert.Same(mgr.Protocols[0], mgr.GetProtocol("PCI Express"));
			Assert.Null(mgr.GetProtocol(1));
			Assert.Null(mgr.GetProtocol("USB"));
			Assert.Equal(new[] { "Channel", "Record No", "Count", "Size (Bytes)", "Timestamp", "Rel. Timestamp" }, mgr.GlobalFieldNames);
			Assert.Equal(new[] { "Channel", "Record No", "Timestamp", "Count", "Size (Bytes)" }, mgr.PresetFieldNames);
			// The full list joins the global fields with the plug-in's fields and is sorted
			// alphabetically.
			Assert.Equal(new[] { "Address", "Channel", "Count", "Data", "Header", "Length", "Record No", "Rel. Timestamp", "Size (Bytes)", "Tag", "Timestamp", "Type" },
				mgr.AllPossibleFieldNames);
		}

		[Fact]
		public void ProtocolFolderChosenInTheDialogIsFoundAtTheNextStart()
		{
			TestHost.InstallPlugins();
			const string key = @"\Applications\ProtocolAnalyzer";
			CagHKLMRegistryMgr registry = CagHKLMRegistryMgr.GetInstance();
			string installed = registry.ReadFromRegistry(key, "ProtocolDirectory", "");
			// The private static instance is replaced so that GetInstance builds a new manager
			// that reads the registry again.
			FieldInfo instance = typeof(CagProtocolMgr).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
			object loaded = instance.GetValue(null);
			try
			{
				// A directory that does not exist forces the folder dialog, which is answered with
				// the plug-in's path.
				registry.WriteToRegistry(key, "ProtocolDirectory", System.IO.Path.Combine(installed, "moved"));
				instance.SetValue(null, null);
				string chosen = System.IO.Path.Combine(installed, "Protocols", "PciExpressProtocol.dll");
				Assert.Equal(new[] { "Choose directory containing protocol classes..." }, TestHost.AnsweringDialogs(() => CagProtocolMgr.GetInstance(), chosen));
				Assert.NotNull(CagProtocolMgr.GetInstance().GetProtocol("PCI Express"));

				instance.SetValue(null, null);
				// With the instance reset and no dialog shown, the chosen folder must have been
				// written back to the registry.
				Assert.Empty(TestHost.AnsweringDialogs(() => CagProtocolMgr.GetInstance()));
				Assert.NotNull(CagProtocolMgr.GetInstance().GetProtocol("PCI Express"));

				// A folder that also holds an abstract plug-in class and a native library still gives the plug-in.
				registry.WriteToRegistry(key, "ProtocolDirectory", MixedFolder());
				instance.SetValue(null, null);
				Assert.Equal(new[] { "PCI Express" }, CagProtocolMgr.GetInstance().ProtocolNames);
				// The plug-in manager is built through its non-public constructor so that it loads
				// from the mixed folder rather than reusing a loaded instance.
				Assert.NotNull(((CagPluginMgr)Activator.CreateInstance(typeof(CagPluginMgr), true)).GetPlugin("AGT_MODULE_ONEPORT_PCIEXPRESS_X8"));

				// Cancelling the dialog leaves a manager without protocols while the program exits.
				registry.WriteToRegistry(key, "ProtocolDirectory", System.IO.Path.Combine(installed, "moved"));
				instance.SetValue(null, null);
				// No answer is supplied, so the dialog is cancelled.
				Assert.Equal("Choose directory containing protocol classes...", TestHost.AnsweringDialogs(() => CagProtocolMgr.GetInstance())[0]);
				Assert.Equal(0, CagProtocolMgr.GetInstance().NumProtocols);
				System.Windows.Forms.Application.DoEvents(); // takes the quit message that the exit posted
			}
			finally
			{
				// Restores the installed folder and the original manager even when an assertion
				// fails.
				registry.WriteToRegistry(key, "ProtocolDirectory", installed);
				instance.SetValue(null, loaded);
			}
		}

		[Fact]
		public void PluginDecodesEachFieldOfItsLayout()
		{
			// Byte 0 is the type 0x40, byte 1 the tag 0x11 = 17, bytes 2–3 the length 2, bytes 4–7
			// the address 0x00001008, and 0xCAFE the data.
			DecodedPacket dp = Decode(new byte[] { 0x40, 0x11, 0x00, 0x02, 0x00, 0x00, 0x10, 0x08, 0xCA, 0xFE }, false);

			Assert.Equal(7, dp.PacketNr);
			Assert.Equal(1, dp.Port);
			Assert.Equal(500, dp.Timestamp);
			Assert.Equal(8, dp.TransmissionTime);
			Assert.Equal(1, dp.Count);
			// Length is counted in bits: 10 bytes times 8 gives 80.
			Assert.Equal(80, dp.Length);
			Assert.Equal("LinkSpeed=2.5", dp.Overhead);
			Assert.Same(Protocol(), dp.Protocol);
			Assert.Equal(0x40, dp.PacketType);
			// The bit stream is most significant bit first, so 0x40 unpacks to 0,1,0,0,0,0,0,0.
			Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 0, 0, 0 }, new ArraySegment<byte>(dp.BitStream, 0, 8));
			// Bit offset 72 is byte 9, the last data byte 0xFE.
			Assert.Equal(0xFE, GlobalFunctions.BitArrayToByte(dp.BitStream, 72));

			Assert.Equal("0x40", Field(dp, "Type").Value);
			Assert.Equal("MWr", Field(dp, "Type").ValueDescription);
			Assert.Equal("17", Field(dp, "Tag").Value);
			Assert.Equal("2", Field(dp, "Length").Value);
			Assert.Equal("0x00001008", Field(dp, "Address").Value);
			Assert.Equal(DisplayLocations.ListingOrDetailsOrSummaryAndMetrics, Field(dp, "Address").Location);
			// The header is the first eight bytes shown as one hexadecimal value.
			Assert.Equal("0x4011000200001008", Field(dp, "Header").Value);
			Assert.Equal(DisplayLocations.HEADER, Field(dp, "Header").Location);
			Assert.Equal("0xCAFE", Field(dp, "Data").Value);
			Assert.Equal(DisplayLocations.INFO, Field(dp, "Data").Location);
			Assert.Equal("", Field(dp, "Data").Error);
		}

		[Fact]
		public void ShortPacketsTypeNamesAndDisplayFormats()
		{
			IAnalyzerProtocol protocol = Protocol();

			// Data shorter than its length is an underrun unless ignored; a cut header keeps the fields it holds whole.
			byte[] underrun = { 0x4A, 0x01, 0x00, 0x04, 0, 0, 0, 0, 0x01 };
			Assert.Equal("Data underrun", Field(Decode(underrun, false), "Data").Error);
			Assert.Equal("0x01", Field(Decode(underrun, true), "Data").Value);
			Assert.Equal("", Field(Decode(underrun, true), "Data").Error);
			// Three bytes hold the type and tag whole but only half of the length field, so Length
			// gets no ID and IDforField returns ulong.MaxValue.
			DecodedPacket cut = Decode(new byte[] { 0x0A, 0x02, 0x00 }, false);
			Assert.Equal("Cpl", Field(cut, "Type").ValueDescription);
			Assert.NotNull(Field(cut, "Tag"));
			Assert.Equal(ulong.MaxValue, cut.IDforField("Length"));

			// Pairs of a type name and a group name; 0x7F has no known type and falls back to
			// "Type 0x7F" in the group "Other".
			Assert.Equal(new[] { "CfgRd0", "Configuration", "CplD", "Completion", "MRd", "Memory", "Type 0x7F", "Other" }, new[] {
				protocol.GetPacketTypeName(0x04), protocol.GetPacketTypeGroupName(0x44), protocol.GetPacketTypeName(0x4A), protocol.GetPacketTypeGroupName(0x0A),
				protocol.GetPacketTypeName(0x00), protocol.GetPacketTypeGroupName(0x40), protocol.GetPacketTypeName(0x7F), protocol.GetPacketTypeGroupName(0x7F) });
			Assert.Empty(protocol.PossibleSubProtocols);

			Assert.Equal(DisplayTypes.DEFAULT, protocol.GetDisplayFormat("Address"));
			protocol.SetDisplayFormat("Address", DisplayTypes.DEC);
			try
			{
				// With decimal display, address 0x1008 reads 4104; the format is reset in finally
				// because the protocol object is shared.
				Assert.Equal("4104", Field(Decode(new byte[] { 0, 0, 0, 0, 0, 0, 0x10, 0x08 }, true), "Address").Value);
			}
			finally
			{
				protocol.SetDisplayFormat("Address", DisplayTypes.DEFAULT);
			}
		}

		[Fact]
		public void DecodedPacketCacheEvictsTheLeastRecentlyUsed()
		{
			DecodedPacketCache cache = new DecodedPacketCache();
			DecodedPacket first = new DecodedPacket();
			cache[0] = first;
			for (int key = 1; key <= 1000; key++)
				cache[key] = new DecodedPacket();
			// Keys 0 to 1000 fill the cache to 1001 entries without any eviction.
			Assert.Equal(1001, cache.Count);

			// Reading key 0 makes key 1 the least recently used: the next insert drops it.
			Assert.Same(first, cache[0]);
			// At 1001 entries a new key evicts one, so the count stays the same.
			cache[1001] = new DecodedPacket();
			Assert.Equal(1001, cache.Count);
			Assert.False(cache.Contains(1));
			Assert.True(cache.Contains(0));
			Assert.Null(cache[1]);

			// Setting a held key replaces its value and makes it the most recent; no other key is lost.
			DecodedPacket fifth = new DecodedPacket();
			// Replacing key 5 adds no entry, so key 2, next in line for eviction, is still held.
			cache[5] = fifth;
			Assert.Equal(1001, cache.Count);
			Assert.True(cache.Contains(2));
			Assert.Same(fifth, cache[5]);
			// A held key set to null leaves the list: set anew, no later eviction drops it in another's place.
			cache[3] = null;
			cache[3] = new DecodedPacket();
			cache[2000] = new DecodedPacket();
			Assert.True(cache.Contains(3));

			// Neighbour links are set once, and int.MinValue stands for unknown.
			Assert.Equal(int.MinValue, cache.GetNextRecord(0));
			// The second SetNextRecord is ignored; the first link set stays.
			cache.SetNextRecord(0, 5);
			cache.SetNextRecord(0, 6);
			cache.SetPreviousRecord(0, 4);
			Assert.Equal(5, cache.GetNextRecord(0));
			Assert.Equal(4, cache.GetPreviousRecord(0));
			Assert.Equal(int.MinValue, cache.GetPreviousRecord(1));

			cache.Remove(0);
			Assert.False(cache.Contains(0));
			Assert.Equal(1000, cache.Count);
			// Removing a key stored with a null value takes the key.
			cache[1] = null;
			cache.Remove(1);
			Assert.False(cache.Contains(1));
			Assert.Equal(1000, cache.Count);
			// With AutoDelete off, inserts only grow the cache: 1000 becomes 1002.
			cache.AutoDelete = false;
			cache[1002] = new DecodedPacket();
			cache[1003] = new DecodedPacket();
			Assert.Equal(1002, cache.Count);
			cache.Clear();
			Assert.Equal(0, cache.Count);
		}

		[Fact]
		public void OlderVersionDecodesIntoABindableListAndConnects()
		{
			TestHost.InstallPlugins();
			// REGKEY is private to ProtocolHelper, so it is read by reflection; deleting the
			// folder value makes GetInstance ask for a plug-in.
			string key = (string)typeof(ProtocolHelper).GetField("REGKEY", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			using (RegistryKey subkey = Registry.LocalMachine.CreateSubKey(key))
				subkey.DeleteValue("ProtocolDirectory", false);
			// The plug-in chosen in its dialog is found at the next start: the folder above its own is kept.
			// Its folder also holds an abstract plug-in class and a native library.
			string installed = MixedFolder();
			Assert.Single(TestHost.AnsweringDialogs(() => ProtocolHelper.GetInstance(), System.IO.Path.Combine(installed, "Protocols", "PciExpressProtocol.dll")));
			using (RegistryKey subkey = Registry.LocalMachine.OpenSubKey(key))
				Assert.Equal(installed, subkey.GetValue("ProtocolDirectory"));
			ProtocolHelper helper = ProtocolHelper.GetInstance();
			Assert.Equal("PCI Express", helper.GetProtocol("PCI Express").Name);

			PacketCache cache = new PacketCache();
			ArrayList changes = new ArrayList();
			cache.ListChanged += (sender, e) => changes.Add(e.ListChangedType);
			cache.Add(new PacketCacheData("first", 3, new byte[] { 0x00, 0x05, 0x00, 0x00, 0, 0, 0, 0x40 }, "PCI Express", null));
			// The second entry comes from record 4 on port 1; its nine bytes give Size 9 and its
			// data byte 0x99.
			cache.Add(new PacketCacheData(null, 4, new byte[] { 0x4A, 0x06, 0x00, 0x01, 0, 0, 0, 0x40, 0x99 }, null, 1, "PCI Express", null));
			DecodedPacket dp = cache[1].DecodedPacket;

			Assert.Equal("first", cache[0].AuxData);
			Assert.Equal(1, dp.Port);
			Assert.Equal("4", helper.GetField(dp, cache, 1, "Record No", 0));
			Assert.Equal("9", helper.GetField(dp, cache, 1, "Size (Bytes)", 0));
			Assert.Equal("0x4A06000100000040", helper.GetField(dp, cache, 1, "Header", 0));
			Assert.Equal("0x99", helper.GetField(dp, cache, 1, "Data", 0));
			Assert.Equal("", helper.GetField(dp, cache, 1, "Type", 0));
			Assert.Equal("", helper.GetField(dp, cache, 1, "Nothing", 0));
			// The display format change raises a Reset, after the two ItemAdded events, and shows
			// 0x99 as 153.
			cache.SetDisplayFormat("Data", DisplayTypes.DEC);
			Assert.Equal("153", helper.GetField(dp, cache, 1, "Data", 0));
			Assert.Equal(new object[] { ListChangedType.ItemAdded, ListChangedType.ItemAdded, ListChangedType.Reset }, changes.ToArray());
			// A bound grid offers no new row, as the cache cannot make one.
			Assert.False(new System.Windows.Forms.BindingSource(cache, null).AllowNew);

			// Its own connection reaches the analyzer the way the main one does.
			AnalyzerStandIn.Reset();
			int session = AnalyzerStandIn.AddSession();
			// The connection object takes its session from the static SESSIONHANDLE and keeps the
			// same session after DestroyConnections.
			OlderCOM.SESSIONHANDLE = session;
			Assert.Equal(session, OlderCOM.ConnectSession().GetHandle());
			Assert.NotNull(OlderCOM.GetPortSelector());
			Assert.NotNull(OlderCOM.GetHostManager());
			OlderCOM.DestroyConnections();
			Assert.Equal(session, OlderCOM.ConnectSession().GetHandle());
			// Another session or host fetches the common interface anew.
			AgtSptControl.AgtSptCommon common = OlderCOM.GetSptCommon();
			// Changing the session or the host makes GetSptCommon return a new object; HOST is
			// cleared afterwards because it is static.
			OlderCOM.SESSIONHANDLE = AnalyzerStandIn.AddSession();
			Assert.NotSame(common, OlderCOM.GetSptCommon());
			common = OlderCOM.GetSptCommon();
			OlderCOM.HOST = "localhost";
			Assert.NotSame(common, OlderCOM.GetSptCommon());
			OlderCOM.HOST = null;
		}
	}
}
