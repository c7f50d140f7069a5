// Stand-in for the IED manager host's communication wrapper (DRAVEVIO.PCM.Communication), which runs
// SPA jobs against a relay. Here a session binds to the simulated relay that the node carries, and each
// job runs on a pool thread and ends through the handler properties: the ready handler on success, the
// status handler with Failed otherwise (no relay bound, relay offline, or an address it lacks).
using System;
using System.Threading;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.Communication
{
	public class PCMCommunicationWrapper
	{
		private SimulatedRelay	relay;

		public PCMParameterJobReadyEvent	PCMParameterJobReadyEventHandler	{ get; set; }
		public PCMParameterJobStatusEvent	PCMParameterJobStatusEventHandler	{ get; set; }
		public PCMFileJobReadyEvent			PCMFileJobReadyEventHandler			{ get; set; }
		public PCMFileJobStatusEvent		PCMFileJobStatusEventHandler		{ get; set; }

		public int RetryCount	{ get; set; }
		public int RetryDelay	{ get; set; }

		/// <summary>
		/// Binds the wrapper to the relay of the node; address, client and password are not needed for it.
		/// </summary>
		public void BeginSession(IPCMNavigatorStructureObject nso, string address, string client, string password)
		{
			PCMNavigatorStructureObject node	= nso as PCMNavigatorStructureObject;
			relay								= node == null ? null : node.Relay;
			if (relay != null)
				relay.Connected = true;
		}

		public void EndSession()
		{
			if (relay != null)
				relay.Connected = false;
			relay = null;
		}

		public void StartParameterReadJob(PCMParameterDescription[] descriptions, ParameterJobControl control)
		{
			RunParameterJob(descriptions, delegate(SimulatedRelay target, PCMParameterDescription description)
			{
				description.Value = target[description.Address];
				return description.Value != null;
			});
		}

		public void StartParameterWriteJob(PCMParameterDescription[] descriptions, ParameterJobControl control)
		{
			RunParameterJob(descriptions, delegate(SimulatedRelay target, PCMParameterDescription description)
			{
				target.WriteParameter(description.Address, Convert.ToString(description.Value));
				return true;
			});
		}

		public void StartFileReadJob(PCMFileDescription description, int startOffset)
		{
			SimulatedRelay target = relay;
			ThreadPool.QueueUserWorkItem(delegate
			{
				if (target != null && target.Online && (description.Bytes = target.ReadFile(description.Name)) != null)
					PCMFileJobReadyEventHandler(FileJobStatus.Ready, description);
				else
					PCMFileJobStatusEventHandler(FileJobStatus.Failed);
			});
		}

		private void RunParameterJob(PCMParameterDescription[] descriptions, Func<SimulatedRelay, PCMParameterDescription, bool> access)
		{
			SimulatedRelay target = relay;
			ThreadPool.QueueUserWorkItem(delegate
			{
				bool ok = target != null && target.Online;
				for (int i = 0; ok && i < descriptions.Length; i++)
					ok = access(target, descriptions[i]);

				if (ok)
					PCMParameterJobReadyEventHandler(ParameterJobStatus.Ready, descriptions);
				else
					PCMParameterJobStatusEventHandler(ParameterJobStatus.Failed, descriptions, 0, descriptions.Length);
			});
		}
	}
}
