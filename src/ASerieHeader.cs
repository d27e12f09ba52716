/*
 * Decodes a binary header from a PCMFileDescription's byte array into trigger, sampling and timing
 * values, which the read-only properties then expose. Parse must run before the properties mean
 * anything; until then the numeric fields are zero, triggerPoint is null and TriggeringExternal is
 * -1. The buffer is read strictly in sequence. Most kept values follow a skipped 16-bit word or
 * byte, and each 16-bit value is converted from big-endian order.
 */
using System;
using DRAVEVIO.PCM.Utility.Logging;
using DRAVEVIO.PCM.PCMInterfaces.Communication;
using System.IO;
using System.Net;

namespace DRAVEVIO.PCM.DRCON
{
	/// <summary>
	/// Summary description for ASerieHeader.
	/// </summary>
	internal class ASerieHeader
	{
		protected int analogChannelTriggering;
		protected int digitalChannelTriggering;
		protected int triggeringExternal;
		protected int miscTriggering;
		protected int taskSamples; //samples pr sample interval
		protected int triggeringPoint; 
		protected int recordingLength; //max length of file
		protected int extensionRecording;
		protected int usedAnalogChannels;
		protected TimeStamp triggerPoint;

		public ASerieHeader()
		{
			triggeringExternal = -1; //Not triggered
		}

		public bool ExtensionRecording
		{
			get 
			{
				if (extensionRecording == 0)
					return false;
				else 
					return true;
			}
		}

		public int RecordingLength
		{
			get { return recordingLength; }
		}

		public int TaskSamples
		{
			get { return taskSamples; }
		}

		public int UsedAnalogChannels
		{
			get { return usedAnalogChannels; }
		}

		public TimeStamp TriggeringTime
		{
			get { return triggerPoint; }
		}

		public int TriggeringPoint
		{ 
			get { return triggeringPoint; }
		}

		/// <summary>
		/// Returns the 1-based position of the lowest set bit among bits 0 to 14 of the analog
		/// trigger mask, or -1 if none is set. For a mask of 0x0006, bit 1 matches first and 2 is
		/// returned.
		/// </summary>
		public int TriggeringChannelA
		{
			get 
			{ 
				short uiTestTrigging;
				int i;
				uiTestTrigging = 1;
				
				//Test what channel have triggered
				for (i = 1; i < 16; i++)
				{
					if ((analogChannelTriggering & uiTestTrigging) != 0)
						return i;
					uiTestTrigging = (short)(uiTestTrigging << 1);
				}
				return (-1);
			}
		}

		public int TriggeringExternal
		{
			get { return triggeringExternal;}
			set { triggeringExternal = value;}
		}

		/// <summary>
		/// Same bit scan as TriggeringChannelA, applied to the digital trigger mask.
		/// </summary>
		public int TriggeringChannelD
		{
			get 
			{  
				short uiTestTrigging;
				int i;
				uiTestTrigging = 1;
				
				//Test what channel have triggered
				for (i = 1; i < 16; i++)
				{
					if ((digitalChannelTriggering & uiTestTrigging) != 0)
						return i;
					uiTestTrigging = (short)(uiTestTrigging << 1);
				}
				return (-1);
			}
		}

		public void Parse(PCMFileDescription fd)
		{
			//Time to parse the header to find our variables
			BinaryReader br = new BinaryReader(new MemoryStream(fd.Bytes,0,fd.Bytes.Length));
			br.ReadInt16();
			// NetworkToHostOrder swaps the big-endian word to host order, and its short result is
			// sign-extended into the int field.
			analogChannelTriggering = IPAddress.NetworkToHostOrder(br.ReadInt16());
			br.ReadInt16();
			digitalChannelTriggering = IPAddress.NetworkToHostOrder(br.ReadInt16());
			br.ReadInt16();
			br.ReadByte();
			// Only the lowest bit is kept. It becomes TriggeringExternal as 1 when set and -1
			// otherwise; the reset to -1 keeps a second Parse from holding an earlier 1.
			miscTriggering = br.ReadByte() & 0x0001;
			triggeringExternal = -1;
			if (miscTriggering != 0)
				TriggeringExternal = 1;
			br.ReadInt16();
			taskSamples = IPAddress.NetworkToHostOrder(br.ReadInt16());
			br.ReadInt16();
			triggeringPoint = IPAddress.NetworkToHostOrder(br.ReadInt16());
			br.ReadInt16();
			recordingLength = IPAddress.NetworkToHostOrder(br.ReadInt16());
			br.ReadInt16();
			br.ReadByte();
			extensionRecording = (br.ReadByte() & 0x0001);
			triggerPoint = new TimeStamp();
			triggerPoint.Hour = br.ReadByte() & 0x1F;
			triggerPoint.Minutes = br.ReadByte() & 0x3F;

			// The word is read unsigned, then divided by 1000 into Seconds, so 15000 gives 15.
			ushort millisecs = (ushort)IPAddress.NetworkToHostOrder(br.ReadInt16());      
			triggerPoint.Seconds = millisecs;       
			triggerPoint.Seconds = triggerPoint.Seconds/1000;

			br.ReadByte();
			triggerPoint.Year = (br.ReadByte() & 0x7F) + 2000;
			triggerPoint.Month = br.ReadByte() & 0x0F;
			triggerPoint.Day = br.ReadByte() & 0x1F;
			br.ReadInt16();
			usedAnalogChannels =  IPAddress.NetworkToHostOrder(br.ReadInt16());
		}
	}
}
