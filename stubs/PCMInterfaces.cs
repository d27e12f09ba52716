// Stand-in for the PCM host: the plant tree, its kernel and user management, and the interfaces
// through which the plug-in sees them. The IED node also carries its simulated relay.
using System;
using System.Collections;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.Data.EnumTypes
{
	public enum DataStructureObjectType
	{
		PcmDbServer,
		SubstationConfig,
		IEDConfig,
		IEDMP200MConfig
	}
}

namespace DRAVEVIO.PCM.PCMInterfaces
{
	public interface IPCMTool
	{
		string Name { get; }
	}

	public interface IPCMUserManagement : IPCMTool
	{
		string GetUserName();
	}

	public interface IPCMNavigatorStructureObject
	{
		string Caption { get; }
		PCMKernel Kernel { get; }
		DataStructureObject Dso { get; }
		IPCMNavigatorStructureObject GetParent();
	}

	/// <summary>
	/// Hands out the tools registered by name; null for a name it does not have.
	/// </summary>
	public class PCMKernel
	{
		private Hashtable tools = new Hashtable();

		public void RegisterTool(string name, IPCMTool tool)
		{
			tools[name] = tool;
		}

		public IPCMTool GetToolDescriptorInstance(string name)
		{
			return (IPCMTool)tools[name];
		}
	}

	public class DataStructureObject
	{
		public DataStructureObjectType DataStructureObjectType { get; set; }
	}

	/// <summary>
	/// A node of the plant tree: a station, an IED (with its relay), ...
	/// </summary>
	public class NavigatorStructureObject : IPCMNavigatorStructureObject
	{
		private IPCMNavigatorStructureObject parent;

		public NavigatorStructureObject(string caption, DataStructureObjectType type, IPCMNavigatorStructureObject parent, PCMKernel kernel)
		{
			Caption = caption;
			Dso = new DataStructureObject();
			Dso.DataStructureObjectType = type;
			Kernel = kernel;
			this.parent = parent;
		}

		public string Caption { get; }
		public PCMKernel Kernel { get; }
		public DataStructureObject Dso { get; }
		public SimulatedRelay Relay { get; set; }

		public IPCMNavigatorStructureObject GetParent()
		{
			return parent;
		}
	}

	/// <summary>
	/// The host's user management, answering the name of the user running the program.
	/// </summary>
	public class UserManagement : IPCMUserManagement
	{
		public string Name
		{
			get { return "UMS"; }
		}

		public string GetUserName()
		{
			return Environment.UserName;
		}
	}
}
