// Stand-in for the PCM host's communication link and for the A-series relay at its end. The
// wrapper runs each job on the calling thread against the relay of the IED node of the session.
using System;
using System.Collections;
using System.IO;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.PCM.Communication
{
	public class PCMCommunicationWrapper
	{
		private SimulatedRelay relay;

		public int RetryCount { get; set; }
		public int RetryDelay { get; set; }
		public PCMParameterJobReadyEvent PCMParameterJobReadyEventHandler { get; set; }
		public PCMParameterJobStatusEvent PCMParameterJobStatusEventHandler { get; set; }

		public PCMReservationInfo BeginSession(IPCMNavigatorStructureObject nso, string address, string application, string user)
		{
			relay = ((NavigatorStructureObject)nso).Relay;
			return new PCMReservationInfo();
		}

		public void EndSession()
		{
			relay = null;
		}

		public void StartParameterReadJob(PCMParameterDescription[] data, ParameterJobControl control)
		{
			runJob(data, false);
		}

		public void StartParameterWriteJob(PCMParameterDescription[] data, ParameterJobControl control)
		{
			runJob(data, true);
		}

		/// <summary>
		/// Stops at the first variable the relay lacks (or any, outside a session) and reports
		/// JobError to the status handler, then to the ready handler.
		/// </summary>
		private void runJob(PCMParameterDescription[] data, bool write)
		{
			for (int i = 0; i < data.Length; i++)
			{
				bool done = relay != null;
				if (done && write)
					done = relay.Write(data[i].Name, Convert.ToString(data[i].Value));
				else if (done)
				{
					data[i].Value = relay.Read(data[i].Name);
					done = data[i].Value != null;
				}
				if (!done)
				{
					if (PCMParameterJobStatusEventHandler != null)
						PCMParameterJobStatusEventHandler(ParameterJobStatus.JobError, data, i, data.Length);
					PCMParameterJobReadyEventHandler(ParameterJobStatus.JobError, data);
					return;
				}
			}
			PCMParameterJobReadyEventHandler(ParameterJobStatus.JobDone, data);
		}
	}

	/// <summary>
	/// An A-series relay holding its SPA-bus variables and the blocks of its stored recording,
	/// loaded from NAME=VALUE lines ('#' starts a comment line; DATA= lines are the blocks).
	/// </summary>
	public class SimulatedRelay
	{
		private Hashtable variables = new Hashtable();
		private ArrayList blocks = new ArrayList();
		private bool uploading = false;
		private int nextBlock = 0;

		public static SimulatedRelay Load(string path)
		{
			SimulatedRelay relay = new SimulatedRelay();
			foreach (string line in File.ReadAllLines(path))
			{
				int equals = line.IndexOf('=');
				if (line.TrimStart().StartsWith("#") || equals < 0)
					continue;
				string name = line.Substring(0, equals).Trim();
				string value = line.Substring(equals + 1).Trim();
				if (name == "DATA")
					relay.blocks.Add(value);
				else
					relay.variables[name] = value;
			}
			return relay;
		}

		/// <summary>
		/// Answers a variable, or null where the relay has none. Reading 000V247 starts the upload:
		/// from then on 000V247 and 000V248 hand out the next block, "" after the last.
		/// </summary>
		public string Read(string name)
		{
			if (name == "000V247")
				uploading = true;
			if (uploading && (name == "000V247" || name == "000V248"))
				return nextBlock < blocks.Count ? (string)blocks[nextBlock++] : "";
			return (string)variables[name];
		}

		/// <summary>
		/// Stores a variable the relay has. Writing 000V246 rewinds the blocks; writing 0 to it
		/// also clears the recorder memory.
		/// </summary>
		public bool Write(string name, string value)
		{
			if (!variables.ContainsKey(name))
				return false;
			variables[name] = value;
			if (name == "000V246")
			{
				uploading = false;
				nextBlock = 0;
				if (value == "0")
				{
					variables["000M016"] = "0";
					blocks.Clear();
				}
			}
			return true;
		}
	}
}
