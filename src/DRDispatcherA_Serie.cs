/*
 * Reads a disturbance recorder through parameter read and write jobs, and turns the answers into
 * COMTRADE data and a one-row recording-information table. Each public command stores the DRState
 * and its communication wrapper in cw, then runs a blocking sequence: build a
 * PCMParameterDescription array, set the retry count and delay, register ready and status
 * callbacks on cw, reset a ManualResetEvent, start the job, and wait with a timeout until a
 * callback sets the event and the status. readInformation must run before Upload, because it fills
 * parameterTable and sets the channel masks, scaling and data format that decodeData later uses.
 * Upload then alternates single reads of 000V247 and 000V248, decoding each answer as one
 * five-field sample record, until the device returns an empty value.
 */
using System;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Contexts;

using System.Collections;

using DRAVEVIO.PCM.Utility;
using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using DRAVEVIO.PCM.PCMInterfaces.Tools.DRInterfaces;
using DRAVEVIO.PCM.Communication;
using DRAVEVIO.FI.DRCommDispatcherBase;
using DRAVEVIO.PCM.Utility.Exceptions;

namespace DRAVEVIO.PCM.DRCON
{    
    /// <summary>
    /// Each command replaces the handlers registered on cw, so a device answer reaches the callback
    /// set by the most recent job start.
    /// </summary>
    internal class DRDispatcherA_Serie : DRCommDispatcherBase, IDisposable
    {
        /// <summary>
        /// Request array of the current job; each method replaces it before starting a read or
        /// write, and readParameter rebuilds it for a single re-read.
        /// </summary>
        protected PCMParameterDescription[] pdata;
        /// <summary>
        /// Parameter that readParameter requests again after a JobNeedMoreData answer; the ready
        /// callbacks store it before retrying.
        /// </summary>
        protected volatile PCMParameterDescription currentParameter = null;
        /// <summary>
        /// Bit masks taken from 000M013 and 000M014 by readInformationReady; bits 0 to 3 of aCount
        /// and bits 0 to 7 of dCount mark the active analog and digital channels.
        /// </summary>
        protected int aCount;
        protected int dCount;
        /// <summary>
        /// Number of set bits in those masks, counted by readChannelInformation; the channel arrays
        /// and decodeData positions are sized by these counts, not by the raw masks.
        /// </summary>
        protected int realACount, realDCount;        
        /// <summary>
        /// Position within a five-field sample record: 0 to 3 are analog and 4 is digital;
        /// decodeData wraps it back to 0 after position 4.
        /// </summary>
        protected volatile int channelCounter;
        /// <summary>
        /// Value of 000M012; decodeData decodes analog fields only for 401 and 402.
        /// </summary>
        protected volatile int dataFormat;
        /// <summary>
        /// One entry per active analog channel, holding 20 times the 000V25x value; used as the
        /// divisor for ChannelMultiplier.
        /// </summary>
        protected double[] scalingFactors;
        /// <summary>
        /// One entry per active analog channel, holding 20·√2 (about 28.284); decodeData multiplies
        /// each raw hex sample by it.
        /// </summary>
        protected double[] channelConstant;

        /// <summary>
        /// Maps each parameter name to the value the device returned; defineParameters fills it,
        /// and readInformation and decodeInformation read from it.
        /// </summary>
        protected Hashtable parameterTable;
        protected ASerieHeader header;
        /// <summary>
        /// readEvent signals the end of read jobs handled by this class's own callbacks, and
        /// writeEvent the end of write jobs; both are manual-reset, so each job resets its event
        /// before it starts.
        /// </summary>
        protected ManualResetEvent readEvent;
        protected ManualResetEvent writeEvent;
        /// <summary>
        /// Status of the last sample read, stored by readRecordingReady and restartReadingReady and
        /// checked after their waits.
        /// </summary>
        protected ParameterJobStatus parameterJobStatus;
        protected volatile FileJobStatus fileJobStatus;
        protected PCMParameterDescription pdV247=null;
        protected PCMParameterDescription pdV248=null;
        protected PCMFileDescription headerFile=null;
        protected ManualResetEvent fileEvent=null;
        private int sampleLines = 0;
        private bool stopReading = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public DRDispatcherA_Serie()
        {           
            // The events start unsignalled; every waiting method resets them again before its job.
            channelCounter = 0;        
            parameterTable = new Hashtable();
            header = new ASerieHeader();
            readEvent = new ManualResetEvent(false);
            writeEvent = new ManualResetEvent(false);
            fileEvent = new ManualResetEvent(false);
        }

        #region menucommands
        public override bool IsNumberOfRecordingsAvailable(DRState state)
        {
            return true;
        }

        /// <summary>
        /// Stores the state and wrapper before delegating, because the inner overload communicates
        /// only through cw.
        /// </summary>
        public override int GetNumberOfRecordings(DRState state, ref bool boolPossiblyMore)
        {            
            int numberOfRecordings = 0;            
            this.State = state;            
            cw = state.CommunicationWrapper;            
            numberOfRecordings = this.GetNumberOfRecordings(state.NavigatorStructureObject, ref boolPossiblyMore);
            return numberOfRecordings;            
        }

        /// <summary>
        /// readInformationReady writes into comtrade, so comtrade must already be set when this
        /// runs; the result is the one-row table, or an empty table when 000M016 reads 0.
        /// </summary>
        public override DataTable GetAvailableRecordingsData(DRState state)
        {            
            this.State = state;
            cw = state.CommunicationWrapper;
            return readInformation();            
        }

        public override bool IsExecuteManualTrigPossible(DRState state)
        {            
            return true;            
        }

        /// <summary>
        /// remoteTriggering declines to trigger when 000V246 does not read as 0.
        /// </summary>
        public override void ExecuteManualTrig(DRState state)
        {            
            this.State = state;
            cw = state.CommunicationWrapper;
            this.remoteTriggering();            
        }

        public override bool IsClearLEDsPossible(DRState state)
        {            
            return false;
        }

        /// <summary>
        /// Does nothing; IsClearLEDsPossible returns false.
        /// </summary>
        public override void ClearLEDs(DRState state)
        {            
        }

