// Example host: plays the IED manager host's part for the event list dispatcher plug-in, on a
// simulated relay whose event log is the text file given on the command line.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using DRAVEVIO.FI.EventDispatcher;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;

namespace ExampleHost
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: ExampleHost.exe <event log file> [--watch]");
				return 1;
			}
			bool watch = args.Length > 1 && args[1] == "--watch";

			// The relay type "SIM relay" is the one that Events/SIMEventMonitoring.xml describes.
			PCMNavigatorStructureObject node = new PCMNavigatorStructureObject
			{
				PCMObjectType	= new PCMObjectType("SIM relay"),
				Caption			= "Example relay",
				Dso				= new PCMDso(Guid.NewGuid().ToString()),
				Kernel			= new PCMKernel(Path.Combine(Path.GetTempPath(), "EventDispatcherExample"), null),
				Relay			= new SimulatedRelay("SIM relay", Path.GetFullPath(args[0]))
			};

			IPCMEventListDispatcher dispatcher = new EventDispatcher();
			int capabilities;
			bool initialised = dispatcher.InitEventListHandling(node, out capabilities);
			Console.WriteLine("InitEventListHandling: {0}, capabilities {1}", initialised, capabilities);

			PCMEventListEntry[] events;
			bool more;
			if (dispatcher.GetAllEventsFromIED(node, out events, out more))
				Print("All events", events);

			if (watch)
			{
				ManualResetEvent notified = new ManualResetEvent(false);
				dispatcher.OnNewIEDEventsAvailable += e =>
				{
					Console.WriteLine("New events signalled at {0:HH:mm:ss}", e.Time);
					notified.Set();
				};
				// The Windows Forms message loop, run by hand until the first notification: the poll
				// timer ticks every 2 minutes.
				Console.WriteLine("Watching; the relay is polled every 2 minutes.");
				while (!notified.WaitOne(50))
					Application.DoEvents();

				if (dispatcher.GetEventsAfterStartTimeFromIED(node, DateTime.Now, out events, out more))
					Print("New events", events);
			}

			dispatcher.StopEventListHandling(node);
			((IDisposable)dispatcher).Dispose();
			return 0;
		}

		private static void Print(string title, PCMEventListEntry[] events)
		{
			Console.WriteLine("{0}: {1}", title, events.Length);
			foreach (PCMEventListEntry entry in events)
				Console.WriteLine("  {0:yyyy-MM-dd HH:mm:ss.fff}  {1}  {2}  {3}", entry.Timestamp, entry.SignalName, entry.StatusText, entry.CustomInfoText);
		}
	}
}
