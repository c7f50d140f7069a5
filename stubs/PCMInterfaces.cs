// Stand-in for the IED manager host's navigator objects (DRAVEVIO.PCM.PCMInterfaces): the relay's
// node in the host's tree and what the plug-in reads from it. The host program cannot be had here;
// the example program or a test creates these plain classes with values.
using System;
using System.Globalization;

using DRAVEVIO.PCM.Communication;

namespace DRAVEVIO.PCM.PCMInterfaces
{
	/// <summary>
	/// The relay's node in the host's tree.
	/// </summary>
	public interface IPCMNavigatorStructureObject
	{
		PCMObjectType	PCMObjectType	{ get; }
		string			Caption			{ get; }
		PCMDso			Dso				{ get; }
		PCMKernel		Kernel			{ get; }
	}

	/// <summary>
	/// The host's user management, handed out by the kernel as tool "UMS".
	/// </summary>
	public interface IPCMUserManagement
	{
		CultureInfo GetCurrentCulture();
	}

	/// <summary>
	/// A node of the stand-in tree, carrying the simulated relay that the communication wrapper talks to.
	/// </summary>
	public class PCMNavigatorStructureObject : IPCMNavigatorStructureObject
	{
		public PCMObjectType	PCMObjectType	{ get; set; }
		public string			Caption			{ get; set; }
		public PCMDso			Dso				{ get; set; }
		public PCMKernel		Kernel			{ get; set; }
		public SimulatedRelay	Relay			{ get; set; }
	}

	/// <summary>
	/// The node's object type; the folder of the assembly that defines it is the ConPack root.
	/// </summary>
	public class PCMObjectType
	{
		public PCMObjectType(string name)
		{
			Name = name;
		}

		public string Name { get; }
	}

	/// <summary>
	/// The node's data object, named by a Guid string.
	/// </summary>
	public class PCMDso
	{
		public PCMDso(string guidValue)
		{
			GuidValue = guidValue;
		}

		public string GuidValue { get; }
	}

	/// <summary>
	/// The host's kernel: its data folder and its tools.
	/// </summary>
	public class PCMKernel
	{
		private IPCMUserManagement	userManagement;

		public PCMKernel(string dataLocation, IPCMUserManagement userManagement)
		{
			PCMDataLocation		= dataLocation;
			this.userManagement	= userManagement;
		}

		public string PCMDataLocation { get; }

		/// <returns>The user management for "UMS", null for any other tool.</returns>
		public object GetToolDescriptorInstance(string toolName)
		{
			return toolName == "UMS" ? userManagement : null;
		}
	}

	/// <summary>
	/// A user management whose current user works in one culture.
	/// </summary>
	public class PCMUserManagement : IPCMUserManagement
	{
		private CultureInfo	culture;

		public PCMUserManagement(CultureInfo culture)
		{
			this.culture = culture;
		}

		public CultureInfo GetCurrentCulture()
		{
			return culture;
		}
	}
}
