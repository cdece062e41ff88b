/*
 * Checks that settings written through the singleton isolated storage manager read back with typed
 * defaults, can be tested for and removed, and keep every value written concurrently from two
 * threads.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using Xunit;

namespace Communication.Tests
{
	// J35: program settings kept in isolated storage.
	public class IsolatedStorageTests
	{
		[Fact]
		public void SettingsRoundTripThroughTheStore()
		{
			CagIsolatedStorageMgr mgr = CagIsolatedStorageMgr.GetInstance();
			Assert.True(mgr.OpenStorage());
			mgr.SetValue("J35/Nested/Deeper", "Text", "hello");
			mgr.SetValue("J35", "Flag", "True");
			mgr.SetValue("J35", "Number", "42");
			mgr.SetValue("J35", "Colour", Color.Blue.ToArgb().ToString());
			// The Ex reads below open no storage themselves and still see the values written
			// inside this open/close pair.
			mgr.CloseStorage();

			Assert.Equal("hello", mgr.GetValueEx("J35/Nested/Deeper", "Text"));
			// The section, subsection and key can be split differently and reach the same value:
			// J35/Nested/Deeper plus Text.
			Assert.Equal("hello", mgr.GetValueEx("J35", "Nested", "Deeper/Text", "none"));
			Assert.True(mgr.GetBoolValueEx("J35", "Flag", false));
			Assert.Equal(42, mgr.GetInt32ValueEx("J35", "Number", 0));
			Assert.Equal(Color.Blue.ToArgb(), mgr.GetColorValueEx("J35", "Colour", Color.Red).ToArgb());
			// Flag holds True, which is not a number, so the default 7 comes back.
			Assert.Equal(7, mgr.GetInt32ValueEx("J35", "Flag", 7));
			Assert.Equal("dflt", mgr.GetValueEx("J35", "Missing", "dflt"));
			Assert.Equal("", mgr.GetValueEx("J35", "Missing"));

			Assert.True(mgr.HasValueEx("J35", "Number"));
			mgr.RemoveValueEx("J35", "Number");
			Assert.False(mgr.HasValueEx("J35", "Number"));
			// Spaces in a part become underscores, and parts are joined with a slash.
			Assert.Equal("Bus_A/Rate", mgr.CombinePaths("Bus A", "Rate"));

			// Two threads at once: each one's changes are kept.
			Action<string> fill = prefix => { for (int i = 0; i < 20; i++) mgr.SetValueEx("J35/Threads", prefix + i, "x"); };
			Task.WaitAll(Task.Factory.StartNew(() => fill("A"), TaskCreationOptions.LongRunning), Task.Factory.StartNew(() => fill("B"), TaskCreationOptions.LongRunning));
			for (int i = 0; i < 20; i++)
				Assert.True(mgr.HasValueEx("J35/Threads", "A" + i) && mgr.HasValueEx("J35/Threads", "B" + i), "lost " + i);
			// Removes the whole Threads section written above.
			mgr.RemoveValueEx("J35", "Threads");
		}
	}
}
