/*
 * Holds the details of one recording and copies them into a DataTable that stores recordings as
 * rows. CreateDataTableColumns has to run on a table before CreateDataTableRows, because the row
 * code writes to columns by the names the column code creates. CreateDataTableRows adds a new row
 * for this recording's identity, or updates the row that already has it. Integer fields use -1 and
 * string fields use the empty string to mean "not set". Values that are not set are skipped, so
 * the column default or the value already in the row stays.
 */
using System;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using System.Data;

namespace DRAVEVIO.PCM.DRCON
{
	public class RecordingInformationASerie:IRecordingInformation
	{
		/// <summary>
		/// -1 means "not set". CreateDataTableRows skips an integer still at -1, with one
		/// exception: recordingIdentity is always written, so an unset identity is stored as "-1".
		/// </summary>
		private int recordingIdentity = -1;
		private int samplingFrequency = -1;
		/// <summary>
		/// The constructor does not reset these two fields, so they keep -1 from their initializers
		/// until a setter is called.
		/// </summary>
		private int aIChannelsUsed = -1;
		private int bIChannelsUsed = -1;
		/// <summary>
		/// This is the only string field with a non-empty default, so CreateDataTableRows writes
		/// "DR" unless the caller sets it to the empty string.
		/// </summary>
		private string recorderId = "DR";
		/// <summary>
		/// An empty string means "not set" and is skipped when a row is written. A null string
		/// makes CreateDataTableRows throw when it reads Length.
		/// </summary>
		private string trigDateTime = "";
		private string trigChannel = "";
		private string recordingNumber = "";
		private int systemFreq = -1;
		private string totalRecordingTime = "";
		private string preTriggeringTimeSetting = "";
		private string postTriggeringTimeSetting = "";
		private string preTriggeringTime = "";
		private string postTriggeringTime = "";
		private string stationId = "";
		private string iEDNumber = "";
		private string iedName = "";
		private string iedType = "";
		private string objName = "";

		/// <summary>
		/// Sets every field it touches to the same value its initializer already gives. IEDNumber
		/// is assigned through its property, which has the same effect as assigning the field.
		/// </summary>
		public RecordingInformationASerie()
		{
			recordingIdentity = -1;
			samplingFrequency = -1;
			systemFreq = -1;
			recorderId = "DR";
			trigDateTime = "";
			trigChannel = "";
			recordingNumber = "";
			totalRecordingTime = "";
			preTriggeringTimeSetting = "";
			postTriggeringTimeSetting = "";
			preTriggeringTime = "";
			postTriggeringTime = "";
			stationId = "";
			IEDNumber = "";
			iedName = "";
			iedType = "";
			objName = "";
		}

		/// <summary>
		/// Does nothing, since the class holds only plain values.
		/// </summary>
		public virtual void Dispose()
		{}

		/// <summary>
		/// Property for getting and setting recordingIdentity
		/// </summary>
		public int RecordingIdentity
		{
			get
			{
				return recordingIdentity;
			}
			set
			{
				recordingIdentity = value;
			}
		}

		/// <summary>
		/// Property for getting and setting samplimgFrequency
		/// </summary>
		public int SamplingFrequency
		{
			get
			{
				return samplingFrequency;
			}
			set
			{
				samplingFrequency = value;
			}
		}

		/// <summary>
		/// Property for getting and setting AIChannelsUsed
		/// </summary>
		public int AIChannelsUsed
		{
			get
			{
				return aIChannelsUsed;
			}
			set
			{
				aIChannelsUsed = value;
			}
		}

		/// <summary>
		/// Property for getting and setting BIChannelsUsed
		/// </summary>
		public int BIChannelsUsed
		{
			get
			{
				return bIChannelsUsed;
			}
			set
			{
				bIChannelsUsed = value;
			}
		}

