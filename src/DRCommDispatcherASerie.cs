/*
 * Implements the disturbance-recording dispatcher interface by forwarding each request to one
 * DRDispatcherA_Serie instance and sharing a single DRState, which carries the communication
 * wrapper and the selected navigator object. Capability checks pass a null state and open no
 * session. Count and table queries open a session, call the dispatcher and end the session before
 * returning. Manual trigger, LED clearing, upload and delete start a job instead: they register
 * callbacks, set drJobType and mark endSessionCalled false, and the callbacks later end the
 * session and raise the matching public event. Any exception is rethrown wrapped in
 * PCMToolException.
 */
using System;
using System.Collections;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.FI.DRCommDispatcherBase;
using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.Utility.Exceptions;
using DRAVEVIO.PCM.Utility.Logging;
using System.Data;
using System.IO;

namespace DRAVEVIO.PCM.DRCON
{
	/// <summary>
	/// Description of DRCommDispatcher.
	/// </summary>
	public class DRCommDispatcherASerie : IPCMDRDispatcher, IDisposable
	{
		private const string REF542_ID_STRING_SUB = "542";
		private const string SPCD_ID_STRING_BEGINNING = "SPCD";
		private const string SPCD3D55_ID_STRING_SUB  = "3D55";
		private const string SPCD3D53_ID_STRING_SUB  = "3D53";
		private const string SPCR_ID_STRING_BEGINNING = "SPCR";
		private const string SPCR8C27_ID_STRING_SUB  = "8C27";
		
		private string[] MEDREC16_ID_STRING_BEGINNING_ARRAY = { "REF", "REX" };
		
		/// <summary>
		/// Holds the DRDispatcherA_Serie created in the constructor; Dispose sets it to null, after
		/// which every public method skips its work and returns its default.
		/// </summary>
		private DRCommDispatcherBase activeDRDispatcher = null;
		private DRState state = null;
		/// <summary>
		/// Job started last. The job-ready and job-status callbacks branch on it, so each job sets
		/// it before starting the dispatcher.
		/// </summary>
		private DRJobType drJobType;
		/// <summary>
		/// False while a started job still owns an open session; setupCommunication ends such a
		/// session before the next request reuses the wrapper.
		/// </summary>
		private bool endSessionCalled = true;
		
		private string savePath = null;
		
		public event ExecuteManualTrigHandler OnExecuteManualTrig;
		public event ClearLEDsHandler onClearLEDs;
		public event DeleteRecordingHandler onDeleteRecording;
		public event UploadIEDRecordingHandler onUploadIEDRecording;
		
		/// <summary>
		/// state stays null here; setupCommunication creates it on the first request that needs a
		/// session.
		/// </summary>
		public DRCommDispatcherASerie()
		{
			//Initialize all variables to nothing
			activeDRDispatcher = null;
			state = null;
			activeDRDispatcher = new DRDispatcherA_Serie();

		}
		
		/// <summary>
		/// Status callback. On a non-OK status it ends the session when a wrapper exists. On OK,
		/// only a manual trigger with a listener ends the session and notifies; without a listener
		/// the session stays open until the next setupCommunication, and other jobs are finished by
		/// JobReadyEventHandler.
		/// </summary>
		private void JobStatusHandler(DRJobStatus status)
		{
			// The lock keeps callbacks from interleaving with setupCommunication, which also reads
			// and writes endSessionCalled and the wrapper.
			lock (this)
			{
				if (status != DRJobStatus.OK)
				{
					if (state.CommunicationWrapper != null)
					{
						state.CommunicationWrapper.EndSession();
						endSessionCalled = true;
					}
					new PCMToolException(status.ToString());
				}
				else
				{
					if ((drJobType == DRJobType.ManualTrig) && (OnExecuteManualTrig != null))
					{
						state.CommunicationWrapper.EndSession();
						endSessionCalled = true;
						OnExecuteManualTrig(state.NavigatorStructureObject);
					}
				}

			}
		}

