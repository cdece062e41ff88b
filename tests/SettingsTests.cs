/*
 * Exercises the library's settings stores against real storage: registry managers for the current
 * user and the local machine under a scratch key, most-recently-used file lists and custom colours
 * in isolated storage, and the channel colour manager. Each test clears its scratch area before it
 * runs and again in a finally block, so a failed assertion leaves no keys, temp folders or list
 * entries for the next run. The managers come from GetInstance as shared instances, so tests that
 * change RootRegistryKey save the old root first and put it back at the end.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Microsoft.Win32;
using Xunit;

namespace Communication.Tests
{
	// J36 registry settings, J34 MRU lists, J33 custom colours, J13 default channel colours.
	public class SettingsTests
	{
		/// <summary>
		/// Top is the scratch parent deleted before and after each registry test, and Key is the
		/// child the values go to. Deleting Top therefore removes everything these tests create.
		/// </summary>
		const string Top = @"Software\CommunicationTests", Key = Top + @"\J36";

		[Fact]
		public void HkcuSettingsLiveUnderTheRootKey()
		{
			// The manager is a shared instance whose root is changed below. The old root is kept
			// and restored in finally, or later users of the instance would keep writing under the
			// test key.
			CagHKCURegistryMgr mgr = CagHKCURegistryMgr.GetInstance();
			string oldRoot = mgr.RootRegistryKey;
			// With false as the second argument, DeleteSubKeyTree does not throw when the key is
			// absent, so the clean start works whether or not an earlier run left data.
			Registry.CurrentUser.DeleteSubKeyTree(Top, false);
			try
			{
				// The root begins with a backslash. One-argument calls address values directly
				// under it, and a sub key such as \View is appended to it, as the View reads and
				// writes show.
				mgr.RootRegistryKey = @"\" + Key;
				mgr.WriteToRegistry("Name", "value");
				mgr.WriteIntToRegistry("Count", 7);
				mgr.WriteObjectToRegistry("List", new[] { "a", "b" });
				mgr.WriteToRegistry(@"\View", "Width", "5");
				Assert.Equal("value", mgr.ReadFromRegistry("Name", "dflt"));
				Assert.Equal(7, mgr.ReadIntFromRegistry("Count", 0));
				Assert.Equal(new[] { "a", "b" }, (string[])mgr.ReadObjectFromRegistry("List"));
				Assert.Equal("5", mgr.ReadFromRegistry(@"\View", "Width", "dflt"));
				// Width was written as the text "5", yet the int read gives 5, so the int reader
				// also accepts values stored as strings.
				Assert.Equal(5, mgr.ReadIntFromRegistry(@"\View", "Width", 0));
				Assert.Equal("dflt", mgr.ReadFromRegistry("Missing", "dflt"));
				// Absent values and absent sub keys give back the supplied default for strings and
				// ints, and null for objects, rather than throwing.
				Assert.Equal(3, mgr.ReadIntFromRegistry(@"\Nowhere", "Count", 3));
				Assert.Null(mgr.ReadObjectFromRegistry(@"\Nowhere", "List"));
				string[] names = mgr.GetValueNames();
				Array.Sort(names);
				// Without a sub key, GetValueNames lists only the values directly under the root,
				// so Width under \View is not included. The names are sorted so the comparison
				// does not depend on the order the registry returns.
				Assert.Equal(new[] { "Count", "List", "Name" }, names);

				mgr.DeleteFromRegistry("Name");
				mgr.DeleteFromRegistry(@"\View", "Width");
				Assert.Equal("dflt", mgr.ReadFromRegistry("Name", "dflt"));
				Assert.Empty(mgr.GetValueNames(@"\View"));
				// Opening the key directly through Microsoft.Win32 shows that the root maps to
				// CurrentUser\Software\CommunicationTests\J36 with the leading backslash dropped.
				// The boxed 7 compares equal, so the int was stored as a number rather than as
				// text.
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
					Assert.Equal(7, key.GetValue("Count"));
			}
			finally
			{
				mgr.RootRegistryKey = oldRoot;
				Registry.CurrentUser.DeleteSubKeyTree(Top, false);
			}
		}

		[Fact]
		public void HklmSettingsAllLandInLocalMachine()
		{
			CagHKLMRegistryMgr mgr = CagHKLMRegistryMgr.GetInstance();
			string oldRoot = mgr.RootRegistryKey;
			Registry.LocalMachine.DeleteSubKeyTree(Top, false);
			// The user hive is cleared as well, because the end of the test asserts that none of
			// the local machine writes reached it.
			Registry.CurrentUser.DeleteSubKeyTree(Top, false);
			try
			{
				// An empty root joined with a sub key, as CagProtocolMgr does.
				mgr.RootRegistryKey = "";
				// With an empty root, the sub key argument carries the whole path. These writes
				// therefore land in the same key that the root-based calls use further down.
				mgr.WriteToRegistry(@"\" + Key, "ProtocolDirectory", "/opt/pa");
				mgr.WriteIntToRegistry(@"\" + Key, "Count", 2);
				mgr.WriteObjectToRegistry(@"\" + Key, "Data", new byte[] { 1, 2 });
				mgr.RootRegistryKey = @"\" + Key;
				mgr.WriteObjectToRegistry("Other", "x");
				Assert.Equal("/opt/pa", mgr.ReadFromRegistry("ProtocolDirectory", ""));
				Assert.Equal(2, mgr.ReadIntFromRegistry("Count", 0));
				Assert.Equal(new byte[] { 1, 2 }, (byte[])mgr.ReadObjectFromRegistry("Data"));
				string[] names = mgr.GetValueNames();
				Array.Sort(names);
				Assert.Equal(new[] { "Count", "Data", "Other", "ProtocolDirectory" }, names);
				mgr.RootRegistryKey = "";
				// With the root empty again, the full sub key path sees the same four values, so
				// both ways of addressing reach one key.
				Assert.Equal(4, mgr.GetValueNames(@"\" + Key).Length);
				// The user hive has no such key, so none of the writes above went to
				// HKEY_CURRENT_USER.
				Assert.Null(Registry.CurrentUser.OpenSubKey(Key));
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key))
					Assert.Equal("x", key.GetValue("Other"));
			}
			finally
			{
				mgr.RootRegistryKey = oldRoot;
				Registry.LocalMachine.DeleteSubKeyTree(Top, false);
				Registry.CurrentUser.DeleteSubKeyTree(Top, false);
			}
		}

		/// <summary>
		/// Removes the values MRU0 to MRU9 of a section, which covers the lists these tests build
		/// (three entries at most).
		/// </summary>
		static void ClearSection(string section)
		{
			for (int i = 0; i < 10; i++)
				CagIsolatedStorageMgr.GetInstance().RemoveValueEx(section, "MRU" + i);
		}

		static string TempDir()
		{
			// A GUID without dashes makes the folder name unique, so leftover or concurrent runs
			// do not collide.
			string dir = Path.Combine(Path.GetTempPath(), "J34-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void MruFileListKeepsTheNewestFilesInItsSection()
		{
			string dir = TempDir();
			try
			{
				string a = Path.Combine(dir, "a.txt"), b = Path.Combine(dir, "b.txt"), c = Path.Combine(dir, "c.txt"), d = Path.Combine(dir, "d.txt");
				// The files must exist, because UpdateMruList drops entries whose file is gone.
				foreach (string f in new[] { a, b, c, d })
					File.WriteAllText(f, "");
				ClearSection("J34Files");
				ClearSection("J34Other");
				CagMRUFileModel mru = new CagMRUFileModel("MRUFileModel", "J34Files");
				Assert.Empty(mru.MruList);
				mru.MaxMRULength = 3;
				mru.Add(a);
				mru.Add(b);
				mru.Add(c);
				mru.Add(a);
				// Adding a present entry moves it to the front instead of duplicating it: a, b, c
				// followed by a gives a, c, b.
				Assert.Equal(new[] { a, c, b }, mru.MruList.ToArray());
				mru.Add(d);
				// With MaxMRULength 3, adding d pushes out the oldest entry b, leaving d, a, c.
				Assert.Equal(new[] { d, a, c }, mru.MruList.ToArray());
				// A fresh model for the same section reads the same list, so each Add is stored at
				// once. The other section stays empty, so sections are kept apart.
				Assert.Equal(new[] { d, a, c }, new CagMRUFileModel("MRUFileModel", "J34Files").MruList.ToArray());
				Assert.Empty(new CagMRUFileModel("MRUFileModel", "J34Other").MruList);

				// RemoveFile takes a off the list, and UpdateMruList drops c because its file was
				// deleted, leaving only d. Reloading the section below brings back d, a, c, so
				// neither change was written to storage.
				mru.RemoveFile(a);
				File.Delete(c);
				mru.UpdateMruList();
				Assert.Equal(new[] { d }, mru.MruList.ToArray());
				// Changing the section reloads the list from storage.
				mru.SectionPath = "J34Other";
				Assert.Empty(mru.MruList);
				mru.SectionPath = "J34Files";
				Assert.Equal(new[] { d, a, c }, mru.MruList.ToArray());

				// Display names: a file of the current folder by name alone, a long path shortened.
				mru.CurrentDir = dir;
				Assert.Equal("a.txt", mru.GetDisplayName(a));
				string deep = Path.Combine(dir, "some", "deeply", "nested", "folder", "file.vly");
				mru.MaxDisplayNameLength = 40;
				string shown = mru.GetDisplayName(deep);
				// The limit of 40 gives at most 39 characters. The result keeps the first five
				// characters of the folder and the whole separator and file name, with an ellipsis
				// between them.
				Assert.True(shown.Length <= 39, shown);
				Assert.StartsWith(dir.Substring(0, 5), shown);
				Assert.EndsWith(Path.DirectorySeparatorChar + "file.vly", shown);
				Assert.Contains("...", shown);
				// A limit one longer than the path returns the path unchanged.
				Assert.Equal(b, mru.GetShortDisplayName(b, b.Length + 1));
			}
			finally
			{
				// The recursive delete removes the four files. Only J34Files is cleared, because
				// nothing was added to J34Other in this test.
				Directory.Delete(dir, true);
				ClearSection("J34Files");
			}
		}

		[Fact]
		public void MruConfigFileListKeepsPathAndSaveMode()
		{
			ClearSection("J34Config");
			string file = Path.GetTempFileName();
			try
			{
				CagMRUConfigFileModel mru = new CagMRUConfigFileModel("MRUConfigFileModel", "J34Config");
				mru.Add("/cfg/one.vly", "Open");
				mru.Add("/cfg/two.vly", "Save");
				mru.Add("/cfg/one.vly", "Save");
				// Entries are stored as "path,mode". Re-adding one.vly moves it to the front and
				// replaces its mode with the newer Save.
				Assert.Equal(new[] { "/cfg/one.vly,Save", "/cfg/two.vly,Save" }, mru.MruList.ToArray());
				Assert.Equal(mru.MruList.ToArray(), new CagMRUConfigFileModel("MRUConfigFileModel", "J34Config").MruList.ToArray());
				mru.RemoveFile("/cfg/two.vly");
				Assert.Equal(new[] { "/cfg/one.vly,Save" }, mru.MruList.ToArray());
				// Only entries whose file is gone are dropped.
				mru.Add(file, "Open");
				mru.UpdateMruList();
				// The /cfg entry has no file on disk, so UpdateMruList drops it. The file made by
				// GetTempFileName exists, so its entry stays.
				Assert.Equal(new[] { file + ",Open" }, mru.MruList.ToArray());
			}
			finally
			{
				File.Delete(file);
				ClearSection("J34Config");
			}
		}

		[Fact]
		public void CustomColoursAreSharedThroughIsolatedStorage()
		{
			CagCustomColorModel model = new CagCustomColorModel("CustomColorModel");
			// Every instance with the same name shares one stored value, so the current colours
			// are saved here and restored in finally.
			int[] old = model.CustomColors;
			try
			{
				model.CustomColors = new[] { 255, 65280, 16711680 };
				Assert.Equal(new[] { 255, 65280, 16711680 }, new CagCustomColorModel("CustomColorModel").CustomColors);
				// A value set through a second instance is seen by the first, so the first
				// instance does not keep a private copy.
				new CagCustomColorModel("CustomColorModel").CustomColors = new[] { 1 };
				Assert.Equal(new[] { 1 }, model.CustomColors);
			}
			finally
			{
				model.CustomColors = old;
			}
		}

		[Fact]
		public void KnownChannelsKeepTheirDefaultsAndOthersGetNewColours()
		{
			CagPortColorMgr mgr = CagPortColorMgr.GetInstance();
			// Hashtable.Add throws on a duplicate key, so keying by the ARGB value makes any
			// repeated colour fail the test.
			Hashtable given = new Hashtable();
			foreach (string port in new[] { "101", "102", "103", "104", "201", "202", "203", "204" })
				foreach (string channel in new[] { "/1A", "/1B", "/2A", "/2B" })
				{
					Color color = mgr.GetDefaultColor(port + channel);
					// Asking twice for the same known channel returns the same colour.
					Assert.Equal(color, mgr.GetDefaultColor(port + channel));
					given.Add(color.ToArgb(), port + channel);
				}
			// Any other channel, and any caller of GetUniqColor, takes a colour no one holds yet.
			given.Add(mgr.GetDefaultColor("Up").ToArgb(), "Up");
			// A second request for "Up" must give a different colour, or Add would throw, so an
			// unknown channel gets a fresh colour on each call.
			given.Add(mgr.GetDefaultColor("Up").ToArgb(), "Up again");
			given.Add(mgr.GetUniqColor().ToArgb(), "unique");
			// The 35 distinct colours are 32 known channels (8 ports times 4 channels), two
			// requests for "Up" and one unique colour.
			Assert.Equal(35, given.Count);
		}
	}
}
