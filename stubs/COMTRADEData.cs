// Stand-in for the COMTRADE part of the dispatcher base library: holds a recording's channels and
// samples and writes them as COMTRADE 1999 ASCII files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using DRAVEVIO.PCM.PCMInterfaces.Communication;

namespace DRAVEVIO.FI.DRCommDispatcherBase
{
	public enum DataFileType
	{
		FileTypeDAT
	}

	public class AnalogChannel
	{
		public int ChannelNumber { get; set; }
		public string ChannelID { get; set; }
		public double ChannelMultiplier { get; set; }
		public string Unit { get; set; }
	}

	public class DigitalChannel
	{
		public int ChannelNumber { get; set; }
		public string ChannelID { get; set; }
	}

	public class COMTRADEData
	{
		private ArrayList analogChannels = new ArrayList();
		private ArrayList digitalChannels = new ArrayList();
		private List<List<int>> analogSamples = new List<List<int>>();
		private List<List<int>> digitalSamples = new List<List<int>>();
		// Each rate applies from the sample count at the time it was added.
		private List<double> samplingRates = new List<double>();
		private List<int> rateStarts = new List<int>();

		public DataFileType COMTRADEDataFileType { get; set; }
		public int TriggeringChannelA { get; set; } = -1;
		public int TriggeringChannelD { get; set; } = -1;
		public double LineFrequency { get; set; }
		public string StationName { get; set; }
		public string DeviceID { get; set; }
		public string SoftwareName { get; set; }
		public string SoftwareVersion { get; set; }
		public TimeStamp DataValueTimeStamp { get; set; }
		public TimeStamp TriggerPointTimeStamp { get; set; }

		public void AddChannel(AnalogChannel channel)
		{
			analogChannels.Add(channel);
		}

		public void AddChannel(DigitalChannel channel)
		{
			digitalChannels.Add(channel);
		}

		public void AddSamplingRate(double rate)
		{
			samplingRates.Add(rate);
			rateStarts.Add(sampleCount());
		}

		public void AddAnalogSample(int channel, int value)
		{
			samplesOf(analogSamples, channel).Add(value);
		}

		internal void AddDigitalSample(int channel, int value)
		{
			samplesOf(digitalSamples, channel).Add(value);
		}

		internal int DigitalChannelCount
		{
			get { return digitalChannels.Count; }
		}

		private static List<int> samplesOf(List<List<int>> samples, int channel)
		{
			while (samples.Count <= channel)
				samples.Add(new List<int>());
			return samples[channel];
		}

		private int sampleCount()
		{
			if (analogSamples.Count > 0)
				return analogSamples[0].Count;
			return digitalSamples.Count > 0 ? digitalSamples[0].Count : 0;
		}

		/// <summary>
		/// Writes path.cfg and path.dat in the COMTRADE 1999 ASCII form.
		/// </summary>
		internal void Save(string path)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			int samples = sampleCount();
			StringBuilder cfg = new StringBuilder();
			cfg.Append(StationName + "," + DeviceID + ",1999\r\n");
			cfg.AppendFormat("{0},{1}A,{2}D\r\n", analogChannels.Count + digitalChannels.Count, analogChannels.Count, digitalChannels.Count);
			foreach (AnalogChannel a in analogChannels)
				cfg.AppendFormat(inv, "{0},{1},,,{2},{3},0,0,-99999,99999,1,1,P\r\n", a.ChannelNumber, a.ChannelID, a.Unit, a.ChannelMultiplier);
			foreach (DigitalChannel d in digitalChannels)
				cfg.AppendFormat("{0},{1},,,0\r\n", d.ChannelNumber, d.ChannelID);
			cfg.AppendFormat(inv, "{0}\r\n{1}\r\n", LineFrequency, samplingRates.Count);
			for (int r = 0; r < samplingRates.Count; r++)
				cfg.AppendFormat(inv, "{0},{1}\r\n", samplingRates[r], r + 1 < samplingRates.Count ? rateStarts[r + 1] : samples);
			cfg.Append(DataValueTimeStamp + "\r\n" + TriggerPointTimeStamp + "\r\nASCII\r\n1\r\n");

			StringBuilder dat = new StringBuilder();
			double time = 0;
			int rate = 0;
			for (int i = 0; i < samples; i++)
			{
				while (rate + 1 < samplingRates.Count && rateStarts[rate + 1] <= i)
					rate++;
				if (i > 0)
					time += 1000000 / samplingRates[rate];
				dat.Append(i + 1).Append(',').Append(Math.Round(time).ToString(inv));
				for (int c = 0; c < analogChannels.Count; c++)
					dat.Append(',').Append(analogSamples[c][i]);
				for (int c = 0; c < digitalChannels.Count; c++)
					dat.Append(',').Append(digitalSamples[c][i]);
				dat.Append("\r\n");
			}
			File.WriteAllText(path + ".cfg", cfg.ToString());
			File.WriteAllText(path + ".dat", dat.ToString());
		}
	}
}