		/// <summary>
		/// Job-ready callback that picks the event to raise from drJobType. In every branch but the
		/// last, the session is ended only when a listener is attached, so without one it stays
		/// open until setupCommunication ends it.
		/// </summary>
		private void JobReadyEventHandler(DRJobStatus status)
		{
			lock (this)
			{
				if (drJobType == DRJobType.ClearLeds)
				{
					if (onClearLEDs != null)
					{
						state.CommunicationWrapper.EndSession();
						endSessionCalled = true;
						onClearLEDs(state.NavigatorStructureObject);
					}
				}
				else if (drJobType == DRJobType.DeleteRecordings)
				{
					if (onDeleteRecording != null)
					{
						state.CommunicationWrapper.EndSession();
						endSessionCalled = true;
						onDeleteRecording(state.NavigatorStructureObject);
					}
				}
					//2.0.5: support for deleting recordings by groups (base 100, def 40 recordings)
				else if (drJobType == DRJobType.DeleteRecordingsNext)
				{
					// Same handling as DeleteRecordings; the two job types differ only in which
					// DeleteRecordings overload set them.
					if (onDeleteRecording != null)
					{
						state.CommunicationWrapper.EndSession();
						endSessionCalled = true;
						onDeleteRecording(state.NavigatorStructureObject);
					}
				}
				else if (drJobType == DRJobType.UploadRecordings)
				{
					if (onUploadIEDRecording != null)
					{
						state.CommunicationWrapper.EndSession();
						endSessionCalled = true;
						onUploadIEDRecording(state.NavigatorStructureObject, activeDRDispatcher.ActiveRecordID);
					}
				}
					/* 2.0.34: addition for multiple file upload (per single file instead of a directory)*/
				else if (drJobType == DRJobType.UploadRecordingNext)
				{
					// Unlike the other branches, this one ends the session even with no listener.
					// The second call, with a null id, tells the listener that the sequence is
					// finished.
					state.CommunicationWrapper.EndSession();
					endSessionCalled = true;
					if (onUploadIEDRecording != null)
					{
						onUploadIEDRecording(state.NavigatorStructureObject, activeDRDispatcher.ActiveRecordID);
						onUploadIEDRecording(state.NavigatorStructureObject, null);
					}
				}
			}
		}

		/// <summary>
		/// Called after a recording is saved. On OK it starts deleting on the IED through
		/// DeleteRecordings without ids; that call's setupCommunication ends the upload's session
		/// if still open, opens a new one and overwrites drJobType with DeleteRecordingsNext. On
		/// ERROR it throws, and any other status is ignored. It takes no lock.
		/// </summary>
		private void RecordingSavedHandler(DRJobStatus status)
		{
			if (status == DRJobStatus.OK)
			{
				//Yeah - file is saved -  
				new PCMToolMessage("Saving of file succeeded. Starting to delete the recording from IED.", Category.INFO);
				DeleteRecordings(state.NavigatorStructureObject);
			}
			else if (status == DRJobStatus.ERROR)
			{
				new PCMToolMessage("Saving of file failed. Not deleting file.", Category.INFO);
				throw new PCMToolException(status.ToString());
			}
		}

		private string SavePath
		{
			get { return savePath; }
			set { savePath = value;}
		}

		/// <summary>
		/// Creates the shared DRState and its wrapper on first use and ends any session a started
		/// job left open, so every caller may call BeginSession straight after.
		/// </summary>
		private void setupCommunication()
		{
			lock (this)
			{
				if (state == null)
					state = new DRState();
				if (state.CommunicationWrapper == null)
					state.CommunicationWrapper = new PCMCommunicationWrapper();
				if (endSessionCalled == false)
				{
					state.CommunicationWrapper.EndSession();
					endSessionCalled = true;
				}
			}
		}

		public void InitializeDRConn(IPCMNavigatorStructureObject nso)
		{
		}

