// Stand-in for the dispatcher base library (DRAVEVIO.FI.DRCommDispatcherBase): the state of a
// session, the job status values and callbacks, and the base class that a relay family's
// dispatcher derives from. Ending an upload saves the recording as COMTRADE files.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Threading;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.FI.DRCommDispatcherBase
{
	/// <summary>
	/// jobFinish is a job's success and equals OK; every other value is a failure.
	/// </summary>
	public enum DRJobStatus
	{
		OK = 0,
		jobFinish = 0,
		ERROR,
		jobCanceled,
		jobNotPossible,
		jobError,
		jobCompleted,
		jobNotSupported
	}

	public delegate void PCMDRJobStatusEvent(DRJobStatus status);
	public delegate void PCMDRJobReadyEvent(DRJobStatus status);
	public delegate void PCMDRRecordingSavedEvent(DRJobStatus status);

	public class DRState
	{
		public PCMCommunicationWrapper CommunicationWrapper { get; set; }
		public IPCMNavigatorStructureObject NavigatorStructureObject { get; set; }
	}

	public abstract class DRCommDispatcherBase
	{
		protected DRState state;
		protected PCMCommunicationWrapper cw;
		protected COMTRADEData comtrade;
		protected ManualResetEvent singleShotEvent = new ManualResetEvent(false);
		protected ParameterJobStatus jobStatus;
		protected PCMParameterDescription[] jobDesc;
		protected bool stopRequest = false;

		protected DRCommDispatcherBase()
		{
			comtrade = new COMTRADEData();
		}

		public DRState State
		{
			get { return state; }
			set { state = value; }
		}

		public string ActiveRecordID { get; set; }
		public string RecordingPath { get; set; }
		public string RecordingName { get; set; }
		public PCMDRJobStatusEvent PCMDRJobStatusEventHandler { get; set; }
		public PCMDRJobReadyEvent PCMDRJobReadyEventHandler { get; set; }
		public PCMDRRecordingSavedEvent PCMDRRecordingSavedEventHandler { get; set; }

		public abstract bool IsNumberOfRecordingsAvailable(DRState state);
		public abstract int GetNumberOfRecordings(DRState state, ref bool boolPossiblyMore);
		public abstract DataTable GetAvailableRecordingsData(DRState state);
		public abstract bool IsExecuteManualTrigPossible(DRState state);
		public abstract void ExecuteManualTrig(DRState state);
		public abstract bool IsClearLEDsPossible(DRState state);
		public abstract void ClearLEDs(DRState state);
		public abstract bool IsUploadIEDRecordingSubsetPossible(DRState state);
		public abstract void UploadIEDRecordings(DRState state, string strSavePath);
		public abstract void UploadIEDRecordings(DRState state, ArrayList alRecordingIds, string strSavePath);
		public abstract bool IsDeleteRecordingSubsetPossible(DRState state);
		public abstract void DeleteRecordings(DRState state);
		public abstract void DeleteRecordings(DRState state, ArrayList alRecordingIds);
		public abstract bool IsMapFileAvailable(DRState state);
		public abstract string GetMapFile(DRState state);
		public abstract void DeleteRecordings(ArrayList alRecordingsIds);

		/// <summary>
		/// Ready callback of a read job: keeps the data and releases the waiter on a final status.
		/// </summary>
		protected void readReady(ParameterJobStatus status, PCMParameterDescription[] data)
		{
			jobStatus = status;
			jobDesc = data;
			if (status != ParameterJobStatus.JobNeedMoreData)
				singleShotEvent.Set();
		}

		/// <summary>
		/// Status callback of a read job: an error releases the waiter at once.
		/// </summary>
		protected void readStatusReady(ParameterJobStatus status, PCMParameterDescription[] data, int index, int total)
		{
			jobStatus = status;
			if (status == ParameterJobStatus.JobError)
				singleShotEvent.Set();
		}

		protected void sendStatus(DRJobStatus status)
		{
			if (PCMDRJobStatusEventHandler != null)
				PCMDRJobStatusEventHandler(status);
		}

		/// <summary>
		/// Ends an upload: saves the recording as &lt;name&gt;.cfg and &lt;name&gt;.dat in
		/// RecordingPath, then reports it ready and saved; a failed save is reported as ERROR.
		/// </summary>
		protected void sendData(DRJobStatus status)
		{
			string name = Path.GetFileNameWithoutExtension(RecordingName ?? "");
			if (name.Length == 0)
			{
				TimeStamp t = comtrade.TriggerPointTimeStamp;
				name = string.Format("{0}_{1:0000}{2:00}{3:00}_{4:00}{5:00}{6:00}", comtrade.DeviceID, t.Year, t.Month, t.Day, t.Hour, t.Minutes, Math.Floor(t.Seconds));
			}
			try
			{
				comtrade.Save(Path.Combine(RecordingPath ?? "", name));
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				if (PCMDRRecordingSavedEventHandler != null)
					PCMDRRecordingSavedEventHandler(DRJobStatus.ERROR);
				return;
			}
			if (PCMDRJobReadyEventHandler != null)
				PCMDRJobReadyEventHandler(status);
			if (PCMDRRecordingSavedEventHandler != null)
				PCMDRRecordingSavedEventHandler(DRJobStatus.OK);
		}

		/// <summary>
		/// Gives digital channel k the bit k of the value.
		/// </summary>
		protected void decodeDigitalSample(int value)
		{
			for (int k = 0; k < comtrade.DigitalChannelCount; k++)
				comtrade.AddDigitalSample(k, (value >> k) & 1);
		}
	}
}