        public override bool IsUploadIEDRecordingSubsetPossible(DRState state)
        {
            return true;
        }

        /// <summary>
        /// Creates a fresh COMTRADEData of the DAT file type first, because readInformation and the
        /// channel read add the channels, rates and trigger time to it, and Upload then adds the
        /// samples.
        /// </summary>
        public override void UploadIEDRecordings(DRState state, string strSavePath)
        {
            State = state;
            cw = state.CommunicationWrapper;            
            comtrade = new COMTRADEData();            
            comtrade.COMTRADEDataFileType = DataFileType.FileTypeDAT;            
            this.readInformation();
            this.Upload();
        }

        /// <summary>
        /// Same sequence as the overload above: a new DAT-type COMTRADEData, then readInformation,
        /// then Upload.
        /// </summary>
        public override void UploadIEDRecordings(DRState state, ArrayList alRecordingIds, string strSavePath)
        {
            State = state;
            cw = state.CommunicationWrapper;
            comtrade = new COMTRADEData();            
            comtrade.COMTRADEDataFileType = DataFileType.FileTypeDAT;            
            this.readInformation();
            this.Upload();
        }

        public override bool IsDeleteRecordingSubsetPossible(DRState state)
        {
            return true;
        }

        /// <summary>
        /// Passes an empty list; the inner DeleteRecordings writes the same request whatever list
        /// it gets.
        /// </summary>
        public override void DeleteRecordings(DRState state)
        {
            State = state;
            cw = state.CommunicationWrapper;
            this.DeleteRecordings(new ArrayList());
        }

        public override void DeleteRecordings(DRState state, ArrayList alRecordingIds)
        {
            State = state;
            cw = state.CommunicationWrapper;
            this.DeleteRecordings(alRecordingIds);
        }

        public override bool IsMapFileAvailable(DRState state)
        {
            return false;
        }
        
        public override string GetMapFile(DRState state)
        {           
            return (null);
        }

