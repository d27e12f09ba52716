// Stand-in for the PCM host's disturbance-recorder interfaces: what the host calls on a
// dispatcher plug-in, and the collection that turns recording information into a table.
using System.Collections;
using System.Data;

namespace DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces
{
	public delegate void ExecuteManualTrigHandler(IPCMNavigatorStructureObject nso);
	public delegate void ClearLEDsHandler(IPCMNavigatorStructureObject nso);
	public delegate void DeleteRecordingHandler(IPCMNavigatorStructureObject nso);
	public delegate void UploadIEDRecordingHandler(IPCMNavigatorStructureObject nso, string recordId);

	public interface IPCMDRDispatcher
	{
		event ExecuteManualTrigHandler OnExecuteManualTrig;
		event ClearLEDsHandler onClearLEDs;
		event DeleteRecordingHandler onDeleteRecording;
		event UploadIEDRecordingHandler onUploadIEDRecording;

		void InitializeDRConn(IPCMNavigatorStructureObject nso);
		bool IsNumberOfRecordingsAvailable(IPCMNavigatorStructureObject nsoSelectedObject);
		int GetNumberOfRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ref bool boolPossiblyMore);
		DataTable GetAvailableRecordingsData(IPCMNavigatorStructureObject nsoSelectedObject);
		bool IsExecuteManualTrigPossible(IPCMNavigatorStructureObject nsoSelectedObject);
		void ExecuteManualTrig(IPCMNavigatorStructureObject nsoSelectedObject);
		bool IsClearLEDsPossible(IPCMNavigatorStructureObject nsoSelectedObject);
		void ClearLEDs(IPCMNavigatorStructureObject nsoSelectedObject);
		bool IsUploadIEDRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject);
		void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, string strSavePath);
		void UploadIEDRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds, string strSavePath);
		bool IsDeleteRecordingSubsetPossible(IPCMNavigatorStructureObject nsoSelectedObject);
		void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject);
		void DeleteRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ArrayList alRecordingIds);
		bool IsMapFileAvailable(IPCMNavigatorStructureObject nsoSelectedObject);
		string GetMapFile(IPCMNavigatorStructureObject nsoSelectedObject);
	}

	public interface IRecordingInformation
	{
		void CreateDataTableColumns(DataTable dataTable);
		void CreateDataTableRows(DataTable dataTable);
	}

	/// <summary>
	/// The table takes its columns from the first item, then every item's rows; it is empty when
	/// the collection holds none.
	/// </summary>
	public class RecordingInformationCollection
	{
		private ArrayList items = new ArrayList();

		public void Add(IRecordingInformation item)
		{
			items.Add(item);
		}

		public void Clear()
		{
			items.Clear();
		}

		public DataTable GetDataTable()
		{
			DataTable dataTable = new DataTable();
			if (items.Count > 0)
				((IRecordingInformation)items[0]).CreateDataTableColumns(dataTable);
			foreach (IRecordingInformation item in items)
				item.CreateDataTableRows(dataTable);
			return dataTable;
		}
	}
}
