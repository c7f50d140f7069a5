// Stand-in for the IED manager host's communication job types (DRAVEVIO.PCM.PCMInterfaces.Communication):
// the descriptions of SPA parameter and file jobs, their states, and the callbacks that end a job.
using System;
using System.IO;

namespace DRAVEVIO.PCM.PCMInterfaces.Communication
{
	public enum ParameterJobStatus
	{
		Ready,
		Failed
	}

	public enum FileJobStatus
	{
		Ready,
		Failed
	}

	public enum ParameterJobControl
	{
		ReadSingle
	}

	public enum FileType
	{
		BinaryFile
	}

	/// <summary>
	/// One SPA parameter of a job: its address and the value read or to be written.
	/// </summary>
	public class PCMParameterDescription
	{
		public PCMParameterDescription(string address)
		{
			Address = address;
		}

		public PCMParameterDescription(string address, string value)
		{
			Address	= address;
			Value	= value;
		}

		public string	Address	{ get; }
		public object	Value	{ get; set; }
	}

	/// <summary>
	/// One file of a file job: its name on the relay and, once read, its bytes.
	/// </summary>
	public class PCMFileDescription
	{
		public PCMFileDescription(FileType fileType, string name)
		{
			Name = name;
		}

		public string Name		{ get; }
		public byte[] Bytes		{ get; set; }

		public void Save(string path)
		{
			File.WriteAllBytes(path, Bytes);
		}
	}

	public delegate void PCMParameterJobReadyEvent(ParameterJobStatus status, PCMParameterDescription[] descriptions);
	public delegate void PCMParameterJobStatusEvent(ParameterJobStatus status, PCMParameterDescription[] descriptions, int count, int totalCount);
	public delegate void PCMFileJobReadyEvent(FileJobStatus status, PCMFileDescription description);
	public delegate void PCMFileJobStatusEvent(FileJobStatus status);
}