		public bool IsNumberOfRecordingsAvailable(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			bool isAvailable = false;
			if (activeDRDispatcher != null)
			{
				try
				{
					DRState drState = null; //2.0.9: Skulle alltid ha varit null...
					isAvailable = activeDRDispatcher.IsNumberOfRecordingsAvailable(drState);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return isAvailable;
		}


		public int GetNumberOfRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ref bool boolPossiblyMore)
		{
			// Stays -1 when Dispose has cleared the dispatcher; boolPossiblyMore is then left
			// unchanged.
			int dRCount = -1;
			if (activeDRDispatcher != null)
			{
				try
				{
					// The user name from the "UMS" tool is passed to BeginSession with the
					// loopback address and a fixed client name; every session here is opened the
					// same way.
					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					// setupCommunication runs first so that state and the wrapper exist.
					// endSessionCalled is not touched, because the finally block below ends this
					// session.
					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					// Synchronous queries begin and end their session within the call, also when
					// the call in between throws.
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
					try
					{
						dRCount = activeDRDispatcher.GetNumberOfRecordings(state, ref boolPossiblyMore);
					}
					finally
					{
						state.CommunicationWrapper.EndSession();
					}

				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return dRCount;
		}

		/// <summary>
		/// Same open, query and end sequence as GetNumberOfRecordings; returns null when the
		/// dispatcher was cleared.
		/// </summary>
		public DataTable GetAvailableRecordingsData(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			DataTable drData = null;
			if (activeDRDispatcher != null)
			{
				try
				{
					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
					try
					{
						drData = activeDRDispatcher.GetAvailableRecordingsData(state);
					}
					finally
					{
						state.CommunicationWrapper.EndSession();
					}

				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return drData;
		}

		public bool IsExecuteManualTrigPossible(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			bool isPossible = false;
			if (activeDRDispatcher != null)
			{
				try
				{
					DRState drState = null; //2.0.9: Skulle alltid ha varit null...
					isPossible = activeDRDispatcher.IsExecuteManualTrigPossible(drState);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return isPossible;
		}

		/// <summary>
		/// Starts a manual trigger job. Only the status callback is registered, because
		/// JobStatusHandler is where an OK manual trigger ends the session and raises
		/// OnExecuteManualTrig.
		/// </summary>
		public void ExecuteManualTrig(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			if (activeDRDispatcher != null)
			{
				try
				{
					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
					// Callbacks, endSessionCalled and drJobType are all set before the job starts,
					// so a callback fired during ExecuteManualTrig already sees this job.
					activeDRDispatcher.PCMDRJobStatusEventHandler = new PCMDRJobStatusEvent(this.JobStatusHandler);
					endSessionCalled = false;
					drJobType = DRJobType.ManualTrig;
					activeDRDispatcher.ExecuteManualTrig(state);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
		}

		public bool IsClearLEDsPossible(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			bool isPossible = false;
			if (activeDRDispatcher != null)
			{
				try
				{
					DRState drState = null; //2.0.9: Skulle alltid ha varit null...
					isPossible = activeDRDispatcher.IsClearLEDsPossible(drState);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return isPossible;		
		}

		/// <summary>
		/// Starts an LED-clearing job. JobReadyEventHandler later ends the session and raises
		/// onClearLEDs, and JobStatusHandler ends it on a failure status.
		/// </summary>
		public void ClearLEDs(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			if (activeDRDispatcher != null)
			{
				try
				{
					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
					activeDRDispatcher.PCMDRJobReadyEventHandler = new PCMDRJobReadyEvent(this.JobReadyEventHandler);
					activeDRDispatcher.PCMDRJobStatusEventHandler = new PCMDRJobStatusEvent(this.JobStatusHandler);
					endSessionCalled = false;
					drJobType = DRJobType.ClearLeds;
					activeDRDispatcher.ClearLEDs(state);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
		}

		public bool IsUploadIEDRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			bool isPossible = false;
			if (activeDRDispatcher != null)
			{
				try
				{
					DRState drState = null; //2.0.9: Skulle alltid ha varit null...
					isPossible = activeDRDispatcher.IsUploadIEDRecordingSubsetPossible(drState);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return isPossible;
		}

		public void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, string strSavePath)
		{
			if (activeDRDispatcher != null)
			{
				try
				{
					// Both values are cleared first so that a null or empty strSavePath does not
					// reuse the path of an earlier call.
					activeDRDispatcher.RecordingPath = "";
					activeDRDispatcher.RecordingName = "";

					if ( (strSavePath != null) && !strSavePath.Equals(""))
					{
						// An existing directory is used as the target folder; any other path, a
						// file that does not exist yet included, is split into a folder and a
						// file name.
						if (Directory.Exists(strSavePath))
						{
							activeDRDispatcher.RecordingPath = strSavePath;
							activeDRDispatcher.RecordingName = "";
						}
						else
						{
							// For example, out\rec1 that does not exist yet gives the folder out
							// and the file name rec1.
							activeDRDispatcher.RecordingPath = Path.GetDirectoryName(strSavePath);
							activeDRDispatcher.RecordingName = Path.GetFileName(strSavePath);
						}
					}

					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
				
					activeDRDispatcher.PCMDRJobReadyEventHandler = new PCMDRJobReadyEvent(this.JobReadyEventHandler);
					activeDRDispatcher.PCMDRJobStatusEventHandler = new PCMDRJobStatusEvent(this.JobStatusHandler);
					// The saved callback is what deletes the recordings from the IED after a
					// successful save.
					activeDRDispatcher.PCMDRRecordingSavedEventHandler = new PCMDRRecordingSavedEvent(this.RecordingSavedHandler);
					endSessionCalled = false;
					SavePath = strSavePath;
					//2.0.34: changed to PCMDRJobType.UploadRecordingsNext from .UploadRecordings - single files 
					drJobType = DRJobType.UploadRecordingNext;
					activeDRDispatcher.UploadIEDRecordings(state, SavePath); 
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
		}

		/// <summary>
		/// Uploads only the listed recording ids. Path handling matches the other overload, but the
		/// job type UploadRecordings makes JobReadyEventHandler report one id and end the session
		/// only when a listener exists.
		/// </summary>
		public void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds, string strSavePath)
		{
			if (activeDRDispatcher != null)
			{
				try
				{
					activeDRDispatcher.RecordingPath = "";
					activeDRDispatcher.RecordingName = "";

					if ( (strSavePath != null) && !strSavePath.Equals(""))
					{
						if (Directory.Exists(strSavePath))
						{
							activeDRDispatcher.RecordingPath = strSavePath;
							activeDRDispatcher.RecordingName = "";
						}
						else
						{
							activeDRDispatcher.RecordingPath = Path.GetDirectoryName(strSavePath);
							activeDRDispatcher.RecordingName = Path.GetFileName(strSavePath);
						}
					}

					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
				
					activeDRDispatcher.PCMDRJobReadyEventHandler = new PCMDRJobReadyEvent(this.JobReadyEventHandler);
					activeDRDispatcher.PCMDRJobStatusEventHandler = new PCMDRJobStatusEvent(this.JobStatusHandler);
					activeDRDispatcher.PCMDRRecordingSavedEventHandler = new PCMDRRecordingSavedEvent(this.RecordingSavedHandler);
					endSessionCalled = false;
					SavePath = strSavePath;
					drJobType = DRJobType.UploadRecordings;
					activeDRDispatcher.UploadIEDRecordings(state, alRecordingIds, SavePath); //2.0.8: Ändrat!
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
		}


		public bool IsDeleteRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			bool isPossible = false;
			if (activeDRDispatcher != null)
			{
				try
				{
					DRState drState = null; //2.0.9: Skulle alltid ha varit null...
					isPossible = activeDRDispatcher.IsDeleteRecordingSubsetPossible(drState);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return isPossible;
		}

		/// <summary>
		/// Deletes without an id list. RecordingSavedHandler also calls it after a successful save,
		/// and it then replaces any running job's type and session.
		/// </summary>
		public void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			if (activeDRDispatcher != null)
			{
				try
				{
					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
					activeDRDispatcher.PCMDRJobReadyEventHandler = new PCMDRJobReadyEvent(this.JobReadyEventHandler);
					activeDRDispatcher.PCMDRJobStatusEventHandler = new PCMDRJobStatusEvent(this.JobStatusHandler);
					endSessionCalled = false;
					drJobType = DRJobType.DeleteRecordingsNext; //2.0.5: Ändrat
					activeDRDispatcher.DeleteRecordings(state);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
		}

		/// <summary>
		/// Deletes the listed ids; JobReadyEventHandler handles its job type, DeleteRecordings,
		/// exactly like DeleteRecordingsNext.
		/// </summary>
		public void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds)
		{
			if (activeDRDispatcher != null)
			{
				try
				{
					IPCMUserManagement ipm = (IPCMUserManagement)nsoSelectedObject.Kernel.GetToolDescriptorInstance("UMS");
					string uname = ipm.GetUserName();

					setupCommunication();
					state.NavigatorStructureObject = nsoSelectedObject;
					state.CommunicationWrapper.BeginSession(nsoSelectedObject, "127.0.0.1", "DRCommDispatcher", uname);
					activeDRDispatcher.PCMDRJobReadyEventHandler = new PCMDRJobReadyEvent(this.JobReadyEventHandler);
					activeDRDispatcher.PCMDRJobStatusEventHandler = new PCMDRJobStatusEvent(this.JobStatusHandler);
					endSessionCalled = false;
					drJobType = DRJobType.DeleteRecordings;
					activeDRDispatcher.DeleteRecordings(state, alRecordingIds);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
		}

		public bool IsMapFileAvailable(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			bool isAvailable = false;
			if (activeDRDispatcher != null)
			{
				try
				{
					DRState drState = null; //2.0.9: Skulle alltid ha varit null...
					isAvailable = activeDRDispatcher.IsMapFileAvailable(drState);
				}
				catch (System.Exception e)
				{
					throw new PCMToolException(e);
				}
			}
			return isAvailable;
		}

		/// <summary>
		/// Returns null for every object, whatever IsMapFileAvailable reports.
		/// </summary>
		public string GetMapFile(IPCMNavigatorStructureObject nsoSelectedObject)
		{
			return null;
		}
		/// <summary>
		/// Ends the session and drops the state, events and dispatcher. The empty catch absorbs the
		/// NullReferenceException raised when no request ever created the state, as well as any
		/// error from EndSession. The events and dispatcher are cleared either way, so later calls
		/// return their defaults.
		/// </summary>
		public void Dispose()
		{
			//Try to end session
			try
			{
				state.CommunicationWrapper.EndSession();
				state.CommunicationWrapper = null;
				state = null;//Added for making sure no threads are referenced anymore
			}
			catch 
			{
			}
			OnExecuteManualTrig = null;
			onClearLEDs = null;
			onDeleteRecording = null;
			onUploadIEDRecording = null;
			activeDRDispatcher = null;
		}
	}
}
