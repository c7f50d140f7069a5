/*
 * Drives the dispatcher through IPCMEventListDispatcher against a simulated relay whose event log
 * is a tab-separated text file in a per-test temporary folder. The constructor writes a log with a
 * comment line and two events and builds the node, and Dispose stops handling and deletes the
 * folder. Most tests call Init first, then read through ReadAll or ReadAfter, which assert
 * success. Appending lines to the log between reads shows which events a later read or poll
 * returns.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using Xunit;

namespace DRAVEVIO.FI.EventDispatcher.Tests
{
	/// <summary>
	/// Calls the dispatcher as the host does, through IPCMEventListDispatcher, on a simulated relay.
	/// One class, so that the tests run one after another on the Windows Forms timer's thread.
	/// </summary>
	public class EventDispatcherTests : IDisposable
	{
		/// <summary>
		/// A fresh Guid folder per instance; xUnit creates one instance per test, so no two tests
		/// share a log, a node or a dispatcher.
		/// </summary>
		private string						folder		= Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private string						logPath;
		private PCMNavigatorStructureObject	node;
		private IPCMEventListDispatcher		dispatcher	= new EventDispatcher();

		public EventDispatcherTests()
		{
			Directory.CreateDirectory(folder);
			logPath = Path.Combine(folder, "events.log");
			// The first event line is traced in a test below: code 7, E1, date 2026-12-1 and time
			// 8:5:3.250 become "7/E1" at 08:05:03.250.
			File.WriteAllText(logPath, "# event log\n7\tE1\t2026-12-1\t8:5:3.250\n7\tE2\t2026-12-1\t9:15:0.500\n");
			node = new PCMNavigatorStructureObject
			{
				PCMObjectType	= new PCMObjectType("SIM relay"),
				Caption			= "Test relay",
				Dso				= new PCMDso(Guid.NewGuid().ToString()),
				Kernel			= new PCMKernel(folder, null),
				Relay			= new SimulatedRelay("SIM relay", logPath)
			};
		}

		public void Dispose()
		{
			// Stopping first ends the relay session before the folder holding the log is deleted.
			dispatcher.StopEventListHandling(node);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void CreateEventFileWritesAnEventDescriptionsDocument()
		{
			string path = Path.Combine(folder, "new.xml");
			EventDispatcher.CreateEventFile(path, "");

			XmlDocument document = new XmlDocument();
			document.Load(path);
			Assert.Equal("EventDescriptions", document.DocumentElement.Name);
		}

		[Fact]
		public void InitIsTrueForAnOnlineRelayAndFalseForAnOfflineOne()
		{
			int capabilities;
			Assert.True(dispatcher.InitEventListHandling(node, out capabilities));
			// The test pins the capability value that the dispatcher reports for this relay type.
			Assert.Equal(5, capabilities);

			node.Relay.Online = false;
			Assert.False(dispatcher.InitEventListHandling(node, out capabilities));
		}

		[Fact]
		public void GetAllEventsGivesEachLogLineOnceAndDefaultsForMissingFields()
		{
			// E3 has only two fields, so the expected default timestamp and default signal Guid
			// come from this line.
			File.AppendAllText(logPath, "7\tE3\n7\tE5\t2026-12-1\t9:15:0.500\n");
			Init();

			PCMEventListEntry[] events = ReadAll();
			Assert.Equal(new[] { "7/E1", "7/E2", "7/E3", "7/E5" }, events.Select(e => e.SignalName));
			Assert.Equal(new DateTime(2026, 12, 1, 8, 5, 3, 250), events[0].Timestamp);
			Assert.Equal(new DateTime(1969, 1, 1, 1, 1, 1, 1), events[2].Timestamp);
			Assert.Equal(new Guid("11111111111111111111111111111111"), events[2].SignalGuid);
			Assert.Equal(new Guid("7E511111111111111111111111111111"), events[3].SignalGuid);

			// A second full read expects nothing, so each logged line is handed out only once.
			Assert.Empty(ReadAll());
		}

		[Fact]
		public void GetAllEventsFailsWhenTheLogFlagIsNeitherZeroNor128()
		{
			Init();
			// Set after Init, so only the read sees the flag value that is neither 0 nor 128.
			node.Relay[SimulatedRelay.EVENT_LOG_FLAG] = "64";

			PCMEventListEntry[] events;
			bool more;
			Assert.False(dispatcher.GetAllEventsFromIED(node, out events, out more));
			Assert.Null(events);
		}

		[Fact]
		public void EventsAfterStartTimeAreTheLinesAppendedSinceTheLastRead()
		{
			Init();
			ReadAll();
			// E4 is the only line added after the full read, so it should be the only line the
			// time-based read returns.
			File.AppendAllText(logPath, "7\tE4\t2026-12-1\t10:0:0.000\n");

			Assert.Equal("7/E4", Assert.Single(ReadAfter()).SignalName);
		}

		/// <summary>
		/// A time-based read that finds the relay offline, through either of its two forms, leaves
		/// polling running.
		/// </summary>
		[Theory]
		[InlineData(null)]
		[InlineData("interface")]
		[InlineData("class")]
		public void PollingSignalsAnAppendedLineThatTheNextReadHandsBack(string failedReadFirst)
		{
			Init();
			ReadAll();
			if (failedReadFirst != null)
			{
				PCMEventListEntry[] none;
				bool more;
				// The relay goes offline just for this one read so that it fails, and is brought
				// back so the poll can reach the relay again.
				node.Relay.Online = false;
				Assert.False(failedReadFirst == "interface"
					? dispatcher.GetEventsAfterStartTimeFromIED(node, DateTime.Now, out none, out more)
					: ((EventDispatcher)dispatcher).GetEventsAfterStartTimeFromIED(node, PCMEventType.Trigger, DateTime.Now, out none, out more));
				node.Relay.Online = true;
			}
			ManualResetEvent signalled = new ManualResetEvent(false);
			dispatcher.OnNewIEDEventsAvailable += e => signalled.Set();
			// The poll timer is private and would otherwise wait 2 minutes between ticks;
			// reflection shortens it to 500 ms.
			System.Windows.Forms.Timer timer = (System.Windows.Forms.Timer)typeof(EventDispatcher)
				.GetField("timerPollInterval", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dispatcher);
			timer.Interval = 500;
			File.AppendAllText(logPath, "7\tE4\t2026-12-1\t10:0:0.000\n");

			// A Windows Forms timer ticks only while messages are pumped, so the loop pumps them
			// until the signal arrives or 20 seconds pass.
			for (DateTime end = DateTime.Now.AddSeconds(20); !signalled.WaitOne(10) && DateTime.Now < end; )
				Application.DoEvents();

			// Checked again after the loop, because the loop can also end at the deadline without
			// a signal.
			Assert.True(signalled.WaitOne(0));
			Assert.Equal("7/E4", Assert.Single(ReadAfter()).SignalName);
		}

		[Fact]
		public void StopEndsTheRelaySession()
		{
			Init();
			Assert.True(node.Relay.Connected);

			Assert.True(dispatcher.StopEventListHandling(node));
			Assert.False(node.Relay.Connected);
		}

		/// <summary>
		/// With no user management the language is EN; Finnish has no folder of its own, so its
		/// texts come from EN/IEC at the end of the fallback order.
		/// </summary>
		[Theory]
		[InlineData(null)]
		[InlineData("fi-FI")]
		public void EventCodesGetTheTextsOfTheDescriptionFile(string culture)
		{
			if (culture != null)
				node.Kernel = new PCMKernel(folder, new PCMUserManagement(new CultureInfo(culture)));
			// Replaces the whole log: code 1/E2 has texts in the description file, while 7/E1 has
			// none and keeps its raw name.
			File.WriteAllText(logPath, "1\tE2\t2026-12-1\t8:5:3.250\n7\tE1\t2026-12-1\t8:5:4.000\n");
			Init();

			PCMEventListEntry[] events = ReadAll();
			Assert.Equal("Overcurrent stage I>", events[0].SignalName);
			Assert.Equal("Operated", events[0].StatusText);
			Assert.Equal("Trip command to the circuit breaker", events[0].CustomInfoText);
			Assert.Equal("7/E1", events[1].SignalName);
		}

		[Fact]
		public void DescriptionsLoadAgainAfterCleaning()
		{
			// The description files are looked up under Events beside the assembly that defines
			// PCMObjectType, the folder used as the ConPack root.
			string events		= Path.Combine(Path.GetDirectoryName(typeof(PCMObjectType).Assembly.Location), "Events");
			string xmlPath		= Path.Combine(events, "SIMEventMonitoring.xml");
			string resPath		= Path.Combine(events, "Language support", "EN", "IEC", "SIMEventMonitoring.resources");
			XMLHandling handling	= new XMLHandling();
			handling.InitXMLHandling(xmlPath, resPath);
			handling.CleanXMLHandling();
			// Loading again after cleaning must still give texts, as the following lookup checks.
			handling.InitXMLHandling(xmlPath, resPath);

			PCMEventListEntry entry = new PCMEventListEntry();
			Assert.True(handling.GetEventTexts(ref entry, "1/E2"));
			Assert.Equal("Overcurrent stage I>", entry.SignalName);
		}

		private void Init()
		{
			int capabilities;
			Assert.True(dispatcher.InitEventListHandling(node, out capabilities));
		}

		private PCMEventListEntry[] ReadAll()
		{
			PCMEventListEntry[] events;
			bool more;
			Assert.True(dispatcher.GetAllEventsFromIED(node, out events, out more));
			return events;
		}

		private PCMEventListEntry[] ReadAfter()
		{
			PCMEventListEntry[] events;
			bool more;
			Assert.True(dispatcher.GetEventsAfterStartTimeFromIED(node, DateTime.Now, out events, out more));
			return events;
		}
	}
}