		/// <summary>
		/// Creates datatable columns for UploadRecording.
		/// </summary>
		/// <param name="dataTable">Reference to the table, the columns are inserted to.</param>
		public void CreateDataTableColumns(System.Data.DataTable dataTable)
		{
			// Every column is typed as string. Adding a column whose name already exists in the
			// table throws, so this should be called once per table. The ColumnName values must
			// match the names CreateDataTableRows writes to, for example "IEDnumber" and
			// "ObjectId".
			DataColumn drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			// This is the only column that rejects DBNull. It is safe because CreateDataTableRows
			// always writes the identity.
			drColumn.AllowDBNull = false;
			drColumn.Caption = "RecordingIdentity";
			drColumn.ColumnName = "RecordingIdentity";
			// "No-value" is what a new row shows for any field CreateDataTableRows skipped because
			// it was not set.
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "AI chs used";
			drColumn.ColumnName = "AIChsUsed";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "BI chs used";
			drColumn.ColumnName = "BIChsUsed";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Sampling Frequency";
			drColumn.ColumnName = "SamplingFrequency";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Line Frequency";
			// The SystemFreq property is shown to users under the caption "Line Frequency".
			drColumn.ColumnName = "SystemFreq";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Recorder ID";
			drColumn.ColumnName = "RecorderId";
			// This default matches the recorderId field default, so a new row shows "DR" whether
			// or not RecorderId was written.
			drColumn.DefaultValue = "DR";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Trigger Time";
			drColumn.ColumnName = "TrigDateTime";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Trigger Channel";
			drColumn.ColumnName = "TrigChannel";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Recording Number";
			drColumn.ColumnName = "RecordingNumber";
			// This column defaults to "1" rather than "No-value", so a recording with an empty
			// RecordingNumber appears as number 1 in a new row.
			drColumn.DefaultValue = "1";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "total Recording Time";
			drColumn.ColumnName = "TotalRecordingTime";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Pre Trig Recording Time";
			// PreTriggeringTime is written here, and PostTriggeringTime goes to
			// PostFaultRecordingTime in the next column.
			drColumn.ColumnName = "PreTrigRecordingTime";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Post Fault Recording Time";
			drColumn.ColumnName = "PostFaultRecordingTime";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Pre Trig Recording Time Setting";
			// The setting columns are separate from the measured-time columns. They receive
			// PreTriggeringTimeSetting and PostTriggeringTimeSetting.
			drColumn.ColumnName = "PreTrigRecordingTimeSetting";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Post Fault Recording Time Setting";
			drColumn.ColumnName = "PostFaultRecordingTimeSetting";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Station Id";
			drColumn.ColumnName = "StationId";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "IED Number";
			drColumn.ColumnName = "IEDnumber";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "IED Name";
			drColumn.ColumnName = "IEDname";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "IED Type";
			// IEDType is stored under the column name "IEDsourceType".
			drColumn.ColumnName = "IEDsourceType";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);

			drColumn = new DataColumn();

			drColumn.DataType = System.Type.GetType("System.String");
			drColumn.AllowDBNull = true;
			drColumn.Caption = "Object Name";
			// ObjectName is stored under the column name "ObjectId".
			drColumn.ColumnName = "ObjectId";
			drColumn.DefaultValue = "No-value";
			dataTable.Columns.Add(drColumn);
		}

		/// <summary>
		/// Creates datatablerows for UploadRecording.
		/// </summary>
		/// <param name="dataTable">Reference to the table, the columns are inserted to.</param>
		public void CreateDataTableRows(System.Data.DataTable dataTable)
		{
			System.Data.DataRow dataRow = null;
			// Builds a filter on the identity. For example, identity 7 gives
			// "RecordingIdentity=7", which is used to look for a row already written for this
			// recording.
			string identityFilter = "RecordingIdentity=" + recordingIdentity;
			System.Data.DataRow[] rows = dataTable.Select(identityFilter);
			// If several rows match, only the first is updated. With no match, NewRow creates a
			// row that has the table's columns and defaults but is not yet in the table.
			if (rows.Length > 0)
				dataRow = rows[0];
			else
				dataRow = dataTable.NewRow();


			// BeginEdit and EndEdit group all the field writes into one edit of the row.
			dataRow.BeginEdit();
			// Written unconditionally and converted to text, so an identity still at -1 is stored
			// as "-1".
			dataRow["RecordingIdentity"] = RecordingIdentity.ToString();
			// A skipped value keeps whatever the row already has: "No-value" in a new row, or the
			// earlier upload's value in an existing one.
			if (AIChannelsUsed != -1)
				dataRow["AIChsUsed"] = AIChannelsUsed.ToString();
			if (BIChannelsUsed != -1)
				dataRow["BIChsUsed"] = BIChannelsUsed.ToString();
			// The int is stored into a string column, which holds it as text, for example 1000
			// becomes "1000".
			if (SamplingFrequency != -1)
				dataRow["SamplingFrequency"] = SamplingFrequency;
			if (SystemFreq != -1)
				dataRow["SystemFreq"] = SystemFreq;
			// String fields are written only when non-empty. Clearing a property to "" cannot
			// erase a value already stored in an existing row.
			if (RecorderId.Length > 0)
				dataRow["RecorderId"] = RecorderId;
			if (TrigDateTime.Length > 0)
				dataRow["TrigDateTime"] = TrigDateTime;
			if (RecordingNumber.Length > 0)
				dataRow["RecordingNumber"] = RecordingNumber;
			if (SystemFreq != -1)
				dataRow["SystemFreq"] = SystemFreq;
			if (TotalRecordingTime.Length > 0)
				dataRow["TotalRecordingTime"] = TotalRecordingTime;
			if (TrigChannel.Length > 0)
				dataRow["TrigChannel"] = TrigChannel;
			if (PreTriggeringTime.Length > 0)
				dataRow["PreTrigRecordingTime"] = PreTriggeringTime;
			if (PostTriggeringTime.Length > 0)
				dataRow["PostFaultRecordingTime"] = PostTriggeringTime;
			if (PreTriggeringTimeSetting.Length > 0)
				dataRow["PreTrigRecordingTimeSetting"] = PreTriggeringTimeSetting;
			if (PostTriggeringTimeSetting.Length > 0)
				dataRow["PostFaultRecordingTimeSetting"] = PostTriggeringTimeSetting;
			if (StationId.Length > 0)
				dataRow["StationId"] = StationId;
			if (IEDNumber.Length > 0)
				dataRow["IEDnumber"] = IEDNumber;
			if (IEDName.Length > 0)
				dataRow["IEDname"] = IEDName;
			if (IEDType.Length > 0)
				dataRow["IEDsourceType"] = IEDType;
			if (ObjectName.Length > 0)
				dataRow["ObjectId"] = ObjectName;
			dataRow.EndEdit();
			// Only a newly created row needs adding. A row found by Select is already in the table
			// and was edited in place.
			if (rows.Length <= 0)
				dataTable.Rows.Add(dataRow);
		}
		/// <summary>
		/// IRecordingInformation.RecorderId implementation
		/// </summary>
		public string RecorderId
		{
			// Setting this to "" stops CreateDataTableRows from writing it, which leaves the "DR"
			// column default.
			get { return recorderId; }
			set { recorderId = value; }
		}

