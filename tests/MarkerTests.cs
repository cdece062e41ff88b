/*
 * Drives the marker and measurement collection models against an analyzer session set up through
 * TestHost, with one port of five records. The helpers start the session, create a marker and
 * reload the collection, and look up a placed marker by row. The tests check five areas: edits
 * written back, naming, stacking and time order, trigger markers, and placed-marker lookup. Two
 * more check measurements between markers. After each write the test reloads with
 * AcquireMarkerInfo or AcquireMeasurementInfo and fetches models again by handle, because the
 * reload replaces the objects a test held.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication;
using AgtAnalyzerLib;
using Xunit;
using Position = Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication.CagMarkerCollectionModel.MarkerPositionEnum;

namespace Communication.Tests
{
	// J9 markers, J10 measurements.
	public class MarkerTests
	{
		/// <summary>A started session with one PCI Express port holding records 0..4 at 100, 200, ... 500 ns.</summary>
		private static CagApplicationModel Start(out int port, Action<int> setUp = null)
		{
			// An out parameter cannot be used inside a lambda, so the port handle goes through the
			// local p and is copied to port afterwards.
			int session, p = 0;
			CagApplicationModel app = TestHost.Start(out session, s =>
			{
				p = AnalyzerStandIn.AddPort(s, EAgtModuleType.AGT_MODULE_ONEPORT_PCIEXPRESS_X8, 1, 1, "Up", "Down");
				for (int i = 0; i < 5; i++)
					AnalyzerStandIn.AddRecord(p, 0, 100 * (i + 1), new byte[] { (byte)i }, -1);
				// Runs after the records exist, letting a test add a trigger or markers on the new
				// port.
				if (setUp != null)
					setUp(p);
			});
			app.PortCollectionModel.AcquireSessionPorts();
			port = p;
			return app;
		}

		/// <summary>A new marker on the record; the collection is reloaded, so earlier models are out of the tree.</summary>
		private static int Create(CagMarkerCollectionModel markers, int port, int record)
		{
			// The time comes from the record number, record 3 giving 400 ns, so the marker's time
			// and its row agree.
			int handle = markers.CreateNewMarker(100 * (record + 1), port, record);
			markers.AcquireMarkerInfo();
			return handle;
		}

		private static CagMarkerModel Find(CagMarkerCollectionModel markers, int port, int record, Position position, out Position type)
		{
			CagMarkerModel placed;
			// Set before every lookup because a marker is reported once per refresh; without it a
			// repeated Find could come back empty.
			markers.SessionRefresh = true;
			Assert.True(markers.FindPlacedMarker(100 * (record + 1), port, record, position, new Hashtable(), out placed, out type));
			return placed;
		}

		[Fact]
		public void MarkersAreCreatedEditedAndDeletedOnTheAnalyzer()
		{
			int port;
			CagApplicationModel app = Start(out port);
			CagMarkerCollectionModel markers = app.MarkerCollectionModel;

			int handle = Create(markers, port, 1);
			CagMarkerModel marker = markers.GetMarkerModel(handle);
			// The first marker takes the name M1 and its record's time, 200 ns for record 1.
			Assert.Equal("M1", marker.MarkerName);
			Assert.Equal(200, marker.MarkerTime);
			Assert.Equal(port, marker.MarkerDetailsSourceHandle);
			Assert.Equal(1, marker.MarkerDetailsRecordNumber);
			Assert.True(marker.IsGeneralMarker && marker.MarkerMoveable && marker.ALLOW_RENAME && marker.ALLOW_COMMENTS && marker.ALLOW_DELETE
				&& marker.ALLOW_FOREGROUND_COLOR && marker.ALLOW_BACKGROUND_COLOR);

			marker.MarkerName = "Start";
			marker.MarkerComment = "link up";
			marker.ForegroundMarkerColor = Color.FromArgb(1, 2, 3);
			marker.BackgroundMarkerColor = Color.FromArgb(4, 5, 6);
			marker.MarkerTime = 300;
			marker.SetMarkerDetails(port, 0, 2, 0);
			// Edits are sent to the analyzer; only the reload shows they were kept, so the model
			// is fetched again by handle.
			markers.AcquireMarkerInfo();
			marker = markers.GetMarkerModel(handle);
			Assert.Equal("Start", marker.MarkerName);
			Assert.Equal("link up", marker.MarkerComment);
			Assert.Equal(Color.FromArgb(1, 2, 3), marker.ForegroundMarkerColor);
			Assert.Equal(Color.FromArgb(4, 5, 6), marker.BackgroundMarkerColor);
			Assert.Equal(300, marker.MarkerTime);
			Assert.Equal(2, marker.MarkerDetailsRecordNumber);

			app.TimestampOrigin = 100;
			// With the origin at 100 the shown time is 300 - 100 = 200 ns; the argument caps the
			// length, so "Start - link up" cut to 7 characters is "Start -".
			Assert.Equal("Start -", marker.MarkerDisplayName(7));
			Assert.Equal("Start = 200 ns - link up", marker.MarkerDisplayNameWithTime(40));
			// "Start = 200 ns - link up" cut to 10 characters.
			Assert.Equal("Start = 20", marker.MarkerDisplayNameWithTime(10));
			// DisplayTime is relative to the origin, so 50 stores 100 + 50 = 150 as the marker
			// time.
			marker.DisplayTime = 50;
			markers.AcquireMarkerInfo();
			Assert.Equal(150, markers.GetMarkerModel(handle).MarkerTime);

			markers.DeleteMarker(handle);
			markers.AcquireMarkerInfo();
			Assert.Equal(0, markers.NumMarkers);
		}

		[Fact]
		public void NewMarkerTakesTheLowestFreeName()
		{
			int port;
			CagMarkerCollectionModel markers = Start(out port).MarkerCollectionModel;
			Create(markers, port, 0);
			int m2 = Create(markers, port, 1);
			Create(markers, port, 2);
			Assert.Equal(new[] { "M1", "M2", "M3" }, Names(markers.MarkerModels));

			markers.DeleteMarker(m2);
			markers.AcquireMarkerInfo();
			// Deleting M2 freed its name, so the next marker takes M2 and the one after takes M4.
			Assert.Equal("M2", markers.GetMarkerModel(Create(markers, port, 3)).MarkerName);
			Assert.Equal("M4", markers.GetMarkerModel(Create(markers, port, 4)).MarkerName);
		}

		[Fact]
		public void StackingOrderAndTimeOrder()
		{
			int port;
			CagMarkerCollectionModel markers = Start(out port).MarkerCollectionModel;
			int late = Create(markers, port, 3), early = Create(markers, port, 0), middle = Create(markers, port, 1);
			// Stacking order follows creation rather than time: late, made first, is 0.
			Assert.Equal(new[] { 0, 1, 2 }, new[] { late, early, middle }.Select(h => markers.GetMarkerModel(h).MarkerStackingOrder));

			markers.GetMarkerModel(late).RaiseToTopOfStackingOrder();
			markers.GetMarkerModel(middle).LowerToBottomOfStackingOrder();
			markers.AcquireMarkerInfo();
			// Raising late to the top and lowering middle to the bottom gives late 2, early 1,
			// middle 0.
			Assert.Equal(new[] { 2, 1, 0 }, new[] { late, early, middle }.Select(h => markers.GetMarkerModel(h).MarkerStackingOrder));

			// The children stay sorted by name; the time-sorted copy runs from the earliest marker.
			Assert.Equal(new[] { "M1", "M2", "M3" }, Names(markers.MarkerModels));
			// Time order: M2 at 100 ns, M3 at 200 ns, M1 at 400 ns.
			Assert.Equal(new[] { "M2", "M3", "M1" }, Names(markers.GetMarkerModelsSortedByTime()));
		}

		[Fact]
		public void TriggerMarkersStayWhenAllMarkersAreDeleted()
		{
			int port, system = 0, module = 0;
			CagMarkerCollectionModel markers = Start(out port, p =>
			{
				// The value 1 set here is what MarkerTriggerPacket reports for the module trigger
				// below.
				AnalyzerStandIn.SetTrigger(p, 1);
				// The system trigger gets -1 where the module trigger gets the test port; the
				// module trigger sits at 200 ns, record 1's time.
				system = AnalyzerStandIn.AddMarker(EagSubType.eagSubTypeSystemTrigger, "T", 250, -1, 0);
				module = AnalyzerStandIn.AddMarker(EagSubType.eagSubTypeModuleTrigger, "T1", 200, p, 0);
			}).MarkerCollectionModel;
			Create(markers, port, 0);
			Create(markers, port, 4);

			CagMarkerModel trigger = markers.GetSystemTriggerMarkerModel();
			Assert.Equal(system, trigger.MarkerHandle);
			Assert.Equal(250, markers.SystemTriggerTime);
			Assert.True(trigger.IsTriggerType && !trigger.ALLOW_DELETE);
			Assert.Equal(1, markers.GetMarkerModel(module).MarkerTriggerPacket);
			Assert.Equal(200, markers.GetMarkerModel(module).SpecialMarkerTime);
			markers.SessionRefresh = true;
			// The lookup at record 1's time and row finds only the module trigger, not the general
			// markers on records 0 and 4.
			Assert.Equal(new[] { module }, markers.GetMarkerModel(200, port, 1).Select(m => m.MarkerHandle));
			markers.RaiseSystemTriggerToTop();
			markers.AcquireMarkerInfo();
			// Two general markers and two triggers make four entries, so the top of the stack is
			// 3.
			Assert.Equal(3, markers.GetSystemTriggerMarkerModel().MarkerStackingOrder);

			// DeleteAllMarkers leaves both triggers, yet the system trigger can still be deleted
			// by handle.
			markers.DeleteAllMarkers();
			markers.AcquireMarkerInfo();
			Assert.Equal(new[] { "T", "T1" }, Names(markers.MarkerModels));
			markers.DeleteMarker(system);
			markers.AcquireMarkerInfo();
			// With no system trigger, the time reads long.MinValue.
			Assert.Equal(long.MinValue, markers.SystemTriggerTime);
			Assert.Null(markers.GetSystemTriggerMarkerModel());
		}

		[Fact]
		public void PlacedMarkerIsFoundBeforeOnAndAfterARow()
		{
			int port;
			CagMarkerCollectionModel markers = Start(out port).MarkerCollectionModel;
			int a = Create(markers, port, 0), b = Create(markers, port, 1), c = Create(markers, port, 3);
			Create(markers, port, 4);
			Position type;

			// Before and after a row the nearest marker is taken.
			Assert.Equal(b, Find(markers, port, 2, Position.Before, out type).MarkerHandle);
			Assert.Equal(Position.Before, type);
			Assert.Equal(c, Find(markers, port, 2, Position.After, out type).MarkerHandle);
			Assert.Equal(Position.After, type);

			// On a row: the marker on it, unless an earlier unclaimed one lies higher in the stacking order.
			int on = Create(markers, port, 2);
			// Once a marker sits on record 2 it wins for Before as well, and the type reports On.
			Assert.Equal(on, Find(markers, port, 2, Position.Before, out type).MarkerHandle);
			Assert.Equal(Position.On, type);
			Assert.Equal(on, Find(markers, port, 2, Position.On, out type).MarkerHandle);
			Assert.Equal(Position.On, type);
			// No SessionRefresh was set since the last Find, so nothing is listed at record 2's
			// time.
			Assert.Empty(markers.GetMarkerModel(300, port, 2));
			markers.GetMarkerModel(a).RaiseToTopOfStackingOrder();
			markers.AcquireMarkerInfo();
			Assert.Equal(a, Find(markers, port, 2, Position.On, out type).MarkerHandle);
			Assert.Equal(Position.Between, type);

			// Each marker is reported once a refresh; a marker bound to no row is bound to the first row at its time.
			int loose = AnalyzerStandIn.AddMarker(EagSubType.eagSubTypeNone, "U", 300, -1, EAgtMarkerCapability.amcGENERAL_PURPOSE);
			markers.AcquireMarkerInfo();
			markers.SessionRefresh = true;
			// The first call after the refresh lists both markers at 300 ns; the next, with no
			// refresh between, lists none.
			Assert.Equal(new[] { on, loose }, markers.GetMarkerModel(300, port, 2).Select(m => m.MarkerHandle));
			Assert.Empty(markers.GetMarkerModel(300, port, 2));
			markers.AcquireMarkerInfo();
			// The lookup bound the loose marker to the port and record 2, as the reload shows.
			Assert.Equal(port, markers.GetMarkerModel(loose).MarkerDetailsSourceHandle);
			Assert.Equal(2, markers.GetMarkerModel(loose).MarkerDetailsRecordNumber);
		}

		[Fact]
		public void MeasurementsBetweenMarkers()
		{
			int port;
			CagApplicationModel app = Start(out port);
			CagMarkerCollectionModel markers = app.MarkerCollectionModel;
			CagMeasurementCollectionModel measurements = app.MeasurementCollectionModel;
			int m1 = Create(markers, port, 0), m2 = Create(markers, port, 2), m3 = Create(markers, port, 3);

			// Measurements reach the analyzer only with MakeHostCOMCalls on; the next test shows
			// an add is dropped otherwise.
			measurements.MakeHostCOMCalls = true;
			measurements.AddMeasurement(m1, m2);
			measurements.AddMeasurement(m2, m3);
			// A measurement from a marker to itself is not kept, so two remain.
			measurements.AddMeasurement(m3, m3);
			measurements.AcquireMeasurementInfo();
			Assert.Equal(2, measurements.NumMeasurements);
			CagMeasurementModel first = (CagMeasurementModel)measurements.MeasurementModels[0];
			int second = ((CagMeasurementModel)measurements.MeasurementModels[1]).MeasurementHandle;
			// M1 at 100 ns to M2 at 300 ns gives 200 ns.
			Assert.Equal("200 ns", first.DeltaTimeText);
			Assert.Equal("M1 to M2 = 200 ns", first.DeltaTimeToolTipText);
			Assert.Same(first, measurements.GetMeasurementModel(first.MeasurementHandle));
			// A marker's tooltip has one line for each measurement it takes part in; M2 to M3 is
			// 400 - 300 = 100 ns.
			Assert.Equal("M1 to M2 = 200 ns\nM2 to M3 = 100 ns", markers.GetMarkerModel(m2).MeasurementTooltip);

			// The text follows a moved marker.
			markers.GetMarkerModel(m3).MarkerTime = 800;
			// Read without a reload: 800 - 300 = 500 ns.
			Assert.Equal("M2 to M3 = 500 ns", markers.GetMarkerModel(m3).MeasurementTooltip);

			measurements.MoveMeasurement(first.MeasurementHandle, second, 1);
			measurements.AcquireMeasurementInfo();
			// After the move and a reload the order is second, then first.
			Assert.Equal(new[] { second, first.MeasurementHandle }, Handles(measurements));

			measurements.DeleteMeasurement(second);
			measurements.AcquireMeasurementInfo();
			Assert.Equal(new[] { first.MeasurementHandle }, Handles(measurements));
			measurements.AddMeasurement(m2, m3);
			measurements.AcquireMeasurementInfo();
			measurements.DeleteAllMeasurements();
			measurements.AcquireMeasurementInfo();
			Assert.Equal(0, measurements.NumMeasurements);
			// With no measurements left the tooltip is empty.
			Assert.Equal("", markers.GetMarkerModel(m2).MeasurementTooltip);
		}

		[Fact]
		public void MeasurementsWriteOnlyWhenToldAndDropThoseOfDeletedMarkers()
		{
			int port;
			CagApplicationModel app = Start(out port);
			CagMarkerCollectionModel markers = app.MarkerCollectionModel;
			CagMeasurementCollectionModel measurements = app.MeasurementCollectionModel;
			int m1 = Create(markers, port, 0), m2 = Create(markers, port, 2);

			measurements.AddMeasurement(m1, m2);
			measurements.AcquireMeasurementInfo();
			// Without MakeHostCOMCalls the add is not written, so the reload finds none.
			Assert.Equal(0, measurements.NumMeasurements);

			measurements.MakeHostCOMCalls = true;
			measurements.AddMeasurement(m1, m2);
			// Deleting a marker drops its measurements; this is checked through the reload and
			// directly through the marker object's count.
			markers.DeleteMarker(m2);
			measurements.AcquireMeasurementInfo();
			Assert.Equal(0, measurements.NumMeasurements);
			// count starts at -1, so a call that left it untouched would fail the check.
			int count = -1;
			Array handles = null;
			CreateCOMObjects.GetMarker().ListNumMeasurements(markers.CorrelationGroup, ref count, ref handles);
			Assert.Equal(0, count);
		}

		private static string[] Names(ArrayList models)
		{
			// Names come in the list's own order, so the callers check ordering too.
			return models.Cast<CagMarkerModel>().Select(m => m.MarkerName).ToArray();
		}

		private static int[] Handles(CagMeasurementCollectionModel measurements)
		{
			// Handles come in the collection's order, which the move and delete checks compare.
			return measurements.MeasurementModels.Cast<CagMeasurementModel>().Select(m => m.MeasurementHandle).ToArray();
		}
	}
}
