/*
 * Reads and writes an analyzer configuration as XML. The file holds a header section handled by
 * ProjectHeader, followed by a "PropChannel" element whose contents ProjectState loads or saves.
 * Loading returns false when the file is missing or when parsing throws any exception. Saving
 * takes each channel selected for measurement that has a raw-data ROI, collects its ROI and
 * pulse-width parameters from PropAnalyzer, and passes them to ChannelSettings before writing.
 * PropAnalyzer and PropChannels must be set before SaveConfig is called.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Diagnostics;
using LTPPropNetDll;
using LTP_Analyzer;

class AnalyzerConfigFile
{
	public CPropAnalyzerNet PropAnalyzer;
	public CPropChannelsNet PropChannels;
	public ProjectState ChannelSettings;
	public ProjectHeader GeneralSettings;
	readonly string PROP_CHANNEL = "PropChannel";
	public AnalyzerConfigFile()
	{
		GeneralSettings = new ProjectHeader();
		ChannelSettings = new ProjectState();
	}

	public bool LoadConfig(string filename)
	{
		FileInfo file = new FileInfo(filename);
		if (!file.Exists)
		{ return false; }

		using (XmlTextReader txtreader = new XmlTextReader(filename))
		{
			// With no resolver, the reader does not fetch external resources such as DTDs
			// referenced by the file.
			txtreader.XmlResolver = null;
			try
			{
				txtreader.Read();

				txtreader.MoveToContent();
				GeneralSettings.ReadHeader(txtreader);
				// The end-element check runs first, so reading stops at the first closing
				// PropChannel tag. Any PropChannel start element before that tag goes to
				// ChannelSettings.Load.
				while (txtreader.Read())
				{
					if (txtreader.NodeType == XmlNodeType.EndElement && txtreader.Name == PROP_CHANNEL)
					{ break; }
					if (txtreader.Name == PROP_CHANNEL)
					{ ChannelSettings.Load(txtreader); }
				}
			}
			catch (System.FieldAccessException fae)
			{
				Trace.WriteLine("Error:CProperties:Read:" + fae.Message);
				return false;
			}
			catch (Exception ex)
			{
				Trace.WriteLine("Error:CProperties:Read:" + ex.Message);
				return false;
			}

			txtreader.Close();
		}

		return true;
	}

	public void SaveConfig(string filename)
	{
		XmlTextWriter txtwriter = new XmlTextWriter(filename, null);

		XmlWriterSettings settings = new XmlWriterSettings();
		// With indenting off and empty newline characters, the whole document is written on one
		// line.
		settings.Indent = false;
		settings.NewLineChars = "";
		settings.NewLineHandling = NewLineHandling.Replace;

		using (XmlWriter writer = XmlWriter.Create(txtwriter, settings))
		{
			writer.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'");
			writer.WriteStartElement("properties");

			GeneralSettings.WriteHeader(writer);
			writer.WriteStartElement(PROP_CHANNEL);

			// Assign this before Save, which writes the channel section.
			ChannelSettings.Channels = PropChannels;
			ushort[] actives = PropChannels.GetSelectedForMeasurement();
			Dictionary<ushort, RawDataRoiOffline> rawRoisOfflineDic = new Dictionary<ushort, RawDataRoiOffline>();
			Dictionary<ushort, PulseWidthParams> paramsOfflineDic = new Dictionary<ushort, PulseWidthParams>();
			foreach (ushort chIndex in actives)
			{
				RawDataRoiOffline roi = new RawDataRoiOffline();
				// A channel with no raw-data ROI gets no entry in either dictionary, so both
				// dictionaries have the same channel keys.
				if (PropAnalyzer.GetROICount(CPropAnalyzerNet.enAnDataType.rawdata, chIndex) > 0)
				{
					CRawDataRoiNet rawData = PropAnalyzer.GetRawDataRoi(chIndex);
					NetDataMapper.CopyRoiToOffline(chIndex, rawData, roi);
					roi.DetectionMethod = PropAnalyzer.GetDetectionMethod(CPropAnalyzerNet.enAnDataType.rawdata);
					rawRoisOfflineDic.Add(chIndex, roi);

					PulseWidthParams paramOffline = new PulseWidthParams();
					CAnalyzerParamsNet paramNet = PropAnalyzer.GetAnalyzerParams(chIndex);
					NetDataMapper.CopyParamsToSet(chIndex, paramNet, paramOffline);
					paramsOfflineDic.Add(chIndex, paramOffline);
				}
			}

			ChannelSettings.SetRawDataRois(rawRoisOfflineDic);
			ChannelSettings.SetParamSets(paramsOfflineDic);

			ChannelSettings.Save(writer);

			// The first call closes PropChannel and the second closes properties.
			writer.WriteEndElement();
			writer.WriteEndElement();

			writer.Close();
		}
	}
}