        /// <summary>
        /// Writes "0" to 000V246 and waits for writeReady or writeStatus to store jobStatus and set
        /// writeEvent. It uses four tries 3 s apart and a 12 s wait; the VL branch raises these to
        /// nine tries, 10 s apart, and a 90 s wait.
        /// </summary>
        public override void DeleteRecordings(ArrayList alRecordingsIds)
        {            
            pdata = new PCMParameterDescription[1];
            pdata[0] = new PCMParameterDescription("000V246", "0");

            bool deviceIsVL = false;

            try
            {
                // Any error from the VL check is swallowed, and the non-VL settings stay in force.
                deviceIsVL = this.IsParentVLDialup(state.NavigatorStructureObject);
            }
            catch { }

            cw.RetryCount = 4;
            cw.RetryDelay = 3000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(writeReady);
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(writeStatus);
            // Reset before the job starts, so a signal left over from an earlier job cannot end
            // this wait early.
            writeEvent.Reset();
            this.cw.StartParameterWriteJob(pdata, ParameterJobControl.JobWaitingForCompletion);
            bool result = false;
            if (deviceIsVL)
                result = writeEvent.WaitOne(90000, false);
            else
                result = writeEvent.WaitOne(12000, false);

            // jobStatus is read only after the wait, because the callbacks store it before they
            // set the event.
            if (result)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.JobError:
                        throw new PCMToolException("Communication error!");

                    case ParameterJobStatus.JobDone:
                        // The memory is cleared: the caller waits for the ready event.
                        if (PCMDRJobReadyEventHandler != null)
                            PCMDRJobReadyEventHandler(DRJobStatus.jobFinish);
                        break;

                    // Any status other than error or done is thrown with its name as the message.
                    default:
                        throw new PCMToolException(jobStatus.ToString());
                }
            }
            else
            {
                // A timed-out wait throws here; nothing in this method stops the job that was
                // started.
                throw new PCMToolException("Timeout when trying to clear DR memory!");
            }//if (result)
        }

        /// <summary>
        /// Reads 000M016 through the base-class callbacks readReady and readStatusReady, which end
        /// the wait on singleShotEvent; the first value in jobDesc is parsed as the count. The
        /// initial -1 is never returned, because every path that does not parse a count throws:
        /// error, other statuses, an empty answer and a 25 s timeout.
        /// </summary>
        public int GetNumberOfRecordings(IPCMNavigatorStructureObject nsoSelectedObject, ref bool boolPossiblyMore)
        {            
            int numberOfRecordings = -1;            
            PCMParameterDescription[] p = new PCMParameterDescription[1];
            p[0] = new PCMParameterDescription("000M016");
            bool deviceIsVL = false;

            try
            {
                deviceIsVL = this.IsParentVLDialup(state.NavigatorStructureObject);
            }
            catch { }
            cw.RetryCount = 5;
            cw.RetryDelay = 5000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }            
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(this.readReady);
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(this.readStatusReady);            
            singleShotEvent.Reset();            
            cw.StartParameterReadJob(p, ParameterJobControl.JobWaitingForCompletion);
            bool result = false;

            if (deviceIsVL)
                result = singleShotEvent.WaitOne(90000, false);
            else
                result = singleShotEvent.WaitOne(25000, false);
            if (result)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.JobError:
                        throw new PCMToolException("Communication error!");
                    case ParameterJobStatus.JobDone:
                        // LongLength > 0 guards the [0] index; int.Parse still throws on
                        // non-numeric text.
                        if (jobDesc.LongLength > 0)
                            numberOfRecordings = int.Parse((string)jobDesc[0].Value);
                        else
                            throw new PCMToolException("Invalid return value");
                        break;
                                            
                    default:
                        throw new PCMToolException(jobStatus.ToString());
                }
            }
            else
            {
                throw new PCMToolException("Timeout!");
            }
            // Always cleared; callers get the whole count from this single read.
            boolPossiblyMore = false;
            return (numberOfRecordings);            
        }

        /// <summary>
        /// Builds the recording-information row in three device steps. It writes "2" to 000V246,
        /// reads fifteen descriptive parameters into parameterTable, and then reads the per-channel
        /// parameters. Between these steps it decodes 000V248 into the trigger time, trigger
        /// channel and sample start in comtrade. It also derives the trigger times from the sample
        /// count, the system frequency and the post-trigger percentage. Each step throws on error,
        /// on an unexpected status or on timeout.
        /// </summary>
        protected DataTable readInformation()
        {
            RecordingInformationASerie rASerie = new RecordingInformationASerie();
            pdata = new PCMParameterDescription[1];
            pdata[0] = new PCMParameterDescription("000V246", "2");
            bool deviceIsVL = false;

            try
            {
                deviceIsVL = this.IsParentVLDialup(state.NavigatorStructureObject);
            }
            catch { }

            cw.RetryCount = 4;
            cw.RetryDelay = 3000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }            
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(writeReady);
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(writeStatus);
            writeEvent.Reset();
            cw.StartParameterWriteJob(pdata, ParameterJobControl.JobWaitingForCompletion);
            bool result = false;
            if (deviceIsVL)
                result = writeEvent.WaitOne(90000, false);
            else
                result = writeEvent.WaitOne(12000, false);
            if (result)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.JobError:
                        throw new PCMToolException("Communication error!");
                    case ParameterJobStatus.JobDone:
                        break;
                    default:
                        throw new PCMToolException(jobStatus.ToString());
                }
            }
            else
            {
                throw new PCMToolException("Timeout when writing initialize to recorder!");
            }//if (result)

            // Fifteen names are read in one job; defineParameters stores each one by name, so
            // later code looks them up in parameterTable rather than by position.
            pdata = new PCMParameterDescription[15];
            pdata[0] = new PCMParameterDescription("000M011");
            pdata[1] = new PCMParameterDescription("000M012");
            pdata[2] = new PCMParameterDescription("000M013");
            pdata[3] = new PCMParameterDescription("000M014");
            pdata[4] = new PCMParameterDescription("000M015");
            pdata[5] = new PCMParameterDescription("000M016");
            pdata[6] = new PCMParameterDescription("000M017");
            pdata[7] = new PCMParameterDescription("000M018");
            pdata[8] = new PCMParameterDescription("000M019");
            pdata[9] = new PCMParameterDescription("000M020");
            pdata[10] = new PCMParameterDescription("000V249");
            pdata[11] = new PCMParameterDescription("000V246");
            pdata[12] = new PCMParameterDescription("F");
            pdata[13] = new PCMParameterDescription("000V248");
            pdata[14] = new PCMParameterDescription("000V240");

            // parameterStatus only reports cancellation on JobNeedMoreData and never sets
            // readEvent; the wait ends through defineParameters, which sets it for every status.
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(this.parameterStatus);
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(this.defineParameters);
            RecordingInformationCollection recordingInformationCollection = new RecordingInformationCollection();

            readEvent.Reset();
            // The retry settings are changed here because the write above left four tries 3 s
            // apart.
            cw.RetryCount = 5;
            cw.RetryDelay = 5000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }
            cw.StartParameterReadJob(pdata, ParameterJobControl.JobWaitingForCompletion);
            result = false;
            if (deviceIsVL)
                result = readEvent.WaitOne(90000, false);
            else
                result = readEvent.WaitOne(25000, false);            
            if (result)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.JobError:
                        throw new PCMToolException("Communication error!");
                    case ParameterJobStatus.JobDone:
                        recordingInformationCollection.Clear();
                        // These values come from parameterTable; int.Parse throws if any of them
                        // is missing or non-numeric, which ends the command.
                        rASerie.RecordingIdentity = 1;
                                                
                        rASerie.AIChannelsUsed = int.Parse((string)parameterTable["000M013"]);
                        rASerie.BIChannelsUsed = int.Parse((string)parameterTable["000M014"]);
                        
                        rASerie.SystemFreq = int.Parse((string)parameterTable["000M019"]);
                        rASerie.SamplingFrequency = int.Parse((string)parameterTable["000M015"]);
                        rASerie.RecorderId = (string)parameterTable["000M018"];

                        rASerie.IEDType = (string)parameterTable["F"];
                        rASerie.ObjectName = (string)parameterTable["000M020"];
                        // IEDName and StationId are placeholders here; the navigator captions
                        // further down replace them.
                        rASerie.IEDName = "";
                        rASerie.StationId = "";
                        rASerie.IEDNumber = "";

                        rASerie.RecordingNumber = "1";
                        // 000V240 is the post-trigger share in percent, and the pre-trigger share
                        // is its complement, so "70" gives "70%" post-trigger and "30%"
                        // pre-trigger.
                        rASerie.PostTriggeringTimeSetting = parameterTable["000V240"].ToString() + "%";
                        rASerie.PreTriggeringTimeSetting = (100 - int.Parse((string)parameterTable["000V240"])).ToString() + "%";                        
                        break;
                    default:
                        throw new PCMToolException(jobStatus.ToString());
                }
            }
            else
            {
                throw new PCMToolException("Timeout!");
            }
            // Called directly, and it ignores its arguments: it decodes 000V248 from
            // parameterTable into comtrade and sets aCount, dCount and dataFormat, which
            // readChannelInformation needs next.
            readInformationReady(0, null);

            // TriggerPointTimeStamp is set only when decodeInformation found more than seven
            // tokens in 000V248.
            rASerie.TrigDateTime = comtrade.TriggerPointTimeStamp.ToString();
            if (comtrade.TriggeringChannelD != -1)
                rASerie.TrigChannel = comtrade.TriggeringChannelD.ToString();
            // When both trigger channels are set, the analog channel overwrites the digital one.
            if (comtrade.TriggeringChannelA != -1)
                rASerie.TrigChannel = comtrade.TriggeringChannelA.ToString();


            Decimal postTriggerTime;
            Decimal preTriggerTime;
            Decimal preTriggerPercent = 100 - int.Parse((string)parameterTable["000V240"]);
            Int32 samplesPerRecording = Convert.ToInt32(parameterTable["000M011"].ToString());
            Int32 systemFrequency = Convert.ToInt32(parameterTable["000M019"].ToString());
            Decimal totalRecordingTime = 0;
            
            // Total time is the sample count divided by the system frequency: 1000 samples at 50
            // gives 20. With 000V240 = 70 the pre-trigger share is 30, so the pre-trigger time is
            // 0.3 · 20 = 6 and the post-trigger time is 0.7 · 20 = 14. A system frequency of 0
            // throws DivideByZeroException.
            totalRecordingTime = Convert.ToDecimal(samplesPerRecording) / Convert.ToDecimal(systemFrequency);
            preTriggerTime = (preTriggerPercent / 100) * totalRecordingTime;
            
            rASerie.TotalRecordingTime = totalRecordingTime.ToString();
            rASerie.PreTriggeringTime = preTriggerTime.ToString();

            postTriggerTime = Convert.ToDecimal(parameterTable["000V240"].ToString()) / 100 * totalRecordingTime;
            rASerie.PostTriggeringTime = postTriggerTime.ToString();

            // Uses the aCount and dCount set by readInformationReady to fill the scaling arrays
            // and the comtrade channels.
            readChannelInformation();            

            // Each caption falls back to "EMPTY" when no matching ancestor exists or the lookup
            // throws.
            string caption = "EMPTY";
            IPCMNavigatorStructureObject station;
            try
            {
                if ((station = GetParentNso(state.NavigatorStructureObject, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.SubstationConfig)) != null)
                    caption = station.Caption;
            }
            catch { }
            rASerie.StationId = caption;

            caption = "EMPTY";
            IPCMNavigatorStructureObject iedMP;
            try
            {
                if ((iedMP = GetParentNso(state.NavigatorStructureObject, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.IEDMP200MConfig)) != null)
                    caption = iedMP.Caption;
                // The first ancestor type is tried first; IEDConfig is tried only while the
                // caption is still "EMPTY".
                if (caption == "EMPTY")
                    if ((iedMP = GetParentNso(state.NavigatorStructureObject, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.IEDConfig)) != null)
                        caption = iedMP.Caption;
            }
            catch { }
            rASerie.IEDName = caption;

            recordingInformationCollection.Add(rASerie);
            
            // result is true at this point, since a failed wait has already thrown; the table is
            // emptied when 000M016 reads 0.
            if (result && int.Parse((string)parameterTable["000M016"]) == 0)
                recordingInformationCollection.Clear();

            return recordingInformationCollection.GetDataTable();
        }

        /// <summary>
        /// Although shaped like a job-ready callback, it reads only parameterTable. The 000V248
        /// trigger record goes to decodeInformation, and the line frequency, station, device id and
        /// single sampling rate go to comtrade. The channel masks and the data format are kept for
        /// readChannelInformation and decodeData. A missing key throws NullReferenceException from
        /// ToString.
        /// </summary>
        protected void readInformationReady(ParameterJobStatus status, PCMParameterDescription[] data)
        {            
            decodeInformation(parameterTable["000V248"].ToString());
            comtrade.LineFrequency = int.Parse(parameterTable["000M019"].ToString());
            comtrade.StationName = parameterTable["000M020"].ToString();
            comtrade.DeviceID = parameterTable["000M018"].ToString();
            comtrade.AddSamplingRate(double.Parse(parameterTable["000M015"].ToString()));
                
            aCount = int.Parse(parameterTable["000M013"].ToString());
            dCount = int.Parse(parameterTable["000M014"].ToString());
            dataFormat = int.Parse(parameterTable["000M012"].ToString());  
        }                

        /// <summary>
        /// Turns the analog and digital masks into one read job: three parameters for each set
        /// analog bit 0 to 3 and one for each set digital bit 0 to 7, with all analog triples
        /// first. For aCount 5 (bits 0 and 2) and dCount 3, the job is 000V252, 000M060, 000M080,
        /// 000V254, 000M062, 000M082, 000M040, 000M041, with realACount 2 and realDCount 2.
        /// readChannelInformationReady picks values by index in this order.
        /// </summary>
        protected void readChannelInformation()
        {
            int col, index;
            int parameterCount = 0;

            realACount = 0;
            realDCount = 0;

            col = 0;
            //detect numberd of available channels
            byte t = 0;
            byte[] m = new Byte[8];
            m[0] = 0x01;
            m[1] = 0x02;
            m[2] = 0x04;
            m[3] = 0x08;
            m[4] = 0x10;
            m[5] = 0x20;
            m[6] = 0x40;
            m[7] = 0x80;
            try
            {
                // A mask outside 0 to 255 makes Convert.ToByte throw; the catch leaves t at 0, so
                // no analog channel is requested.
                t = Convert.ToByte(aCount);
            }
            catch { }
            
            long[] a = new long[4];
            // Only bits 0 to 3 are tested for analog channels, matching the four analog positions
            // in each sample record.
            for (int k = 0; k < a.Length; k++)
            {
                a[k] = t & m[k];
                if (a[k] > 0)
                    parameterCount += 3;
            }
            
            try
            {
                t = Convert.ToByte(dCount);
            }
            catch { }
            long[] d = new long[8];
            for (int k = 0; k < d.Length; k++)
            {
                d[k] = t & m[k];
                if (d[k] > 0)
                    parameterCount += 1;
            }
            
            // Sized from the same bit tests as the loops below, so col ends exactly at
            // parameterCount.
            pdata = new PCMParameterDescription[parameterCount];                    
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] > 0)
                {
                    realACount++;
                    index = 252 + i;
                    pdata[col] = new PCMParameterDescription("000V" + index);
                    col++;
                    
                    index = 60 + i;
                    pdata[col] = new PCMParameterDescription("000M0" + index);
                    col++;
                    
                    index = 80 + i;
                    pdata[col] = new PCMParameterDescription("000M0" + index);
                    col++;
                }
            }                                    
            for (int i = 0; i < d.Length; i++)
            {
                if (d[i] > 0)
                {
                    realDCount++;
                    index = 40 + i;
                    pdata[col] = new PCMParameterDescription("000M0" + index);
                    col++;
                }
            }            
            bool deviceIsVL = false;

            try
            {
                deviceIsVL = this.IsParentVLDialup(state.NavigatorStructureObject);
            }
            catch { }
            cw.RetryCount = 5;
            cw.RetryDelay = 5000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }                    
            // Only the ready handler changes here; the status handler is still the parameterStatus
            // registered by readInformation, the only caller.
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(this.readChannelInformationReady);
            readEvent.Reset();
            cw.StartParameterReadJob(pdata, ParameterJobControl.JobWaitingForCompletion);
            bool result = false;
            if (deviceIsVL)
                result = readEvent.WaitOne(90000, false);
            else
                result = readEvent.WaitOne(25000, false);
            if (result)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.JobError:
                        throw new PCMToolException("Communication error!");
                    case ParameterJobStatus.JobDone:
                        break;
                    default:
                        throw new PCMToolException(jobStatus.ToString());
                }
            }
            else
            {
                throw new PCMToolException("Timeout!");
            }
        }

        /// <summary>
        /// Parses the 000V248 text, split on space, '-', '.' and ';'. Tokens 0 to 6 are the year
        /// offset from 2000, month, day, hour, minute, second and thousandths of a second, and
        /// token 8 is a hex trigger mask; token 7 is skipped. With seven or fewer tokens nothing is
        /// set.
        /// </summary>
        protected void decodeInformation(String str)
        {
            TimeStamp ts;
            UInt16 tch;
            int acch, dcch;
            UInt16 mask;
            int cnt;

            String[] tokens;            
            
            tokens = str.Split((" -.;").ToCharArray());            
            if (tokens.Length > 7)
            {
                ts = new TimeStamp();
                ts.Year = 2000 + int.Parse(tokens[0]);
                ts.Month = int.Parse(tokens[1]);
                ts.Day = int.Parse(tokens[2]);
                ts.Hour = int.Parse(tokens[3]);
                ts.Minutes = int.Parse(tokens[4]);                
                // Tokens "30" and "250" give 30.250 seconds as a decimal.
                ts.Seconds = int.Parse(tokens[5]) + int.Parse(tokens[6]) / 1000m;
                
                // Throws on text that is not hex or on values above 0xFFFF.
                tch = UInt16.Parse(tokens[8], NumberStyles.HexNumber);
                mask = 0xFFFF;
                acch = -1;
                dcch = -1;
                // Scans bits from 15 down to 0, testing bit cnt alone, and the last hit wins. For
                // example tch 0x0010 sets dcch to 4 and leaves acch at -1.
                for (cnt = 15; cnt > -1; cnt--)
                    if ((((mask & tch) >> cnt) & 1) != 0)
                    {
                        // Bits 0 to 3 are analog and bits 4 to 15 digital; because the scan runs
                        // downward, each keeps the lowest set bit of its range, so 0x0012 gives
                        // dcch 4 and acch 1.
                        if (cnt > 3)
                            dcch = cnt;
                        else
                            acch = cnt;
                    }
                // -1 means no bit in that range was set, and the comtrade value is left unchanged.
                if (acch != -1)
                    comtrade.TriggeringChannelA = acch;
                if (dcch != -1)
                    comtrade.TriggeringChannelD = dcch;

                comtrade.TriggerPointTimeStamp = ts;

                // The same pre-trigger time that readInformation derives; the data start time is
                // the trigger time minus it.
                Decimal preTriggerTime;
                Decimal preTriggerPercent = 100 - int.Parse((string)parameterTable["000V240"]);
                Int32 samplesPerRecording = Convert.ToInt32(parameterTable["000M011"].ToString());
                Int32 systemFrequency = Convert.ToInt32(parameterTable["000M019"].ToString());
                Decimal totalRecordingTime = 0;
                
                totalRecordingTime = Convert.ToDecimal(samplesPerRecording) / Convert.ToDecimal(systemFrequency);
                preTriggerTime = (preTriggerPercent / 100) * totalRecordingTime;
                
                
                TimeStamp newTime;
                newTime = ts.Clone();
                // A trigger at 30.25 s with a 6 s pre-trigger time gives a start of 24.25 s.
                newTime.subtract(preTriggerTime);

                comtrade.DataValueTimeStamp = newTime;
            }
        }

        /// <summary>
        /// Reads 000V248 as the next sample record; restartReadingReady decodes it and chains back
        /// to readParameters. It uses five tries 2 s apart and a 10 s wait. Unlike readParameters,
        /// it ends through sendData on failure or timeout rather than sendStatus.
        /// </summary>
        protected void restartReading()
        {
            PCMParameterDescription[] p = new PCMParameterDescription[1];
            p[0] = new PCMParameterDescription("000V248");
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(this.parameterStatus);
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(restartReadingReady);            

            readEvent.Reset();
            bool deviceIsVL = false;

            try
            {
                deviceIsVL = this.IsParentVLDialup(state.NavigatorStructureObject);
            }
            catch { }
            cw.RetryCount = 5;
            cw.RetryDelay = 2000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }            
            cw.StartParameterReadJob(p, ParameterJobControl.JobWaitingForCompletion);
            bool result = false;
            if (deviceIsVL)
                result = readEvent.WaitOne(90000, false);
            else
                result = readEvent.WaitOne(10000, false);
            if (result)
            {
                // On JobDone nothing more is done here, because the callback has already decoded
                // the record and started the next read.
                if (this.parameterJobStatus == ParameterJobStatus.JobDone)
                {

                }
                else
                {                    
                    sendData(DRJobStatus.jobFinish);
                }
            }
            else
            {                
                sendData(DRJobStatus.jobFinish);
            }
        }

        /// <summary>
        /// Requests currentParameter again with the handlers currently registered on cw, so a retry
        /// from readRecordingReady returns to that same callback; it does not wait. When
        /// stopRequest is set, it reports jobCompleted instead of reading.
        /// </summary>
        protected void readParameter()
        {            
            if (!this.stopRequest)
            {
                pdata = new PCMParameterDescription[] { this.currentParameter };
                cw.StartParameterReadJob(pdata, ParameterJobControl.JobWaitingForCompletion);
            }
            else
            {
                sendStatus(DRJobStatus.jobCompleted);
            }//if (!stopRequest)
        }

        protected void decodeData(String str)
        {
            sampleLines++;
            Int32 analogValue;
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            // Positions 0..3 are analog samples scaled by channelConstant, which holds one entry
            // per active analog channel, so positions beyond those are skipped; position 4 is
            // the digital byte.
            if (channelCounter < realACount)
            {
                // Formats 401 and 402 decode the same way: the hex text times channelConstant,
                // rounded by Convert.ToInt32. "0010" gives 16 · 28.284 ≈ 452.55, stored as 453; a
                // result outside Int32 range throws OverflowException.
                switch (dataFormat)
                {
                    case 401:
                        analogValue = Convert.ToInt32(Int64.Parse(str, NumberStyles.HexNumber) * channelConstant[channelCounter]);
                        comtrade.AddAnalogSample(channelCounter, analogValue);
                        break;
                    case 402:                        
                        analogValue = Convert.ToInt32(Int64.Parse(str, NumberStyles.HexNumber) * channelConstant[channelCounter]);
                        comtrade.AddAnalogSample(channelCounter, analogValue);                        
                        break;
                    default:
                        // Other formats report jobNotSupported for every analog position, but the
                        // counter still advances, so the record stays aligned.
                        sendStatus(DRJobStatus.jobNotSupported);
                        break;
                }
            }
            else if (channelCounter == 4)
            {                
                // Position 4 is parsed as a 16-bit hex value and passed to decodeDigitalSample;
                // positions realACount to 3 are skipped.
                decodeDigitalSample(Int16.Parse(str, NumberStyles.HexNumber));
            }
            // Every call advances the position, so callers must pass exactly five fields per
            // record to keep the next record starting at position 0.
            channelCounter++;
            if (channelCounter > 4)
                channelCounter = 0;
        }

        /// <summary>
        /// Fills the COMTRADE header data, logs an info message, then starts the sample-read chain
        /// through readParameters. Every header lookup falls back silently on error. The chain
        /// alternates readParameters and restartReading until the device returns an empty value.
        /// </summary>
        public void Upload()
        {
            String station = "EMPTY";
            try
            {
                IPCMNavigatorStructureObject ss = null;
                if ((ss = GetParentNso(state.NavigatorStructureObject, DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.SubstationConfig)) != null)
                    station = ss.Caption;
            }
            catch { }
            comtrade.StationName = station;
            try
            {
                // The version is cut from the assembly full name. For "Name, Version=X.Y,
                // Culture=...", the first Substring leaves "Version=X.Y, Culture=...", and the
                // second takes the text between the 8 characters of "Version=" and the first
                // comma, "X.Y".
                IPCMTool drHeaderTool = State.NavigatorStructureObject.Kernel.GetToolDescriptorInstance("DRHToolPCM600");
                String softwareNameString = "";
                String versionString = "";
                softwareNameString = drHeaderTool.Name;
                versionString = drHeaderTool.GetType().Assembly.FullName;
                versionString = versionString.Substring(versionString.IndexOf("Version="));
                versionString = versionString.Substring(8, versionString.IndexOf(',') - 8);

                comtrade.SoftwareName = softwareNameString;
                comtrade.SoftwareVersion = versionString;
            }
            catch { }
            // Uses id "1", the same value readInformation gives its single row as RecordingNumber
            // and RecordingIdentity.
            this.ActiveRecordID = "1";

            try
            {
                new PCMToolMessage("Uploading disturbance recordings. This " +
                                   "may take minutes.",
                                   DRAVEVIO.PCM.Utility.Logging.Category.Info,
                                   "",
                                   State.NavigatorStructureObject.ToString());
            }
            catch { }
            
            this.readParameters();            
        }

        /// <summary>
        /// Reads 000V247 as one sample record; readRecordingReady decodes it and chains to
        /// restartReading for 000V248. The two methods call each other through their callbacks. An
        /// upload is therefore one alternating run of single-record reads, ending on an empty
        /// value, a status other than done, or a 10 s timeout.
        /// </summary>
        protected void readParameters()
        {
            PCMParameterDescription[] p = new PCMParameterDescription[1];
            p[0] = new PCMParameterDescription("000V247");
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(this.parameterStatus);
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(readRecordingReady);            
            readEvent.Reset();

            bool deviceIsVL = false;
            try
            {
                deviceIsVL = this.IsParentVLDialup(state.NavigatorStructureObject);
            }
            catch { }

            cw.RetryCount = 5;
            cw.RetryDelay = 2000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }
            cw.StartParameterReadJob(p, ParameterJobControl.JobWaitingForCompletion);
            bool result = false;
            if (deviceIsVL)
                result = readEvent.WaitOne(90000, false);
            else
                result = readEvent.WaitOne(10000, false);
            if (result)
            {
                // On JobDone the callback has already decoded the record and started the next
                // read.
                if (this.parameterJobStatus == ParameterJobStatus.JobDone)
                {
                }
                else
                {                    
                    sendStatus(DRJobStatus.jobFinish);
                }
            }
            else
            {                
                sendStatus(DRJobStatus.jobFinish);
            }
        }

        /// <summary>
        /// First reads 000V246; any value other than 0 reports jobNotPossible and returns without
        /// triggering. Otherwise it writes "4" to 000V246, and remoteTriggeringReady reports
        /// jobFinish or jobCanceled and sets writeEvent. The read uses three tries 2 s apart with a
        /// 12 s wait, and the write four tries 3 s apart.
        /// </summary>
        public virtual void remoteTriggering()
        {
            pdata = new PCMParameterDescription[1];
            pdata[0] = new PCMParameterDescription("000V246");

            bool deviceIsVL = false;
            try
            {
                deviceIsVL = this.IsParentVLDialup(state.NavigatorStructureObject);
            }
            catch { }

            cw.RetryCount = 3;
            cw.RetryDelay = 2000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }

            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(this.readReady);
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(this.readStatusReady);            
            singleShotEvent.Reset();            
            cw.StartParameterReadJob(pdata, ParameterJobControl.JobWaitingForCompletion);
            bool result = false;
            if (deviceIsVL)
                result = singleShotEvent.WaitOne(90000, false);
            else
                result = singleShotEvent.WaitOne(12000, false);

            if (result)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.JobError:
                        throw new PCMToolException("Communication error!");
                    case ParameterJobStatus.JobDone:
                        // int.Parse throws if the returned value is not numeric.
                        if (int.Parse(jobDesc[0].Value.ToString()) != 0)
                        {
                            sendStatus(DRJobStatus.jobNotPossible);
                            return;
                        }
                        break;
                    default:
                        throw new PCMToolException(jobStatus.ToString());
                }
            }
            else
            {
                throw new PCMToolException("Timeout when trying to clear DR memory!");
            }//if (result)

            pdata = new PCMParameterDescription[1];
            pdata[0] = new PCMParameterDescription("000V246", "4");
            cw.RetryCount = 4;
            cw.RetryDelay = 3000;
            if (deviceIsVL)
            {
                cw.RetryCount = 9;
                cw.RetryDelay = 10000;
            }            
            cw.PCMParameterJobReadyEventHandler = new PCMParameterJobReadyEvent(remoteTriggeringReady);
            // writeStatus still ends the wait early on JobError; otherwise remoteTriggeringReady
            // sets writeEvent for every status.
            cw.PCMParameterJobStatusEventHandler = new PCMParameterJobStatusEvent(writeStatus);
            writeEvent.Reset();
            this.cw.StartParameterWriteJob(pdata, ParameterJobControl.JobWaitingForCompletion);
            result = false;
            if (deviceIsVL)
                result = writeEvent.WaitOne(90000, false);
            else
                result = writeEvent.WaitOne(12000, false);
            if (result)
            {
                switch (jobStatus)
                {
                    case ParameterJobStatus.JobError:
                        throw new PCMToolException("Communication error!");
                    case ParameterJobStatus.JobDone:
                        break;
                    default:
                        throw new PCMToolException(jobStatus.ToString());
                }
            }
            else
            {
                throw new PCMToolException("Timeout when trying to clear DR memory!");
            }//if (result)                            
        }

        /// <summary>
        /// Gets the parent navigator structure object by a specified
        /// data structure object type.
        /// </summary>
        /// <param name="selectedNso"> Current navigator structure object</param>
        /// <param name="dsot">Data structure object type</param>
        /// <returns>
        /// The navigator structure object by a specified data structure
        /// object type
        /// </returns>        
        private IPCMNavigatorStructureObject GetParentNso(IPCMNavigatorStructureObject selectedNso,
                                                     DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType dsot)
        {
            // Starts with selectedNso itself, so it is returned when it already has type dsot. The
            // walk gives null at a null parent or at a PcmDbServer node, and any exception, such
            // as one from a null selectedNso, also gives null.
            IPCMNavigatorStructureObject currentNso = selectedNso;
            try
            {
                while (currentNso.Dso.DataStructureObjectType != dsot)
                {
                    currentNso = currentNso.GetParent();
                    if (currentNso == null || currentNso.Dso.DataStructureObjectType ==
                        DRAVEVIO.PCM.Data.EnumTypes.DataStructureObjectType.PcmDbServer)
                    {
                        currentNso = null;
                        break;
                    }
                }
            }
            catch
            {
                currentNso = null;
            }
            return currentNso;
        }

        /// <summary>
        /// Returns false for every object, so every caller keeps its non-VL retry settings and
        /// timeouts.
        /// </summary>
        private bool IsParentVLDialup(IPCMNavigatorStructureObject selectedNso)
        {            
            return false;
        }
        #endregion

        #region filetransfer

        #endregion

        #region callbacks                
        /// <summary>
        /// Stores the status for the waiting method and ends its wait on any status except
        /// JobNeedMoreData, which does not end the wait.
        /// </summary>
        protected void writeReady(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            jobStatus = status;
            if (status != ParameterJobStatus.JobNeedMoreData)
            {                
                writeEvent.Set();
            }
        }

        /// <summary>
        /// Progress reports only record the status; JobError also ends the wait, so the waiting
        /// method throws "Communication error!" without waiting for a ready callback.
        /// </summary>
        protected void writeStatus(ParameterJobStatus status, PCMParameterDescription[] description, int index, int totalCount)
        {
            jobStatus = status;
            if (status == ParameterJobStatus.JobError)
            {                
                this.writeEvent.Set();
            }
        }

        /// <summary>
        /// Reports JobNeedMoreData to listeners as jobCanceled; it neither stores the status nor
        /// sets an event.
        /// </summary>
        void parameterStatus(ParameterJobStatus status, PCMParameterDescription[] data, int index, int total)
        {
            if (status == ParameterJobStatus.JobNeedMoreData)
                sendStatus(DRJobStatus.jobCanceled);
        }

        /// <summary>
        /// On JobDone each returned value is stored under its name, overwriting any earlier value,
        /// so repeated readInformation calls see fresh data. Any other status reports jobCanceled.
        /// Both paths store jobStatus and set readEvent.
        /// </summary>
        void defineParameters(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            if (status == ParameterJobStatus.JobDone)
            {
                // The table is filled even with zero recordings (data[5], 000M016), so that
                // readInformation returns an empty table.
                for (int cnt = 0; cnt < data.Length; cnt++)
                {
                    if (!parameterTable.ContainsKey(data[cnt].Name))
                        parameterTable.Add(data[cnt].Name, data[cnt].Value);
                    else
                        parameterTable[data[cnt].Name] = data[cnt].Value;
                }
            }
            else
                sendStatus(DRJobStatus.jobCanceled);
            jobStatus = status;
            readEvent.Set();
        }

        /// <summary>
        /// Reads the values by position, in the order readChannelInformation built: a triple
        /// (000V25x, 000M06x, 000M08x) for each active analog channel, then one 000M04x for each
        /// digital channel. For 000V252 "100" and 000M080 "200,A", scalingFactors is 2000 and
        /// ChannelMultiplier is 200 / 2000 = 0.1, with unit "A". Channels are numbered 1, 2, … in
        /// mask order, not by bit position.
        /// </summary>
        protected void readChannelInformationReady(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            int cnt;
            AnalogChannel ach;
            DigitalChannel dch;
            double scaling;
            System.Globalization.NumberFormatInfo provider = new System.Globalization.NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            if (status != ParameterJobStatus.JobNeedMoreData)
            {
                String scal;
                String[] tokens;
                Char[] token = { ',' };

                scalingFactors = new double[realACount];
                channelConstant = new double[realACount];
                for (cnt = 0; cnt < realACount; cnt++)
                {
                    // Parsed with the current culture, while the unit text below is parsed with
                    // "." as the decimal separator through provider.
                    scaling = System.Double.Parse((string)data[cnt * 3].Value);
                    scalingFactors[cnt] = scaling * 20;
                    channelConstant[cnt] = 20 * Math.Sqrt(2);

                    ach = new AnalogChannel();
                    ach.ChannelNumber = cnt + 1;
                    ach.ChannelID = (string)data[cnt * 3 + 1].Value;
                    scal = (string)data[cnt * 3 + 2].Value;
                    tokens = scal.Split(token);                    
                    try
                    {
                        // If parsing fails, scaling keeps the 000V25x value, which gives a
                        // multiplier of 1/20. A unit text without a comma makes tokens[1] throw
                        // IndexOutOfRangeException.
                        scaling = System.Convert.ToDouble(tokens[0], provider);
                    }
                    catch { }
                    ach.ChannelMultiplier = scaling / scalingFactors[cnt];
                    ach.Unit = tokens[1];
                    this.comtrade.AddChannel(ach);
                }

                for (cnt = 0; cnt < realDCount; cnt++)
                {
                    dch = new DigitalChannel();
                    dch.ChannelNumber = cnt + 1;
                    dch.ChannelID = (string)data[realACount * 3 + cnt].Value;
                    this.comtrade.AddChannel(dch);
                }
            }
            // Status and readEvent are set even on JobNeedMoreData, where no channel is added;
            // readChannelInformation then throws with the status name.
            jobStatus = status;
            readEvent.Set();
        }

        /// <summary>
        /// Decodes a 000V248 answer as one record: four 4-character analog fields at offsets 0, 4,
        /// 8 and 12, and a 2-character digital field at 16, so the value needs at least 18
        /// characters or Substring throws. A non-empty value starts readParameters for the next
        /// record. An empty or null value ends the upload with sendData(jobFinish). JobNeedMoreData
        /// logs a message and reads 000V248 again through restartReading.
        /// </summary>
        protected void restartReadingReady(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            this.parameterJobStatus = status;
            if (status != ParameterJobStatus.JobNeedMoreData)
            {                
                if (data[0].Value != null && ((string)data[0].Value).Length > 0 && data[0].Value.ToString() != "")
                {
                    for (int i = 0; i < 4; i++)
                        decodeData(data[0].Value.ToString().Substring(i * 4, 4));
                    decodeData(data[0].Value.ToString().Substring(16, 2));
                    // readEvent is set before the next read, which resets it for its own wait.
                    readEvent.Set();
                    readParameters();
                }
                else
                {
                    readEvent.Set();
                    this.sendData(DRJobStatus.jobFinish);
                }
            }
            else
            {
                new PCMToolMessage("Failed to read data from " + data[0].Name + ". Re-reading.", DRAVEVIO.PCM.Utility.Logging.Category.Info, "");
                this.currentParameter = data[0];
                restartReading();
            }
        }

        /// <summary>
        /// Decodes a 000V247 answer in the same 4+4+4+4+2 layout, then continues with
        /// restartReading for 000V248. An empty or null value ends the upload with
        /// sendData(jobFinish). On JobNeedMoreData it logs a message, stores data[0] as
        /// currentParameter and re-reads it through readParameter, which keeps this callback
        /// registered.
        /// </summary>
        protected void readRecordingReady(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            this.parameterJobStatus = status;
            if (status != ParameterJobStatus.JobNeedMoreData)
            {                
                if (this.currentParameter == pdV247)
                    this.currentParameter = pdV248;
                else
                    this.currentParameter = pdV247;
                if (data[0].Value != null && ((string)data[0].Value).Length > 0)                
                {
                    for (int i = 0; i < 4; i++)
                        decodeData(data[0].Value.ToString().Substring(i * 4, 4));
                    decodeData(data[0].Value.ToString().Substring(16,2));
                    // readEvent is set before restartReading, which resets it for its own wait.
                    readEvent.Set();
                    this.restartReading();
                }
                else
                {
                    readEvent.Set();
                    this.sendData(DRJobStatus.jobFinish);                    
                }
            }
            else
            {
                new PCMToolMessage("Failed to read data from " + data[0].Name + ". Re-reading.", DRAVEVIO.PCM.Utility.Logging.Category.Info, "");
                this.currentParameter = data[0];
                readParameter();
            }
        }

        /// <summary>
        /// Reports jobFinish on JobDone and jobCanceled on any other status, then ends
        /// remoteTriggering's wait; listeners hear the result before remoteTriggering checks
        /// jobStatus.
        /// </summary>
        protected virtual void remoteTriggeringReady(ParameterJobStatus status, PCMParameterDescription[] data)
        {
            jobStatus = status;
            if (status == ParameterJobStatus.JobDone)
                sendStatus(DRJobStatus.jobFinish);            
            else
                sendStatus(DRJobStatus.jobCanceled);
            this.writeEvent.Set();
        }
        #endregion

        #region Dispose...
        /// <summary>
        /// Closes the three events and drops the references; any later command dereferences the
        /// null table or events and throws. A second call closes nothing more, because each Close
        /// runs only on a non-null event.
        /// </summary>
        public void Dispose()
        {
            pdV247 = null;
            pdV248 = null;
            pdata = null;
            currentParameter = null;
            scalingFactors = null;
            channelConstant = null;
            parameterTable = null;
            header = null;
            readEvent?.Close();
            writeEvent?.Close();
            fileEvent?.Close();
            readEvent = null;
            writeEvent = null;            
            headerFile = null;
            fileEvent = null;
        }
        #endregion
    }
}
