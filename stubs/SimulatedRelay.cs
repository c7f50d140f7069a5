// Stand-in for the protection relay (the device) that the communication wrapper reaches over SPA.
// It keeps a table of SPA parameters and builds its event log from a text file on request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DRAVEVIO.PCM.Communication
{
	public class SimulatedRelay
	{
		/// <summary>The event log flag: 0 at start, 128 once a new log is built.</summary>
		public const string		EVENT_LOG_FLAG	= "1M316";
		/// <summary>The file that hands over the built event log.</summary>
		public const string		EVENT_LOG_FILE	= "11";

		private Dictionary<string, string>	parameters	= new Dictionary<string, string>();
		private string						logFilePath;
		private byte[]						eventLog	= new byte[0];

		/// <param name="typeDesignation">What parameter F answers</param>
		/// <param name="logFilePath">The text file the event log is built from</param>
		public SimulatedRelay(string typeDesignation, string logFilePath)
		{
			this.logFilePath			= logFilePath;
			parameters["F"]				= typeDesignation;
			parameters[EVENT_LOG_FLAG]	= "0";
			Online						= true;
		}

		/// <summary>An offline relay answers nothing.</summary>
		public bool Online		{ get; set; }

		/// <summary>True while a communication session is bound to the relay.</summary>
		public bool Connected	{ get; internal set; }

		/// <summary>A SPA parameter of the relay, set here as its own settings would.</summary>
		public string this[string address]
		{
			get
			{
				string value;
				return parameters.TryGetValue(address, out value) ? value : null;
			}
			set
			{
				parameters[address] = value;
			}
		}

		/// <summary>
		/// Writes a parameter as a SPA write does: 1 written to the event log flag builds a new log
		/// from the file, read afresh, and sets the flag to 128.
		/// </summary>
		public void WriteParameter(string address, string value)
		{
			if (address == EVENT_LOG_FLAG && value == "1")
			{
				eventLog	= Encoding.ASCII.GetBytes(File.ReadAllText(logFilePath));
				value		= "128";
			}
			this[address] = value;
		}

		/// <returns>The file's bytes, or null for a file the relay does not have.</returns>
		public byte[] ReadFile(string name)
		{
			return name == EVENT_LOG_FILE ? eventLog : null;
		}
	}
}
