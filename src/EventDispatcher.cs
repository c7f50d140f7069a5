/*
 * Reads a device's event log over a communication session, turns it into event entries, drops
 * entries already handed out, and attaches description texts. InitEventListHandling must run
 * first: it builds the session wrapper, the two wait handles, the node reference and the
 * description file paths, then probes the device, which starts the two-minute poll timer when the
 * device answers. Every public read and every background pass calls ReadEventLog (flag read and
 * write, ready-flag polling, binary file read, SaveBinaryEventLogFile), then filters duplicates
 * through alreadySentEvents and maps texts with MapEventCodesToDescriptions. Timer ticks run
 * Reader on its own thread, which stores its result in latestEvents, sets periodicUpdate and
 * raises OnNewIEDEventsAvailable. Device replies arrive through four callbacks that store job
 * status and data in volatile fields and set the wait handle the requesting method blocks on.
 */
using System;
using System.Collections;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Text;
using System.Threading;

using System.Windows.Forms;
using System.IO;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.MonitoringInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.FI.EventDispatcher
{
	/// <summary>
	/// General implementation of an 'IPCMEventListDispatcher'
	/// </summary>
	public class EventDispatcher : IPCMEventListDispatcher , IDisposable
	{

		#region Critical sections to ThreadSafe operations

		public delegate void ReadingDoneHandler(bool newEvents);

		/// <summary>
		/// Set by StartReading on each timer tick that has subscribers; the public readers join it
		/// before touching the device, and StopEventListHandling aborts it.
		/// </summary>
		public System.Threading.Thread	ReaderThread;

		#endregion

		#region Private Decl's

		/// <summary>
		/// Folder and file name parts combined with the installation root in InitEventListHandling
		/// to locate the description XML and the language resource file; both file names get the
		/// first three letters of the node's object type name as a prefix.
		/// </summary>
		private static string				EVENT_DESC_PATH			= "Events";
		private static string				LANGUAGE_FILES_PATH		= "Language support";
		private static string				EVENT_FILE_NAME			= "EventMonitoring.xml";
		private static string				RESOURCE_FILE_NAME		= "EventMonitoring.resources";
		/// <summary>
		/// Name of the text file that SaveBinaryEventLogFile rewrites with the raw log text on each
		/// parse, under the PCM data location.
		/// </summary>
		private const string				FILE_NAME				= "tempEvent.log";
		/// <summary>
		/// Source of the user-facing message texts, loaded from resources embedded in this
		/// assembly; the constructor reads two of them once.
		/// </summary>
		private static ResourceManager		resourceManager			= new ResourceManager("EventDispatcher.Dyn_EventDispatcher", Assembly.GetExecutingAssembly());

		/// <summary>
		/// Message texts read once in the constructor and passed to the exceptions built after a
		/// timed-out or failed job.
		/// </summary>
		private string                      timeOut = "";
		private string                      communicationFailed = "";
		/// <summary>
		/// 0 until a session has been begun, then 1; the read and write helpers begin a session
		/// only while it is below 1, and StopEventListHandling sets it back to 0.
		/// </summary>
		private int							iCommStatus = 0;
		/// <summary>
		/// Keys of every entry already returned or reported, formed from the signal Guid text and
		/// the timestamp ticks; keys are only ever added, so each event passes the filter once per
		/// instance, whichever reader sees it first.
		/// </summary>
		private Hashtable					alreadySentEvents		= new Hashtable();
		/// <summary>
		/// Number of upcoming GetEventsAfterStartTimeFromIED calls that answer from latestEvents
		/// without reading the device; Reader sets it to 2 when it finds new entries and each call
		/// decrements it, so it can drop below zero, which still means read the device.
		/// </summary>
		private int							periodicUpdate			= 0;
		/// <summary>
		/// Paths of the description XML and the language resource file, set in
		/// InitEventListHandling and handed to XMLHandling on each mapping pass.
		/// </summary>
		private string						XMLPath					= "";
		private string						ResPath					= "";
		
		private PCMCommunicationWrapper		communicationWrapper;
		/// <summary>
		/// Result slots written by the communication callbacks and read by the method waiting on
		/// the matching handle; volatile so the waiting thread sees the values stored before the
		/// handle was set.
		/// </summary>
		private volatile PCMParameterDescription[]			jobDesc;
		private volatile ParameterJobStatus	jobStatus;
		private volatile FileJobStatus		fileJobStatus;
		private volatile PCMFileDescription	fileJobDesc;

		private IPCMNavigatorStructureObject		refNso;
		/// <summary>
		/// Manual-reset handles: each job method resets its handle before starting a job, a
		/// callback sets it on completion or failure, and the job method blocks on it with a
		/// timeout.
		/// </summary>
		private System.Threading.ManualResetEvent	parameterEvent;
		private System.Threading.ManualResetEvent	fileEvent;

		/// <summary>
		/// Windows Forms timer, so Tick is raised through the message loop of the thread that
		/// created this instance; each tick may start a background pass.
		/// </summary>
		private System.Windows.Forms.Timer			timerPollInterval;
		/// <summary>
		/// Mapped entries of the latest read done by Reader, by GetEventsAfterStartTimeFromIED or
		/// by the explicit GetAllEventsFromIED; handed out again while periodicUpdate is above
		/// zero.
		/// </summary>
		private PCMEventListEntry[]					latestEvents;

		#endregion
		
		/// <summary>
		/// Creates the poll timer disabled with a 120000 ms (two minute) interval; it is first
		/// enabled when IsDeviceOnline gets an answer.
		/// </summary>
		public EventDispatcher()
		{
			timerPollInterval = new System.Windows.Forms.Timer();
			timerPollInterval.Interval = 120000;
			timerPollInterval.Tick += new EventHandler(timerPollInterval_Tick);
			this.timerPollInterval.Enabled = false;

			timeOut = resourceManager.GetString("timeout");
			communicationFailed = resourceManager.GetString("communicationFailed");
		}

		/// <param name="nso">The nso that needs the event information</param>
		/// <param name="events">The events</param>
		/// <param name="moreEventsAvailable">True if there are more events available</param>
		/// <returns>True on success</returns>
		public bool GetAllEventsFromIED(IPCMNavigatorStructureObject nso, PCMEventType eventType, out PCMEventListEntry[] events, out bool moreEventsAvailable)
		{
			// Reads the whole log and returns only the entries not handed out before; unlike the
			// explicit interface version it leaves latestEvents unchanged.
			PCMEventListEntry[]		shortEventLog;
			ArrayList				longLogEvents	= new ArrayList();
			bool logRead							= false;
			
			// Waits for a running background pass, since both would use the same session, wait
			// handles and job fields.
			if ((ReaderThread != null) && ReaderThread.IsAlive)
				ReaderThread.Join();
			logRead = ReadEventLog(out shortEventLog);

			// ReadEventLog can return true with a null array when the ready flag never came up
			// while the device stayed online, so both are checked.
			if ( shortEventLog == null || !logRead)
			{ 
				events = null;

				moreEventsAvailable = false;
				return false;
			}
			
			foreach (PCMEventListEntry evt in shortEventLog)
			{
				// The duplicate key is the signal Guid text joined to the timestamp's ticks, so
				// only entries with the same code at the same instant count as one event.
				if ( !alreadySentEvents.Contains(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString()) )
				{
					longLogEvents.Add(evt);
					this.alreadySentEvents.Add(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString() , true);
				}
			}

			// Copies the kept entries into an array in log order; when every entry was seen before
			// the array is empty and the call still succeeds.
			PCMEventListEntry[] tempEvents		= new PCMEventListEntry[longLogEvents.Count];
			for (int i=0; i < tempEvents.Length; i++)
			{
				tempEvents[i]		= (PCMEventListEntry) longLogEvents[i];
			}

			// The mapped array keeps the length and order of tempEvents; entries whose texts
			// cannot be found are still included.
			MapEventCodesToDescriptions(tempEvents, out events);

			moreEventsAvailable = false;
			return true;
		}

		/// <param name="nso">The nso that needs the event information</param>
		/// <param name="eventHandlingCapabilities">A bitwise OR'ed combination of The enums</param>
		/// <returns>True if initialization was successful</returns>
		public bool InitEventListHandling(IPCMNavigatorStructureObject nso, out int eventHandlingCapabilities) 
		{
			// Builds a fresh wrapper and wires the four callbacks; the other reads depend on this
			// method having run, because they use the wrapper, the wait handles and refNso set
			// here.
			this.communicationWrapper = new PCMCommunicationWrapper();

			this.communicationWrapper.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(ParameterJobReadyEvent);
			this.communicationWrapper.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(ParameterStatusEvent);

			this.communicationWrapper.PCMFileJobReadyEventHandler = new PCMFileJobReadyEvent(FileJobReadyEvent);
			this.communicationWrapper.PCMFileJobStatusEventHandler = new PCMFileJobStatusEvent(FileStatusEvent);

			// A new wrapper has no session yet, so the flag is cleared to make the first job begin
			// one.
			iCommStatus = 0;

			parameterEvent	= new System.Threading.ManualResetEvent(false);
			fileEvent		= new System.Threading.ManualResetEvent(false);

			refNso				= nso;
			string shortRelayName = "";
			try
			{
				// Takes the first three characters of the object type name as the file name
				// prefix; a shorter or missing name throws here, which leaves the prefix empty.
				shortRelayName = nso.PCMObjectType.Name.Substring(0, 3);
			}
			catch{}
			try
			{
				if (nso != null)
				{
					// Description XML path: <root>\Events\<prefix>EventMonitoring.xml.
					this.XMLPath= Path.Combine(Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), shortRelayName + EVENT_FILE_NAME);
					// The resource file is looked up as language/standard, then language/IEC, then
					// EN/standard, and finally EN/IEC, which is kept even if it is missing too.
					// Example with culture "fi-FI": <root>\Events\Language
					// support\fi\IEC\<prefix>EventMonitoring.resources.
					this.ResPath= Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), this.GetLanguage()), this.GetStandard()), shortRelayName + RESOURCE_FILE_NAME);
					if (!File.Exists(this.ResPath))
					{
						this.ResPath= Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), this.GetLanguage()), "IEC"), shortRelayName + RESOURCE_FILE_NAME);
						if(!File.Exists(this.ResPath))
							this.ResPath= Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), "EN"), this.GetStandard()), shortRelayName + RESOURCE_FILE_NAME);
						if(!File.Exists(this.ResPath))
							this.ResPath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.GetConPackRootDirectory(nso), EVENT_DESC_PATH), LANGUAGE_FILES_PATH), "EN"), "IEC"), shortRelayName + RESOURCE_FILE_NAME);
					}
				}
			}
			catch(Exception e)
			{
				throw new PCMToolException(e);
			}

			eventHandlingCapabilities = 5;
			// The probe also starts or stops the poll timer; when the device does not answer, an
			// information message is posted and false is returned, though the wrapper and paths
			// stay set.
			if (! this.IsDeviceOnline(nso))
			{ 
				new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.Information, "", nso.Caption);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns the entries not handed out before, reading the device only when no cached answer
		/// is due. Example: after Reader found new entries and set periodicUpdate to 2, the next
		/// two calls return latestEvents and bring it to 0; the third reads the device, replaces
		/// latestEvents and leaves periodicUpdate at -1, so later calls keep reading. The poll
		/// timer is switched back on before the method returns or throws.
		/// </summary>
		public bool GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, PCMEventType eventType, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable) 
		{
			ArrayList				longLogEvents	= new ArrayList();
			PCMEventListEntry[]		shortEventLog;

			try
			{
				if (periodicUpdate > 0 && this.latestEvents != null)
					periodicUpdate--;
				else
				{
					// Stopped so no tick starts a background pass while this read runs.
					this.timerPollInterval.Enabled = false;
					// A background pass in progress, also one waiting for a device reply, is awaited,
					// because both reads share the session, its wait handles and job state.
					if ((ReaderThread != null) && ReaderThread.IsAlive)
						ReaderThread.Join();
			
					bool logRead = false;
					logRead = ReadEventLog(out shortEventLog);

					if (shortEventLog == null || !logRead)
					{ 
						events = null;
						moreEventsAvailable = false;
						this.timerPollInterval.Enabled = true;
						return false;
					}
		
					foreach (PCMEventListEntry evt in shortEventLog)
					{
						if (!alreadySentEvents.Contains(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString()))
						{
							longLogEvents.Add(evt);
							this.alreadySentEvents.Add(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString() , true);
						}
					}

					PCMEventListEntry[] tempEvents	= new PCMEventListEntry[longLogEvents.Count];

					for (int i=0;i < tempEvents.Length;i++)
					{
						tempEvents[i]				= (PCMEventListEntry) longLogEvents[i];
					}
					
					// The result replaces latestEvents, so a later cached answer gives this set
					// unless Reader replaces it first.
					MapEventCodesToDescriptions(tempEvents, out this.latestEvents);
					periodicUpdate--;
				}
				events				= latestEvents;
			}
			catch(Exception e)
			{
				// Any failure clears the cache countdown so the next call reads the device, and
				// the error is rethrown with a localized prefix.
				this.periodicUpdate	= 0;
				this.timerPollInterval.Enabled = true;
				throw new PCMToolException(resourceManager.GetString("errorGettingEventsAfterTime") + " " + e.Message, Category.Error);
			}
			
			// Lets a suspended background reader go on once this read is done.
			if ((ReaderThread != null) && ReaderThread.ThreadState == ThreadState.Suspended)
				ReaderThread.Resume();

			moreEventsAvailable = false;
			this.timerPollInterval.Enabled = true;
			return true;
		}

		/// <summary>
		/// Same flow and cache countdown as the public overload, but it does not resume a suspended
		/// reader thread.
		/// </summary>
		bool IPCMEventListDispatcher.GetEventsAfterStartTimeFromIED(IPCMNavigatorStructureObject nso, DateTime afterTime, out PCMEventListEntry[] events, out bool moreEventsAvailable) 
		{
			ArrayList				longLogEvents	= new ArrayList();
			PCMEventListEntry[]		shortEventLog;

			try
			{
				if (periodicUpdate > 0 && this.latestEvents != null)
					periodicUpdate--;
				else
				{
					this.timerPollInterval.Enabled = false;
					// As in the other variant, a background pass in progress is awaited before the
					// device is read.
					if ( (ReaderThread != null) && ReaderThread.IsAlive ) 
						ReaderThread.Join();

					bool logRead = false;

					logRead = ReadEventLog(out shortEventLog);

					if (shortEventLog == null || !logRead)
					{ 
						events = null;
						moreEventsAvailable = false;
						this.timerPollInterval.Enabled = true;
						return false;
					}

					foreach(PCMEventListEntry evt in shortEventLog)
					{
						if(!alreadySentEvents.Contains(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString()))
						{
							longLogEvents.Add(evt);
							this.alreadySentEvents.Add(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString(), true);
						}
					}

					PCMEventListEntry[] tempEvents = new PCMEventListEntry[longLogEvents.Count];
					for (int i=0; i < tempEvents.Length;i++)
					{
						tempEvents[i]= (PCMEventListEntry) longLogEvents[i];
					}
					MapEventCodesToDescriptions(tempEvents, out this.latestEvents);
					periodicUpdate--;
				}
				events = this.latestEvents;
			}
			catch(Exception e)
			{
				this.periodicUpdate = 0;
				this.timerPollInterval.Enabled = true;
				throw new PCMToolException(resourceManager.GetString("errorGettingEventsAfterTime") + " " + e.Message, Category.Error);
			}
			
			moreEventsAvailable = false;
			this.timerPollInterval.Enabled = true;
			return true;
		}
		/// <param name="nso">The nso that needs the event information</param>
		/// <returns>True on success</returns>
		public bool ClearIEDEventBuffers(IPCMNavigatorStructureObject nso) 
		{
			// Returns false without contacting the device.
			return false;	}

		/// <param name="nso">The nso that needs the event information</param>
		/// <param name="eventEntry">The event obtained</param>
		/// <returns>True on success</returns>
		public bool GetSingleEventFromIED(IPCMNavigatorStructureObject nso, PCMEventType eventType, out PCMEventListEntry eventEntry, out bool moreEventsAvailable) 
		{
			// Fills the out entry with a fixed entry for this node and returns false, without
			// contacting the device.
			eventEntry = new PCMEventListEntry(PCMEventType.Trigger, PCMEventStatus.Started, DateTime.Now, new Guid(nso.Dso.GuidValue), new Guid("11111111111111111111111111111111"), "TestEvent 1", 42, "Test Status 1", "Test Info 1"); 
			moreEventsAvailable = false;
			return false;			
		}

		/// <param name="nso">The nso that needs the event information</param>
		/// <returns>True on success</returns>
		public bool StopEventListHandling(IPCMNavigatorStructureObject nso) 
		{
			// Tears down in this order: no more ticks, session flag cleared, session ended,
			// wrapper dropped, reader aborted. Any exception is swallowed and true is still
			// returned, so a failure midway skips the later steps. InitEventListHandling must run
			// again before another read, because the wrapper is gone.
			try
			{
				this.timerPollInterval.Enabled = false;
				iCommStatus = 0;
				this.communicationWrapper.EndSession();
				this.communicationWrapper = null;
				if(ReaderThread != null)
				{
					ReaderThread.Abort();
				}
			}
			catch {}
			return true;
		}

		/// <summary>
		/// Raised from the background reader thread when a periodic pass finds entries not handed
		/// out before; ticks start passes only while this event has subscribers.
		/// </summary>
		public event NewIEDEventsAvailableHandler OnNewIEDEventsAvailable;

		/// <summary>
		/// Event that is launched when there is an IED Parameter job ready
		/// </summary>
		/// <param name="nso">The nso that needs the event information</param>
		/// <param name="SPAAddress">The address</param>
		/// <param name="SPAValue">A out variable with the read value</param>
		private void ReadIEDParameters(IPCMNavigatorStructureObject nso, string[] SPAAddress, out string[] SPAValue)
		{
			// One result slot per address; a slot stays null when the job times out or fails.
			SPAValue = new string[SPAAddress.Length];

			PCMParameterDescription[] jobDesc = new PCMParameterDescription[SPAAddress.Length];
			#region additional info needed

			//additional info needed to initialize the communication handling
			string password				= "XXX"; // default password

			#endregion

			// Begins the session lazily on the first job after InitEventListHandling or
			// StopEventListHandling.
			if (this.iCommStatus < 1)
			{
				communicationWrapper.BeginSession(nso, "127.0.0.1", "EventDispatcher", "xx");
				this.iCommStatus = 1;
			}

			bool isDialup							= false;
			try
			{
				isDialup							= this.IsParentVLDialup(nso);
			}
			catch
			{}

			#region this creates the communication and reads from IED
				
			if (password.Length != 0)
			{
				for (int i = 0; i < SPAAddress.Length; i++)
				{
					jobDesc[i] = new PCMParameterDescription(SPAAddress[i]);
				}

				// Reset before the job starts so a signal left from an earlier job cannot end this
				// wait early.
				parameterEvent.Reset();

				// Retry settings apply to this job only and are set back to 1 and 1 after the
				// wait; dial-up nodes get 9 retries 10 s apart and a 90 s wait instead of 5
				// retries 2 s apart and a 10 s wait.
				communicationWrapper.RetryCount		= 5;
				communicationWrapper.RetryDelay		= 2000;
				if(isDialup)
				{
					communicationWrapper.RetryCount = 9;
					communicationWrapper.RetryDelay = 10000;
				}
				
				// Starts parameter reading
				communicationWrapper.StartParameterReadJob(jobDesc, ParameterJobControl.ReadSingle);
				
				//Waiting for the parameter job to be finished.

				bool result = false;
				if(isDialup)
					result					= parameterEvent.WaitOne(90000, false);
				else
					result					= parameterEvent.WaitOne(10000, false);
				
				communicationWrapper.RetryCount						= 1;
				communicationWrapper.RetryDelay						= 1;

				// False when no callback set the handle within the wait.
				if (result)
				{
					switch (jobStatus)
					{
						case (ParameterJobStatus.Failed):
						{ 
							// Failed
							new PCMToolException(communicationFailed);									   // FAILED
							break;
						}
						case (ParameterJobStatus.Ready):
						{
							for (int i = 0; i < SPAValue.Length; i++)
								SPAValue[i]  = this.jobDesc[i].Value.ToString().Trim();
							break;																	   // OK
						}
						default:
						{ 
							// Unexpected status 
							new PCMToolException(communicationFailed); // FAILED
							break;
						}
					}	// switch
				}
				else
				{
					new PCMToolException(timeOut);											   // FAILED
				}
			}
			#endregion
		}

		/// <summary>
		/// This function reads the contents of a file from IED
		/// </summary>
		/// <param name="nso">The nso that needs the event information</param>
		/// <param name="SPAAddress"></param>
		/// <param name="SPAValue"></param>
		/// <param name="fType"></param>
		/// <param name="fName"></param>
		/// <returns></returns>
		private void ReadFileFromIED(IPCMNavigatorStructureObject nso, string[] SPAAddress, out string[] SPAValue, FileType fType, string fName)
		{
			// A single slot: for a binary file it receives the whole file as one string.
			SPAValue = new string[1];
			#region additional info needed

			//additional info needed to initialize the communication handling
			string password			= "XXX"; // default password

			#endregion

			if (this.iCommStatus < 1)
			{
				communicationWrapper.BeginSession(nso, "127.0.0.1", "EventDispatcher", "xx");
				this.iCommStatus = 1;
			}

			#region this creates the communication and reads from IED
			PCMFileDescription fileDescription = new PCMFileDescription(fType, fName);
			// Reset before the job starts so an earlier signal cannot end this wait early.
			this.fileEvent.Reset();

			bool isDialup							= false;
			try
			{
				isDialup							= this.IsParentVLDialup(nso);
			}
			catch
			{}

			// File jobs get 20 retries 3 s apart and a 60 s wait, or for dial-up nodes 9 retries
			// 10 s apart and a 90 s wait; both settings go back to 1 after the wait.
			communicationWrapper.RetryCount			= 20;
			communicationWrapper.RetryDelay			= 3000;
			if(isDialup)
			{
				communicationWrapper.RetryCount		= 9;
				communicationWrapper.RetryDelay		= 10000;
			}

			//Reads from IED
			communicationWrapper.StartFileReadJob(fileDescription, 0);

			//and wait for IED response or maximum timeout.
			bool result = false;
			if(isDialup)
				result								= fileEvent.WaitOne(90000, false);
			else
				result								= fileEvent.WaitOne(60000, false);

			communicationWrapper.RetryCount			= 1;
			communicationWrapper.RetryDelay			= 1;

			if(result)
			{
				switch(this.fileJobStatus)
				{
					case(FileJobStatus.Failed):
					{
						// Failed
						new PCMToolException(communicationFailed); //FAILED
						break;
					}
					case(FileJobStatus.Ready):
					{
						try
						{
							// A binary file's bytes are decoded as ASCII, one character per byte,
							// with bytes above 0x7F becoming '?'; other file types are written to
							// disk and SPAValue[0] stays null.
							if(fType == FileType.BinaryFile)
							{
								ASCIIEncoding ascii	= new ASCIIEncoding();
								string strFromIED	= new string(ascii.GetChars(fileJobDesc.Bytes));
								SPAValue[0]			= strFromIED;
							}
							else
							{
								//save received file in order to see what is wrong
								fileJobDesc.Save("C:\\tempEvents.log");
							}
							
						}
						catch(Exception)
						{
							new PCMToolMessage(resourceManager.GetString("errorInFileRead"), Category.Error, "", nso.Caption);
						}
						break; //OK
					}
					default:
					{
						// Unexpected status
						new PCMToolException(communicationFailed); //FAILED
						break;
					}
				}	// switch
			}
			else
			{
				new PCMToolException(communicationFailed);		// FAILED
			}
			#endregion
		}

		/// <summary>
		/// This function writes values to IED using SPA-protocol and its parameters.
		/// </summary>
		/// <param name="nso">The nso that needs the event information</param>
		/// <param name="SPAAddress">The address</param>
		/// <param name="WriteValues">A out variable with the read value</param>
		private void WriteIEDParameters(IPCMNavigatorStructureObject nso, string[] SPAAddress, string[] WriteValues)
		{
			// A length mismatch posts an error message, and the method carries on with the write.
			if (SPAAddress.Length != WriteValues.Length)
				new PCMToolMessage(resourceManager.GetString("errorInWrite"), Category.Error, "", nso.Caption);

			PCMParameterDescription[] jobDesc = new PCMParameterDescription[SPAAddress.Length];
			#region additional info needed

			//additional info needed to initialize the communication handling
			string password				= "XXX"; // default password

			#endregion

			if (this.iCommStatus < 1)
			{
				communicationWrapper.BeginSession(nso, "127.0.0.1", "EventDispatcher", "xx");
				this.iCommStatus = 1;
			}

			#region this creates the communication and reads from IED
				
			if (password.Length != 0)
			{
				for (int i = 0; i < SPAAddress.Length; i++)
				{
					// Each request pairs an address with the value to write at the same index.
					jobDesc[i] = new PCMParameterDescription(SPAAddress[i], WriteValues[i]);
				}

				parameterEvent.Reset();
				bool isDialup							= false;
				try
				{
					isDialup							= this.IsParentVLDialup(nso);
				}
				catch
				{}
				communicationWrapper.RetryCount			= 5;
				communicationWrapper.RetryDelay			= 2000;
				if(isDialup)
				{
					communicationWrapper.RetryCount		= 9;
					communicationWrapper.RetryDelay		= 10000;
				}
				// Starts paramter writing
				communicationWrapper.StartParameterWriteJob(jobDesc, ParameterJobControl.ReadSingle); 
				
				//Waiting for the parameter job to be finished.

				bool result = false;
				if(isDialup)
					result					= parameterEvent.WaitOne(90000, false);
				else
					result					= parameterEvent.WaitOne(10000, false);

				communicationWrapper.RetryCount						= 1;
				communicationWrapper.RetryDelay						= 1;

				if (result)
				{
					switch (jobStatus)
					{
						case (ParameterJobStatus.Failed):
						{ 
							// Failed
							new PCMToolException(communicationFailed); // FAILED
							break;
						}
						case (ParameterJobStatus.Ready):
						{ 
							break; // OK
						}
						default:
						{ 
							// Unexpected status 
							new PCMToolException(communicationFailed); // FAILED
							break;
						}
					}	// switch
				}
				else
				{				
					new PCMToolException(timeOut); // FAILED
				}
			}
			#endregion
		}

		/// <summary>
		/// Completion callback for file jobs: stores the status and the returned file description
		/// and wakes ReadFileFromIED; failures are signalled through FileStatusEvent instead.
		/// </summary>
		private void FileJobReadyEvent(FileJobStatus status, PCMFileDescription description)
		{
			if (status != FileJobStatus.Failed)
			{
				this.fileJobStatus	= status;
				this.fileJobDesc	= description;
				fileEvent.Set();
			}
		}

		/// <summary>
		/// Progress callback for file jobs: only a Failed status is stored, and it wakes the
		/// waiting method so it returns before the full timeout.
		/// </summary>
		private void FileStatusEvent(FileJobStatus status)
		{
			if (status == FileJobStatus.Failed)
			{
				this.fileJobStatus = status;
				this.fileEvent.Set();						   // activate initiating thread.
			}
		}


		/// <summary>
		/// Completion callback for parameter jobs: the returned descriptions carry the values that
		/// ReadIEDParameters copies out.
		/// </summary>
		private void ParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] description)
		{
			if (status != ParameterJobStatus.Failed)
			{
				this.jobStatus		= status;
				this.jobDesc		= description;
				parameterEvent.Set();
			}
		}


		/// <summary>
		/// Progress callback for parameter jobs: only a Failed status is stored, and it wakes
		/// ReadIEDParameters or WriteIEDParameters before the full timeout.
		/// </summary>
		private void ParameterStatusEvent(ParameterJobStatus status, PCMParameterDescription[] description, int count, int totalCount)
		{
			if (status == ParameterJobStatus.Failed)
			{
				this.jobStatus		= status;
				this.jobDesc		= description;
				parameterEvent.Set();
			}
		}

		/// <summary>
		/// Event handler for the Timer
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timerPollInterval_Tick(object sender, EventArgs e)
		{
			// Starts a background pass only while OnNewIEDEventsAvailable has subscribers, because
			// Reader raises it without a null check.
			if(OnNewIEDEventsAvailable != null)
			{
				StartReading();
			}
		}

		#region IED handling private functions

		// Private utility functions
		private bool IsDeviceOnline(IPCMNavigatorStructureObject nso)
		{		
			// Probes the device by reading one address: online means the reply is non-empty text.
			// The result also switches the poll timer, on when online and off otherwise, including
			// when the read throws.
			string[] SPAAddress		= new string[1];
			string[] spaEvents;
			SPAAddress[0]			= "F";
			try
			{
				ReadIEDParameters(nso, SPAAddress, out spaEvents);

				if (spaEvents[0] != null && spaEvents[0].Length > 0)
				{
					this.timerPollInterval.Enabled = true;
					return true;
				}
			}
			catch
			{
				this.timerPollInterval.Enabled = false;
				return false;
			}
			this.timerPollInterval.Enabled = false;
			return false;
		}

		// Private utility functions
		private bool ReadEventLog(out PCMEventListEntry[] events)
		{
			// Read-then-acknowledge: the flag at 1M316 is read, 1 is written to the same address,
			// and only a first value of "128" or "0" goes on to the ready-flag polling; anything
			// else, including null after a timeout, fails the pass.
			events					= null;
			string[] spaEvents;
			string[] SPAAddress		=new string[1];
			SPAAddress[0]			= "1M316";

			ReadIEDParameters(this.refNso, SPAAddress, out spaEvents);

			string[] writeEvents;
			string[] writeAdd		=new string[1];
			writeAdd[0]				= "1M316";
			writeEvents				=new string[1];
			writeEvents[0]			= "1";

			WriteIEDParameters(this.refNso, writeAdd, writeEvents);

			if (spaEvents[0] == "128" || spaEvents[0] == "0")
			{
				bool binaryFileOK	= false;
				// Polls the flag up to three times, sleeping 1 s after each attempt that does not
				// see bit 0x80, so a ready log is accepted at once and a missing one costs about 3
				// s.
				for (int count = 0; count < 3; count++)
				{
					ReadIEDParameters(this.refNso, SPAAddress, out spaEvents);
					if (spaEvents[0] != null)
					{
						// 128 means that IED has generated new event log. "Event log Ready" flag quess 128 when logging is ready
						// 64 means that we have read the data from the device
						byte isLogReady							= 0x00;
						byte lastByte							= 0x80;  // 1000.0000 => 128
						try
						{
							// Text that is not a number from 0 to 255 leaves the value 0, which
							// counts as not ready; for example "300" overflows a byte.
							isLogReady							= Convert.ToByte(spaEvents[0]);
						}
						catch
						{}

						// Example: "128" is 0x80, so bit 7 is set and bit 6 clear and the file is
						// read; "192" is 0xC0, both bits set, so the pass stops with an error;
						// "64" has bit 7 clear and is polled again.
						long compare							=	isLogReady & lastByte;
						
						if (compare > 0)
						{
							lastByte							= 0x40;	 // 0100.0000 => 64
							compare								= isLogReady & lastByte;
							// Read from IED was already done when long binary file was received
							if (compare > 0)
							{
								//File was Read previously from IED.
								new PCMToolMessage(resourceManager.GetString("errorInLogGeneration"), Category.Error, "", this.refNso.Caption);
								return false;
							}
							binaryFileOK			= true;
							break;
						}
					}
					System.Threading.Thread.Sleep(1000);
				}

				if (binaryFileOK)
				{
					#region "Read the event log from the IED"
					try
					{
						// The log is requested as a binary file named "11", so its bytes come back
						// as one string in spaEvents[0].
						string[] fileAddress			=new string[1];
						fileAddress[0]					= "1M304";
						ReadFileFromIED(this.refNso, fileAddress, out spaEvents, FileType.BinaryFile, "11");
					}
					catch(Exception e)
					{
						new PCMToolMessage(resourceManager.GetString("errorInLogFileRead") + " " + e.Message, Category.Error, "", this.refNso.Caption);

						// After a failed file read the device is probed so an offline device gets
						// its own message; the probe also switches the poll timer off when there
						// is no answer.
						if (this.IsDeviceOnline(this.refNso) == false)
							new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.Information, "", this.refNso.Caption);																																  

						return false;
					}
					#endregion

					if (spaEvents == null || spaEvents[0] == null)
					if (!this.IsDeviceOnline(this.refNso))
					{			
						new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.Information, "", this.refNso.Caption);
						return false;
					}	

					#region "parsing the long eventdata"

					try
					{
						// Parses the text into entries; a parse failure is reported and the whole
						// pass fails.
						events					= SaveBinaryEventLogFile(spaEvents[0]);
					} 
					catch(Exception e)
					{
						new PCMToolMessage(resourceManager.GetString("errorInLogParsing") + " " + e.Message, Category.Error, "", this.refNso.Caption);

						return false;
					}
					#endregion
					return true;
				}
				else
				{
					// Flag never became ready: an offline device ends the pass with false, while
					// an online one falls through to return true with events still null, which
					// every caller treats as a failed read.
					if (this.IsDeviceOnline(this.refNso) == false)
					{
						new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.Information, "", this.refNso.Caption);
						return false;
					}
				}
			}
			else
			{
				new PCMToolMessage(resourceManager.GetString("errorInLogFileRead"), Category.Error, "", this.refNso.Caption);

				if (this.IsDeviceOnline(this.refNso) == false)
					new PCMToolMessage(resourceManager.GetString("deviceOffline"), Category.Information, "", this.refNso.Caption);

				return false;
			}
			return true;
		}

		// Private utility functions
		private PCMEventListEntry[] SaveBinaryEventLogFile(string events)
		{
			// Writes the raw log text to tempEvent.log and turns each data line into a trigger
			// entry for this node.
			PCMEventListEntry[]		returnValue;
			bool messageDisplayed	= false;
			ArrayList allEvents		= new ArrayList();
			string separator        = "\n";
			char[] charSeparator;
			string[] eventLines;
			string[] eventFields;
			int counter             = 0;

			// Events file path creation
			string folderPath = System.IO.Path.Combine(this.refNso.Kernel.PCMDataLocation, "FIConPackImportedCID");
			// The file lives under <PCMDataLocation>\FIConPackImportedCID and is replaced on every
			// call; an empty text deletes the old file and writes none.
			string fileName	 = System.IO.Path.Combine(folderPath,FILE_NAME);

			// remove file if exists
			try
			{
				if (! System.IO.Directory.Exists(folderPath))
					System.IO.Directory.CreateDirectory(folderPath);

				if (File.Exists(fileName))
					File.Delete(fileName);

				if (events != "")
				{
					System.IO.StreamWriter allEventsWriter = File.CreateText(fileName);
					allEventsWriter.Write(events);
					allEventsWriter.Close();
				}

				// Lines are split on '\n' only; lines starting with '#', '\0' or '\r' and empty
				// lines are dropped, so a trailing '\r' is removed later from the last field.
				eventLines = events.Split(separator.ToCharArray());

				foreach (string str in eventLines)
				{
					if (!str.StartsWith("#") && !str.StartsWith("\0", StringComparison.Ordinal) && !str.StartsWith("\r") && str != "")
						allEvents.Add(str);
				}

				separator = "\t";
				charSeparator = separator.ToCharArray();

				// One slot per kept line; the try path and the catch path below both fill the
				// current slot, so the array has no gaps.
				returnValue = new PCMEventListEntry[allEvents.Count];
			}
			catch(Exception e)
			{
				new PCMToolMessage(resourceManager.GetString("errorInLogParsing") + " " + e.Message, Category.Error, "", this.refNso.Caption);

				return null;
			}

			char[] timeSeparator;
			string[] val;
			string[] date;
			string[] timeParts;
			char[] secondSeparator;
			string[] secondParts;
			char[] removeR;
			foreach (string str in allEvents)
			{
				try
				{
					// Tab-separated fields: [0] and [1] form the code, [2] is the date split on
					// '-' into year, month and day, [3] the time split on ':' and then '.'.
					// Example: time "12:34:56.789" gives hours 12, minutes 34, seconds 56 and 789
					// ms.
					eventFields					= str.Split(charSeparator);

					timeSeparator				= ":".ToCharArray();
					timeParts					= new string[3];
					val							= new string[4];
					date						= new string[3];
					secondParts					= new string[2];

					// Missing date or time fields are replaced by the fixed defaults below and
					// flagged for one warning after the loop.
					if( eventFields.Length > 2)
						date					= eventFields[2].Split("-".ToCharArray());
					else
					{
						messageDisplayed		= true;
						date[0]					= "1969";
						date[1]					= "01";
						date[2]					= "01";
					}

					if(eventFields.Length > 3)
						timeParts				= eventFields[3].Split(timeSeparator);
					else
					{
						messageDisplayed		= true;
						timeParts[0]			= "01";
						timeParts[1]			= "01";
						timeParts[2]			= "01.001";
					}
					secondSeparator				= ".".ToCharArray();
					// A seconds part of two characters or fewer, such as "56", has no fraction, so
					// seconds and milliseconds both take the defaults 01 and 001.
					if(timeParts[2].Length > 2)
						secondParts				= timeParts[2].Split(secondSeparator);
					else
					{
						messageDisplayed		= true;
						secondParts[0]			= "01";
						secondParts[1]			= "001";
					}
					removeR						= "\r".ToCharArray();
					val[0]						= timeParts[0];
					val[1]						= timeParts[1];
					val[2]						= secondParts[0];
					// Trims the '\r' left by CRLF line ends from the milliseconds.
					val[3]						= secondParts[1].TrimEnd(removeR);

					// Any unparsable number or out-of-range part throws here and lands in the
					// catch below.
					DateTime timestamp			= new DateTime(Convert.ToInt32(date[0]), Convert.ToInt32(date[1]), Convert.ToInt32(date[2]), Convert.ToInt32(val[0]), Convert.ToInt32(val[1]), Convert.ToInt32(val[2]), Convert.ToInt32(val[3]));

					string eventID				= "";
					if (eventFields.Length > 1)
					{
						// A line that needed a default date or time gets the fixed all-ones Guid.
						if(eventFields.Length > 3 && timeParts[2].Length > 2)
							eventID					= eventFields[0] + eventFields[1];
						else
							eventID					= "11111111111111111111111111111111";
					}
					else
					{
						messageDisplayed			= true;
						eventID						= "0E0";
					}

					// The code is padded with '1' to 32 hex digits for the Guid constructor.
					// Example: fields "1" and "E5" give "1E5" followed by 29 ones, and the signal
					// name "1/E5". A code with non-hex characters or more than 32 digits makes the
					// Guid constructor throw, so the line gets the catch defaults.
					eventID							= eventID.PadRight(32, '1');

					if (eventFields.Length > 1)
						returnValue[counter] = new PCMEventListEntry(PCMEventType.Trigger,PCMEventStatus.Started, timestamp, new Guid(this.refNso.Dso.GuidValue), new Guid(eventID), eventFields[0] + "/" + eventFields[1], "", "", "");
					else
					{
						messageDisplayed			= true;
						returnValue[counter] = new PCMEventListEntry(PCMEventType.Trigger,PCMEventStatus.Started, timestamp, new Guid(this.refNso.Dso.GuidValue), new Guid(eventID), "0/E0", "", "", "");
					}
					counter++;
				}
				catch
				{
					// Fallback for any line that fails: fixed timestamp, all-ones signal Guid and
					// name "0/E0"; this path does not set the warning flag.
					DateTime defaultTimestamp	= new DateTime(1969,1,1,1,1,1,1);
					returnValue[counter] = new PCMEventListEntry(PCMEventType.Trigger,PCMEventStatus.Started, defaultTimestamp, new Guid(this.refNso.Dso.GuidValue), new Guid("11111111111111111111111111111111"), "0/E0", "", "", "");
					counter++;
				}
			}

			// One warning for the whole log, however many lines used defaults.
			if(messageDisplayed)
			{
				// Event event had information in invalid format. Default values is used
				new PCMToolMessage("Some event(s) was not in valid format. Used default values.", Category.Warning, "", this.refNso.Caption);
			}
			return returnValue;
		}

		/// <summary>
		/// Two-letter language code of the user's current culture, e.g. "fi" for "fi-FI"; any
		/// failure, including a culture name shorter than two characters, falls back to "EN".
		/// </summary>
		private string GetLanguage()
		{
			string sReturn					= "";
			try
			{
				IPCMUserManagement userManagement = (IPCMUserManagement)this.refNso.Kernel.GetToolDescriptorInstance("UMS");
				sReturn							= userManagement.GetCurrentCulture().Name.Substring(0, 2);
			}
			catch{}
			if (sReturn == "")
				return "EN";
			return sReturn;
		}
		/// <summary>
		/// Standard folder used in the resource path; fixed to "IEC".
		/// </summary>
		private string GetStandard()
		{
			return "IEC";
		}

		/// <summary>
		/// This function returns the directory where ConPack is installed i.e. it returns path to PCM mainFrame directory.
		/// <param name="nso">Navigator structure object to use</param>
		/// <returns>Path to PCM mainFrame directory.</returns>
		/// </summary>
		private string GetConPackRootDirectory(IPCMNavigatorStructureObject nso)
		{
			// Starts from the folder of the assembly that defines the node's object type; if that
			// folder's parent is named PCMFrame, in any letter case, the root is two levels up.
			// Example: Root\PCMFrame\Bin gives Root.
			string oReturn	= System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(nso.PCMObjectType.GetType()).Location);
			if(string.Compare(Directory.GetParent(oReturn).Name, "PCMFrame", true) == 0)
				oReturn		= Directory.GetParent(oReturn).Parent.FullName;

			return oReturn;
		}

		/// <summary>
		/// Same flow as the public overload, but it also stores the mapped result in latestEvents,
		/// which GetEventsAfterStartTimeFromIED may hand out while its countdown is positive.
		/// </summary>
		bool IPCMEventListDispatcher.GetAllEventsFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry[] events, out bool moreEventsAvailable)
		{
			PCMEventListEntry[]		shortEventLog;
			ArrayList				longLogEvents	= new ArrayList();
			bool logRead							= false;

			if ((ReaderThread != null) && ReaderThread.IsAlive)
				ReaderThread.Join();
			logRead = ReadEventLog(out shortEventLog);

			if ( shortEventLog == null || !logRead)
			{ 
				events = null;
				moreEventsAvailable = false;
				return false;
			}

			foreach (PCMEventListEntry evt in shortEventLog)
			{
				if ( !alreadySentEvents.Contains(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString()) )
				{
					longLogEvents.Add(evt);
					this.alreadySentEvents.Add(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString() , true);
				}
			}

			PCMEventListEntry[] tempEvents		= new PCMEventListEntry[longLogEvents.Count];
			for (int i=0; i < tempEvents.Length; i++)
			{
				tempEvents[i]		= (PCMEventListEntry) longLogEvents[i];
			}

			MapEventCodesToDescriptions(tempEvents, out events);
			this.latestEvents	= events;

			moreEventsAvailable = false;
			return true;
		}

		/// <summary>
		/// Returns a fixed entry for this node and false, without contacting the device.
		/// </summary>
		bool IPCMEventListDispatcher.GetSingleEventFromIED(IPCMNavigatorStructureObject nso, out PCMEventListEntry eventEntry, out bool moreEventsAvailable)
		{
			eventEntry = new PCMEventListEntry(  PCMEventType.Trigger, 
				PCMEventStatus.DataFlag, 
				new DateTime(1979, 6, 8,9,3,1,1), 
				new Guid(nso.Dso.GuidValue), new Guid("11111111111111111111111111111111"),
				"TestEvent 1", 42, "Test Status 1", "Test Info 1");
			moreEventsAvailable = false;
			return false;		
		}

		private bool IsParentVLDialup(IPCMNavigatorStructureObject selectedNso)
		{
			return false;
		}


		/// <summary>
		/// Creates or overwrites filePath with a tab-indented UTF-8 XML declaration and an empty
		/// EventDescriptions root element.
		/// </summary>
		public static void CreateEventFile(string filePath, string events)
		{

			XmlTextWriter writer					= new XmlTextWriter(filePath, System.Text.Encoding.UTF8);
			writer.Formatting						= Formatting.Indented;
			writer.Indentation						= 1;
			writer.IndentChar						= '\t';
			// start a template file 
			writer.WriteStartDocument();
			// this is the starting root element of the config file

			writer.WriteStartElement("EventDescriptions");
			// this is the end of root element
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Close();
		}
		// utility function.
		private bool MapEventCodesToDescriptions(PCMEventListEntry[] shortEvents, out PCMEventListEntry[] mappedEvents)
		{
			// Loads the description and resource files once per call, maps every entry by its
			// signal name, then releases them; the output keeps the input's length and order.
			bool returnValue				= true;
			mappedEvents					= new PCMEventListEntry[shortEvents.Length];
			int counter						= 0;

			XMLHandling xmlHandling			= new XMLHandling();
			xmlHandling.InitXMLHandling(this.XMLPath, this.ResPath);

			foreach(PCMEventListEntry shortEvent in shortEvents)
			{
				// tempEvent is passed by ref so the mapping can replace it; on a missing mapping
				// or an exception the entry is still stored and an information message names the
				// signal.
				PCMEventListEntry tempEvent	= shortEvent;
				try
				{
					// make call to mapping function
					if (!xmlHandling.GetEventTexts(ref tempEvent, shortEvent.SignalName))
						new PCMToolMessage(resourceManager.GetString("noLanguageMapping") + ": " + shortEvent.SignalName, Category.Information, "", this.refNso.Caption);
				}
				catch(Exception)
				{
					new PCMToolMessage(resourceManager.GetString("noLanguageMapping") + ": " + shortEvent.SignalName, Category.Information, "", this.refNso.Caption);
				}
				mappedEvents[counter]			= tempEvent;
				counter++;
			}

			xmlHandling.CleanXMLHandling();
			return returnValue;
		}

		#endregion

		public void Dispose()
		{
			// Only the timer is released; the session is ended by StopEventListHandling.
			timerPollInterval.Dispose();
		}

		/// <summary>
		/// These method is defined because thread events was not raising when the increased the running time
		/// of it. We had about 150000 events in our event list and it worked perfectly on testing 1000. In real
		/// hadware when tryied this Framework did not raise our thread handlers. The result of this is that our
		/// user interface is now freezing. These is not a very good implementation but is the only way now.
		/// </summary>
		#region Starting / Stoping threads for parameter reading

		private void StartReading()
		{
			// A new thread per tick; the previous reference is overwritten, and an overlapping
			// pass waits on the instance lock in Reader.
			this.ReaderThread = new System.Threading.Thread(new ThreadStart(this.Reader));
			this.ReaderThread.Start();
		}


		/// <summary>
		/// Background pass run for a timer tick: read, filter duplicates, map texts, store and
		/// notify.
		/// </summary>
		private void Reader()
		{
        
			// The periodic reader holds the lock on this instance for the whole read, so
			// overlapping timer ticks run one at a time. The public readers do not take this lock;
			// they wait for the reader thread to end before they read the device.
			lock(this)
			{
				try
				{
					PCMEventListEntry[]		shortEventLog;
					bool logRead			= false;
					ArrayList				longLogEvents	= new ArrayList();
			
					logRead					= ReadEventLog(out shortEventLog);

					// Failures end the pass silently; messages posted by ReadEventLog are the only
					// trace.
					if (shortEventLog == null || !logRead)
					{ 
						return;
					}

					foreach (PCMEventListEntry evt in shortEventLog)
					{
						if (!alreadySentEvents.Contains(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString()))
						{
							longLogEvents.Add(evt);
							this.alreadySentEvents.Add(evt.SignalGuid.ToString() + evt.Timestamp.Ticks.ToString() , true);
						}
					}

					PCMEventListEntry[] tempEvents	= new PCMEventListEntry[longLogEvents.Count];

					for (int i=0; i < tempEvents.Length; i++)
					{
						tempEvents[i]				= (PCMEventListEntry) longLogEvents[i];
					}

					// latestEvents is replaced by this pass's mapped entries, which may be an
					// empty array.
					MapEventCodesToDescriptions(tempEvents, out this.latestEvents);


					// Only a pass with new entries arms the cache countdown and notifies, so the
					// next two GetEventsAfterStartTimeFromIED calls get the stored entries without
					// another device read.
					if ( longLogEvents.Count > 0 )
					{
						this.periodicUpdate					= 2;
						// Raised on this background thread while the instance lock is still held.
						OnNewIEDEventsAvailable(new NewIEDEventsAvailableEventArgs(this.refNso, DateTime.Now));
					}
				}
				catch
				{
				}
			}
		}
		#endregion
	}
}
