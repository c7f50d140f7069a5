// Stand-in for the IED manager host's event monitoring interfaces
// (DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces): the contract that the host calls an event
// list dispatcher plug-in through, and the event entries that it shows.
using System;

using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces
{
	public enum PCMEventType
	{
		Trigger
	}

	public enum PCMEventStatus
	{
		Started,
		DataFlag
	}

	/// <summary>
	/// One event of the relay's list. Only the members that the plug-in and the host read are kept.
	/// </summary>
	public struct PCMEventListEntry
	{
		public PCMEventListEntry(PCMEventType eventType, PCMEventStatus eventStatus, DateTime timestamp, Guid dsoGuid, Guid signalGuid, string signalName, object value, string statusText, string customInfoText)
		{
			Timestamp		= timestamp;
			SignalGuid		= signalGuid;
			SignalName		= signalName;
			StatusText		= statusText;
			CustomInfoText	= customInfoText;
		}

		public DateTime	Timestamp		{ get; }
		public Guid		SignalGuid		{ get; }
		public string	SignalName		{ get; set; }
		public string	StatusText		{ get; set; }
		public string	CustomInfoText	{ get; set; }
	}

	public class NewIEDEventsAvailableEventArgs : EventArgs
	{
		public NewIEDEventsAvailableEventArgs(IPCMNavigatorStructureObject nso, DateTime time)
		{
			Time = time;
		}

		public DateTime Time { get; }
	}

	public delegate void NewIEDEventsAvailableHandler(NewIEDEventsAvailableEventArgs e);

	/// <summary>
	/// What the host calls an event list dispatcher through.
	/// </summary>
	public interface IPCMEventListDispatcher
	{
		bool InitEventListHandling(IPCMNavigatorStructureObject nso, out int eventHandlingCapabilities);
		bool GetAllEventsFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry[] events, out bool moreEventsAvailable);
		bool GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable);
		bool GetSingleEventFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry eventEntry, out bool moreEventsAvailable);
		bool ClearIEDEventBuffers(IPCMNavigatorStructureObject nso);
		bool StopEventListHandling(IPCMNavigatorStructureObject nso);

		event NewIEDEventsAvailableHandler OnNewIEDEventsAvailable;
	}
}