		/// <summary>
		/// IRecordingInformation.TrigDateTime implementation
		/// </summary>
		public string TrigDateTime
		{
			get
			{
				return trigDateTime;
			}
			set
			{
				trigDateTime = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.TrigChannel implementation
		/// </summary>
		public string TrigChannel
		{
			get
			{
				return trigChannel;
			}
			set
			{
				trigChannel = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.RecordingNumber implementation
		/// </summary>
		public string RecordingNumber
		{
			// When this is left empty, a new row shows the column default "1".
			get
			{
				return recordingNumber;
			}
			set
			{
				recordingNumber = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.SystemFreq implementation
		/// </summary>
		public int SystemFreq
		{
			// -1 means "not set", and CreateDataTableRows then leaves the SystemFreq column
			// unchanged.
			get
			{
				return systemFreq;
			}
			set
			{
				systemFreq = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.TotalRecordingTime implementation
		/// </summary>
		public string TotalRecordingTime
		{
			// Free text, stored as given. No parsing or unit conversion is done anywhere in this
			// class.
			get
			{
				return totalRecordingTime;
			}
			set
			{
				totalRecordingTime = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.PreTriggeringTimeSetting implementation
		/// </summary>
		public string PreTriggeringTimeSetting
		{
			// The setter accepts any string, including null, which CreateDataTableRows does not
			// handle.
			get
			{
				return preTriggeringTimeSetting;
			}
			set
			{
				preTriggeringTimeSetting = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.PostTriggeringTimeSetting implementation
		/// </summary>
		public string PostTriggeringTimeSetting
		{
			get
			{
				return postTriggeringTimeSetting;
			}
			set
			{
				postTriggeringTimeSetting = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.PreTriggeringTime implementation
		/// </summary>
		public string PreTriggeringTime
		{
			get
			{
				return preTriggeringTime;
			}
			set
			{
				preTriggeringTime = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.PostTriggeringTime implementation
		/// </summary>
		public string PostTriggeringTime
		{
			// Stored in the "PostFaultRecordingTime" column.
			get
			{
				return postTriggeringTime;
			}
			set
			{
				postTriggeringTime = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.StationId implementation
		/// </summary>
		public string StationId
		{
			// When non-empty it is copied as is into the StationId column.
			get
			{
				return stationId;
			}
			set
			{
				stationId = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.IEDNumber implementation
		/// </summary>
		public string IEDNumber
		{
			get
			{
				return iEDNumber;
			}
			set
			{
				iEDNumber = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.IEDType implementation
		/// </summary>
		public string IEDType
		{
			// Stored in the "IEDsourceType" column.
			get
			{
				return iedType;
			}
			set
			{
				iedType = value;
			}
		}

		/// <summary>
		/// IRecordingInformation.ObjectName implementation
		/// </summary>
		public string ObjectName
		{
			// Backed by objName and stored in the "ObjectId" column.
			get
			{
				return objName;
			}
			set
			{
				objName = value;
			}
		}
		/// <summary>
		/// IRecordingInformation.IEDName implementation
		/// </summary>
		public string IEDName
		{
			// Stored in the "IEDname" column. The name differs only in letter case from the
			// property.
			get
			{
				return iedName;
			}
			set
			{
				iedName = value;
			}
		}
	
	}
}
