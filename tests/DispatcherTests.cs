/*
 * Exercises the A-series dispatcher end to end. Each test writes a relay file into its own
 * temporary folder, builds the same station/IED tree the example host builds, and records
 * dispatcher events as strings for comparison. Connect must run before any dispatcher call because
 * it creates ied, relay and dispatcher. Tests reach their cases by overriding or dropping one
 * default relay variable, then check the COMTRADE files written, the events fired, relay variables
 * and the recording count. The last two tests drive RecordingInformationASerie and ASerieHeader
 * directly, without a relay or dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.Utility.Exceptions;
using Xunit;

namespace DRAVEVIO.PCM.DRCON.Tests
{
	/// <summary>
	/// The jobs of the dispatcher, joined to the host's tree and a relay as the host joins them.
	/// </summary>
	public class DispatcherTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so every test gets its own GUID-named folder
		/// and parallel tests never share relay or output files.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
		private readonly List<string> events = new List<string>();
		private NavigatorStructureObject ied;
		private SimulatedRelay relay;
		private IPCMDRDispatcher dispatcher;

		public DispatcherTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			(dispatcher as IDisposable)?.Dispose();
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// A station holding an IED whose relay has one recording of two blocks, its variables
		/// changed by NAME=VALUE, or dropped by -NAME.
		/// </summary>
		private void Connect(params string[] changes)
		{
			// The defaults describe the relay in the state most tests expect. A test that needs
			// another state passes an override instead of editing this table, because the
			// assertions of every other test depend on these values.
			Dictionary<string, string> variables = new Dictionary<string, string>
			{
				{ "000M011", "500" }, { "000M012", "401" }, { "000M013", "15" }, { "000M014", "3" },
				{ "000M015", "1000" }, { "000M016", "1" }, { "000M017", "1" }, { "000M018", "DR01" },
				{ "000M019", "50" }, { "000M020", "Feeder" }, { "F", "Relay" }, { "000V246", "0" },
				{ "000V240", "80" }, { "000V249", "0" }, { "000V248", "26-01-01 00.00;01.000 1 0001" },
				{ "000V252", "2.5" }, { "000V253", "2.5" }, { "000V254", "2.5" }, { "000V255", "1" },
				{ "000M060", "IL1" }, { "000M061", "IL2" }, { "000M062", "IL3" }, { "000M063", "U0" },
				{ "000M080", "100,A" }, { "000M081", "100,A" }, { "000M082", "100,A" }, { "000M083", "20,kV" },
				{ "000M040", "Start" }, { "000M041", "Trip" }
			};
			foreach (string change in changes)
			{
				// "-NAME" drops a variable. Otherwise the key is the text before the first '=' and
				// the value is everything after it, so a value with spaces, like the one for
				// 000V248, survives intact.
				if (change.StartsWith("-"))
					variables.Remove(change.Substring(1));
				else
					variables[change.Split('=')[0]] = change.Substring(change.IndexOf('=') + 1);
			}
			string file = Path.Combine(folder, "relay.txt");
			// The two DATA lines are appended after all variables; the upload tests expect exactly
			// two .dat rows from them.
			File.WriteAllLines(file, variables.Select(v => v.Key + "=" + v.Value)
				.Concat(new[] { "DATA=000100020003000400", "DATA=0010002000300040FF" }));

			PCMKernel kernel = new PCMKernel();
			kernel.RegisterTool("UMS", new UserManagement());
			NavigatorStructureObject station = new NavigatorStructureObject("North", DataStructureObjectType.SubstationConfig, null, kernel);
			ied = new NavigatorStructureObject("Bay 3", DataStructureObjectType.IEDConfig, station, kernel);
			relay = SimulatedRelay.Load(file);
			ied.Relay = relay;
			dispatcher = new DRCommDispatcherASerie();
			// No onClearLEDs handler is attached, so events holds only trigger, delete and upload
			// reports, in the order they fire.
			dispatcher.OnExecuteManualTrig += nso => events.Add("trig " + nso.Caption);
			dispatcher.onDeleteRecording += nso => events.Add("delete " + nso.Caption);
			dispatcher.onUploadIEDRecording += (nso, id) => events.Add("upload " + nso.Caption + " " + (id ?? "end"));
		}

		private int Count()
		{
			// The flag starts as true, so the assertion proves that the dispatcher cleared it
			// rather than left it untouched.
			bool possiblyMore = true;
			int count = dispatcher.GetNumberOfRecordings(ied, ref possiblyMore);
			Assert.False(possiblyMore);
			return count;
		}

		[Fact]
		public void NumberOfRecordingsIsReadFromTheRelay()
		{
			Connect("000M016=1");
			Assert.True(dispatcher.IsNumberOfRecordingsAvailable(ied));
			Assert.Equal(1, Count());
		}

		[Fact]
		public void RecordingInformationDescribesTheRecording()
		{
			Connect();
			DataRow row = dispatcher.GetAvailableRecordingsData(ied).Rows.Cast<DataRow>().Single();
			Assert.Equal("01/01/2026,00:00:01.000000", row["TrigDateTime"]);
			Assert.Equal("0", row["TrigChannel"]);
			Assert.Equal("10", row["TotalRecordingTime"]);
			Assert.Equal("2.0", row["PreTrigRecordingTime"]);
			Assert.Equal("8.0", row["PostFaultRecordingTime"]);
			Assert.Equal("20%", row["PreTrigRecordingTimeSetting"]);
			Assert.Equal("80%", row["PostFaultRecordingTimeSetting"]);
			Assert.Equal("North", row["StationId"]);
			Assert.Equal("Bay 3", row["IEDname"]);
			Assert.Equal("15", row["AIChsUsed"]);
		}

		[Fact]
		public void ManualTriggerWritesAndReportsThenIsNotPossibleWhileTheRecorderIsBusy()
		{
			Connect();
			Assert.True(dispatcher.IsExecuteManualTrigPossible(ied));
			dispatcher.ExecuteManualTrig(ied);
			Assert.Equal(new[] { "trig Bay 3" }, events);
			// After the trigger, the relay variable reads "4". Setting it to "2", which the test
			// treats as a busy recorder, makes the second call fire no event and leave the value
			// alone.
			Assert.Equal("4", relay.Read("000V246"));

			relay.Write("000V246", "2");
			dispatcher.ExecuteManualTrig(ied);
			Assert.Equal(new[] { "trig Bay 3" }, events);
			Assert.Equal("2", relay.Read("000V246"));
		}

		[Fact]
		public void UploadWritesComtradeFilesThenDeletesTheRecording()
		{
			Connect();
			dispatcher.UploadIEDRecordings(ied, folder);

			// "6,4A,2D" counts four analog and two digital channels. With a single sampling rate,
			// the line "1000,2" ends at the total sample count, 2.
			Assert.Equal(new[]
			{
				"North,DR01,1999", "6,4A,2D",
				"1,IL1,,,A,2,0,0,-99999,99999,1,1,P", "2,IL2,,,A,2,0,0,-99999,99999,1,1,P",
				"3,IL3,,,A,2,0,0,-99999,99999,1,1,P", "4,U0,,,kV,1,0,0,-99999,99999,1,1,P",
				"1,Start,,,0", "2,Trip,,,0", "50", "1", "1000,2",
				"31/12/2025,23:59:59.000000", "01/01/2026,00:00:01.000000", "ASCII", "1"
			}, File.ReadAllLines(Path.Combine(folder, "DR01_20260101_000001.cfg")));
			// The time column comes from Save: 0 for the first sample, then one period of 1000000
			// / 1000 = 1000 microseconds for the second. The two digital values close each row.
			Assert.Equal(new[] { "1,0,28,57,85,113,0,0", "2,1000,453,905,1358,1810,1,1" },
				File.ReadAllLines(Path.Combine(folder, "DR01_20260101_000001.dat")));
			// Each record is reported with its ID, then the null ID shows as "end", and only after
			// that comes the delete; the count then drops to 0.
			Assert.Equal(new[] { "upload Bay 3 1", "upload Bay 3 end", "delete Bay 3" }, events);
			Assert.Equal(0, Count());
		}

		[Fact]
		public void UploadWithFewerThanFourAnalogChannelsKeepsTheirSamplesOnly()
		{
			Connect("000M013=3");
			dispatcher.UploadIEDRecordings(ied, folder);

			// With this override only two analog channels reach the file. Each .dat row keeps the
			// index, the time, the first two analog values and the digital values.
			Assert.Equal("4,2A,2D", File.ReadAllLines(Path.Combine(folder, "DR01_20260101_000001.cfg"))[1]);
			Assert.Equal(new[] { "1,0,28,57,0,0", "2,1000,453,905,1,1" },
				File.ReadAllLines(Path.Combine(folder, "DR01_20260101_000001.dat")));
		}

		[Fact]
		public void UploadWithNoUploadListenerStillSavesAndDeletes()
		{
			Connect();
			// A fresh dispatcher with only a delete handler shows that saving and deleting go
			// ahead without an upload subscriber.
			dispatcher = new DRCommDispatcherASerie();
			dispatcher.onDeleteRecording += nso => events.Add("delete " + nso.Caption);
			dispatcher.UploadIEDRecordings(ied, folder);

			Assert.True(File.Exists(Path.Combine(folder, "DR01_20260101_000001.dat")));
			Assert.Equal(new[] { "delete Bay 3" }, events);
		}

		[Theory]
		[InlineData("", "DR01_20260101_000001.dat")]
		[InlineData("selected.cfg", "selected.dat")]
		public void UploadOfSelectedRecordingsReportsOnce(string target, string saved)
		{
			Connect();
			dispatcher.UploadIEDRecordings(ied, new ArrayList { 1 }, Path.Combine(folder, target));

			Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, saved)).Length);
			// Unlike the whole-recorder upload, the selected upload reports its record once and
			// sends no null end event before the delete.
			Assert.Equal(new[] { "upload Bay 3 1", "delete Bay 3" }, events);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void DeleteClearsTheMemoryAndReports(bool selected)
		{
			Connect();
			if (selected)
				dispatcher.DeleteRecordings(ied, new ArrayList { 1 });
			else
				dispatcher.DeleteRecordings(ied);

			Assert.Equal(new[] { "delete Bay 3" }, events);
			Assert.Equal(0, Count());
		}

		[Fact]
		public void ClearLEDsAndMapFileAreNotOfferedByThisRelay()
		{
			Connect();
			Assert.False(dispatcher.IsClearLEDsPossible(ied));
			Assert.False(dispatcher.IsMapFileAvailable(ied));
			Assert.Null(dispatcher.GetMapFile(ied));
		}

		[Fact]
		public void DisposeLetsGoOfTheInnerDispatcherAndTheHandlers()
		{
			Connect();
			((IDisposable)dispatcher).Dispose();
			bool possiblyMore = false;
			// After Dispose the count comes back as -1 and deletion fires nothing. The relay
			// variable still reads "1", so the disposed dispatcher no longer reaches the relay.
			Assert.Equal(-1, dispatcher.GetNumberOfRecordings(ied, ref possiblyMore));
			dispatcher.DeleteRecordings(ied);
			Assert.Empty(events);
			Assert.Equal("1", relay.Read("000M016"));
		}

		[Fact]
		public void ARelayLackingAVariableIsACommunicationError()
		{
			Connect("-000M016");
			// A missing relay variable surfaces as a PCMToolException carrying "Communication
			// error!", not as a lookup exception.
			Assert.Equal("Communication error!", Assert.Throws<PCMToolException>(() => Count()).Message);
		}

		[Fact]
		public void UploadToANewFileNameSavesUnderThatName()
		{
			Connect();
			dispatcher.UploadIEDRecordings(ied, Path.Combine(folder, "feeder.cfg"));

			Assert.Equal(2, File.ReadAllLines(Path.Combine(folder, "feeder.dat")).Length);
			Assert.Equal(0, Count());
		}

		[Fact]
		public void UploadIntoAMissingFolderFailsAndKeepsTheRecording()
		{
			Connect();
			// Saving into a folder that does not exist throws before any event. The recording
			// stays on the relay, so deletion happens only after the files are saved.
			Assert.Throws<PCMToolException>(() => dispatcher.UploadIEDRecordings(ied, Path.Combine(folder, "missing", "feeder")));
			Assert.Empty(events);
			Assert.Equal(1, Count());
		}

		[Fact]
		public void NoRecordingsGiveAnEmptyTable()
		{
			Connect("000M016=0");
			Assert.Equal(0, dispatcher.GetAvailableRecordingsData(ied).Rows.Count);
		}

		[Theory]
		[InlineData("0010", "4")]
		[InlineData("0002", "1")]
		public void TheTriggerWordNamesTheTriggeringChannel(string word, string channel)
		{
			Connect("000V248=26-01-01 00.00;01.000 1 " + word);
			Assert.Equal(channel, dispatcher.GetAvailableRecordingsData(ied).Rows[0]["TrigChannel"]);
		}

		[Fact]
		public void UpdatingARowKeepsTheFieldsThatAreNotSet()
		{
			DataTable table = new DataTable();
			// Rows are matched by RecordingIdentity. The second object updates the existing row,
			// fields it leaves unset keep their earlier values, a field never set reads
			// "No-value", and the number 50 is stored as the text "50".
			RecordingInformationASerie first = new RecordingInformationASerie { RecordingIdentity = 1, TrigChannel = "2", IEDNumber = "7", SystemFreq = 50 };
			first.CreateDataTableColumns(table);
			first.CreateDataTableRows(table);
			new RecordingInformationASerie { RecordingIdentity = 1, TrigChannel = "3" }.CreateDataTableRows(table);

			DataRow row = table.Rows.Cast<DataRow>().Single();
			Assert.Equal("3", row["TrigChannel"]);
			Assert.Equal("7", row["IEDnumber"]);
			Assert.Equal("50", row["SystemFreq"]);
			Assert.Equal("No-value", row["StationId"]);
		}

		[Fact]
		public void HeaderParseReadsTheBigEndianLayout()
		{
			MemoryStream bytes = new MemoryStream();
			// The helper writes each int as two bytes, high byte first. The raw Write calls insert
			// byte groups that do not fit that two-byte pattern.
			Action<int[]> words = values => { foreach (int v in values) { bytes.WriteByte((byte)(v >> 8)); bytes.WriteByte((byte)v); } };
			words(new[] { 0, 0x0004, 0, 0x0010, 0 });
			bytes.Write(new byte[] { 0, 0x03 }, 0, 2);
			words(new[] { 0, 32, 0, 100, 0, 2000, 0 });
			bytes.Write(new byte[] { 0, 0x01, 0xEA, 0xDE }, 0, 4);
			words(new[] { 45250 });
			bytes.Write(new byte[] { 0, 0x98, 0xF3, 0xEF }, 0, 4);
			words(new[] { 0, 3 });

			ASerieHeader header = new ASerieHeader();
			header.Parse(new PCMFileDescription { Bytes = bytes.ToArray() });
			Assert.Equal(3, header.TriggeringChannelA);
			Assert.Equal(5, header.TriggeringChannelD);
			Assert.Equal(1, header.TriggeringExternal);
			Assert.Equal(new[] { 32, 100, 2000, 3 }, new[] { header.TaskSamples, header.TriggeringPoint, header.RecordingLength, header.UsedAnalogChannels });
			Assert.True(header.ExtensionRecording);
			TimeStamp t = header.TriggeringTime;
			Assert.Equal(new[] { 2024, 3, 15, 10, 30 }, new[] { t.Year, t.Month, t.Day, t.Hour, t.Minutes });
			Assert.Equal(45.25m, t.Seconds);
		}
	}
}
