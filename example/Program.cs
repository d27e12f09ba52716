/*
 * Runs a console host for the dispatcher: it builds a two-level navigator tree (a substation node
 * holding an IED node) on a kernel with a registered user-management tool, attaches a simulated
 * relay loaded from the first argument, then runs each later argument as a command against one
 * dispatcher. Event handlers are subscribed before any command runs, so triggers, LED clears,
 * deletions and uploads print a line as they fire. Each command has its own try block, so a
 * PCMToolException from one step is printed and the following steps still run. A failure or an
 * unknown command only sets the exit code to 1.
 */
using System;
using System.Collections;
using System.Data;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.PCM.DRCON.Example
{
	/// <summary>
	/// The start: does the host's part. Builds a plant tree with the simulated relay of the file
	/// named by the first argument, then runs the commands that follow on one dispatcher.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// Without a relay file there is nothing to connect to, so the usage goes to standard
			// error and the program ends with 1 before anything is built.
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: Example.exe RELAYFILE [count|info|trig|upload=PATH|uploadids=PATH|delete|deleteids|leds|map]...");
				return 1;
			}
			PCMKernel kernel = new PCMKernel();
			kernel.RegisterTool("UMS", new UserManagement());
			NavigatorStructureObject station = new NavigatorStructureObject("Station", DataStructureObjectType.SubstationConfig, null, kernel);
			NavigatorStructureObject ied = new NavigatorStructureObject("IED", DataStructureObjectType.IEDConfig, station, kernel);
			// The relay hangs on the IED node, which is the node every dispatcher call below
			// receives; the station only serves as its parent.
			ied.Relay = SimulatedRelay.Load(args[0]);

			IPCMDRDispatcher dispatcher = new DRCommDispatcherASerie();
			dispatcher.OnExecuteManualTrig += delegate(IPCMNavigatorStructureObject nso) { Console.WriteLine("event OnExecuteManualTrig: " + nso.Caption); };
			dispatcher.onClearLEDs += delegate(IPCMNavigatorStructureObject nso) { Console.WriteLine("event onClearLEDs: " + nso.Caption); };
			dispatcher.onDeleteRecording += delegate(IPCMNavigatorStructureObject nso) { Console.WriteLine("event onDeleteRecording: " + nso.Caption); };
			dispatcher.onUploadIEDRecording += delegate(IPCMNavigatorStructureObject nso, string recordId)
			{
				// A null recordId is the end-of-sequence signal, not a recording; the
				// whole-recorder upload sends it once after its records.
				Console.WriteLine("event onUploadIEDRecording: " + nso.Caption + ", " + (recordId == null ? "sequence ended" : "record " + recordId));
			};

			int exitCode = 0;
			for (int i = 1; i < args.Length; i++)
			{
				// The limit of 2 keeps everything after the first '=' as the path, so
				// "upload=C:\a=b" gives the path "C:\a=b". A command without '=' gets a null path.
				string[] command = args[i].Split(new char[] { '=' }, 2);
				string path = command.Length > 1 ? command[1] : null;
				Console.WriteLine("> " + args[i]);
				try
				{
					switch (command[0])
					{
						case "count":
							// GetNumberOfRecordings reports through this flag whether the count
							// may be incomplete; the example passes it but does not print it.
							bool possiblyMore = false;
							Console.WriteLine("available: " + dispatcher.IsNumberOfRecordingsAvailable(ied));
							Console.WriteLine("recordings: " + dispatcher.GetNumberOfRecordings(ied, ref possiblyMore));
							break;
						case "info":
							DataTable table = dispatcher.GetAvailableRecordingsData(ied);
							Console.WriteLine("rows: " + table.Rows.Count);
							foreach (DataRow row in table.Rows)
								foreach (DataColumn column in table.Columns)
									Console.WriteLine("  " + column.ColumnName + "=" + row[column]);
							break;
						case "trig":
							// The trig, leds and map commands ask first and act only when the
							// dispatcher says the operation is possible, so a relay that lacks the
							// feature just prints false.
							bool possible = dispatcher.IsExecuteManualTrigPossible(ied);
							Console.WriteLine("possible: " + possible);
							if (possible)
								dispatcher.ExecuteManualTrig(ied);
							break;
						case "upload":
							dispatcher.UploadIEDRecordings(ied, path);
							break;
						case "uploadids":
							// The id-based variants always name recording 1, whatever the relay
							// holds.
							dispatcher.UploadIEDRecordings(ied, new ArrayList(new int[] { 1 }), path);
							break;
						case "delete":
							dispatcher.DeleteRecordings(ied);
							break;
						case "deleteids":
							dispatcher.DeleteRecordings(ied, new ArrayList(new int[] { 1 }));
							break;
						case "leds":
							possible = dispatcher.IsClearLEDsPossible(ied);
							Console.WriteLine("possible: " + possible);
							if (possible)
								dispatcher.ClearLEDs(ied);
							break;
						case "map":
							possible = dispatcher.IsMapFileAvailable(ied);
							Console.WriteLine("available: " + possible);
							if (possible)
								Console.WriteLine("map file: " + dispatcher.GetMapFile(ied));
							break;
						// An unknown command marks the run as failed, but the loop still goes on
						// to the remaining arguments.
						default:
							Console.WriteLine("unknown command: " + args[i]);
							exitCode = 1;
							break;
					}
				}
				catch (PCMToolException e)
				{
					// Only PCMToolException is caught here; any other exception ends the program
					// before the dispatcher is disposed.
					Console.WriteLine("error: " + e.Message);
					exitCode = 1;
				}
			}
			((IDisposable)dispatcher).Dispose();
			return exitCode;
		}
	}
}
