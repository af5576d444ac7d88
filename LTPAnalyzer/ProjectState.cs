/*
 * Holds one analysis session, the channels selected for measurement with their analyzer
 * parameters, raw-data ROIs and UI state, and writes it to or reads it from session XML. Save
 * writes the ROI section, then the parameter section, then the UI state. Each per-channel section
 * carries a Count attribute and one entry per selected channel with its id. Load rebuilds the two
 * dictionaries and the UI config from whichever sections it finds, using Count to know how many
 * entries to step through. Save dereferences all three, so the Set methods or Load must run first.
 */
using System;
using System.Collections.Generic;

using System.Xml;				// read and write session XML files

using LTPPropNetDll;
using LTP_Analyzer;


internal class ProjectState
{
  public ProjectState()
  {
    Channels = new CPropChannelsNet();
  }

  public void SetParamSets(Dictionary<UInt16, PulseWidthParams> propAnalyzerParamsDict)
  {
    // Keeps the caller's dictionary itself, not a copy, so later changes to it appear in the next
    // Save.
    ParamSets = propAnalyzerParamsDict;
  }

  public void SetRawDataRois(Dictionary<UInt16, RawDataRoiOffline> channelRawDataROIsDict)
  {
    RawDataRois = channelRawDataROIsDict;
  }

  public void SetUiConfig(CPropUIConfigOffline offline)
  {
    UiConfig = offline;
  }

  public void Save(XmlWriter writer)
  {
    writer.WriteStartElement(m_xmlSessionListTag);

    writeChannelSelection(writer);

    writePropAnalyzerParams(writer);

    writeGUIStateOffline(writer);

    writer.WriteEndElement();
  }

  private void writeChannelSelection(XmlWriter writer)
  {
    // raw data ROIs of all channels selected for measurement ...
    writer.WriteStartElement(m_xmlPropSessionForSinglePulse);
    // Load reads exactly this many entries, so it must equal the number written by the loop below.
    writer.WriteAttributeString(m_xmlPropSessionChannelSelectionCount, 
      Channels.GetSelectedForMeasurement().Length.ToString());

    foreach (UInt16 idChannel in Channels.GetSelectedForMeasurement())
    {
      writer.WriteStartElement(m_xmlPropSessionChannelProps);
      writer.WriteElementString(m_xmlPropSessionChannelProp_id, idChannel.ToString());
      // With an empty dictionary only the id is written; otherwise every selected channel must be
      // a key, or the indexer throws KeyNotFoundException.
      if (RawDataRois.Count > 0)
      {
        RawDataRois[idChannel].Save(writer);
      }
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
  }

  private void writePropAnalyzerParams(XmlWriter writer)
  {
    // analyzer params of all channels selected for measurement ...
    writer.WriteStartElement(m_xmlPropSessionForEachChannel);
    writer.WriteAttributeString(m_xmlPropSessionChannelSelectionCount,
      Channels.GetSelectedForMeasurement().Length.ToString());

    foreach (UInt16 idChannel in Channels.GetSelectedForMeasurement())
    {
      writer.WriteStartElement(m_xmlPropSessionChannelProps);
      writer.WriteElementString(m_xmlPropSessionChannelProp_id, idChannel.ToString());
      if (ParamSets.Count > 0)
      {
        ParamSets[idChannel].Save(writer);
      }
      writer.WriteEndElement();
    }
    writer.WriteEndElement();
  }
  
  private void writeGUIStateOffline(XmlWriter writer)
  {
    writer.WriteStartElement(m_xmlGUIStateOffline);

    UiConfig.Save(writer);

    writer.WriteEndElement();
  }

  public void Load(XmlReader reader)
  {
    reader.Read();		// go to next node
    reader.MoveToContent();

    if (m_xmlSessionListTag != reader.Name)
      throw new System.FieldAccessException("should not be here - no elments like <sessionList/> defined!");

    // Fresh objects, so loading replaces the previous session instead of merging into it; a
    // section missing from the file leaves its dictionary empty.
    ParamSets = new Dictionary<UInt16, PulseWidthParams>();
    RawDataRois = new Dictionary<UInt16, RawDataRoiOffline>();
    UiConfig = new CPropUIConfigOffline();

    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.EndElement && reader.Name == m_xmlSessionListTag)
      {
        break;
      }

      if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
      {
        if (reader.Name == m_xmlPropSessionForEachChannel)
        {
          // load propSession struct of each channel ...
          int countChannelProps = int.Parse(reader.GetAttribute(m_xmlPropSessionChannelSelectionCount));
          for (int i = 0; i < countChannelProps; ++i)
          {

            // The first step lands on the entry element and the second on its channel id element,
            // whose text ReadString then takes.
            reader.Read();
            reader.MoveToContent();

            reader.Read();
            reader.MoveToContent();

            UInt16 idChannel = UInt16.Parse(reader.ReadString());

            // read analyzer param struct of selected channel ...
            PulseWidthParams analyzerParams = new PulseWidthParams();

            // Load advances to the next content node, which is either the parameter element or the
            // entry's end tag.
            analyzerParams.Load(reader);
            // An entry holding only the id leaves the reader on its end tag, with nothing to add.
            if (reader.Name == m_xmlPropSessionChannelProps)
              continue;
            // Add throws if the file lists the same channel id twice.
            ParamSets.Add(idChannel, analyzerParams);

            // Steps from the parameter element's end tag onto the entry's end tag, so the next
            // pass starts at the following entry; this assumes no whitespace nodes.
            reader.Read();
          }
        }

        if (reader.Name == m_xmlPropSessionForSinglePulse)
        {
          // load propSession struct of each channel ...
          int countChannelProps = int.Parse(reader.GetAttribute(m_xmlPropSessionChannelSelectionCount));
          for (int i = 0; i < countChannelProps; ++i)
          {
            reader.Read();
            reader.MoveToContent();

            reader.Read();
            reader.MoveToContent();

            UInt16 idChannel = UInt16.Parse(reader.ReadString());

            // read raw data ROIs of selected channel ...
            RawDataRoiOffline channelRawRoi = new RawDataRoiOffline();

            channelRawRoi.Load(reader);
            if (reader.Name == m_xmlPropSessionChannelProps)
              continue;
            RawDataRois.Add(idChannel, channelRawRoi);

            reader.Read();
          }
        }

        if (reader.Name == m_xmlGUIStateOffline)
        {
          // read offline state
          CPropUIConfigOffline offlinePropConfig = new CPropUIConfigOffline();

          offlinePropConfig.Load(reader);
          UiConfig = offlinePropConfig;

          // Moves one node past where the UI config's Load stopped; this loop passes over the
          // remaining end tags.
          reader.Read();
        }
      }
    }
  }	//  Load - end


  #region  member vars

  public Dictionary<UInt16, PulseWidthParams> ParamSets;
  public Dictionary<UInt16, RawDataRoiOffline> RawDataRois;

  public CPropUIConfigOffline UiConfig;

  public CPropChannelsNet Channels;


  #region  xml section tags

  /// <summary>
  /// Save and Load share these tag strings; changing one means existing session files no longer
  /// match.
  /// </summary>
  private String m_xmlSessionListTag = "PropAnalyzerSessionList";

  private String m_xmlPropSessionChannelSelectionCount = "Count";
  private String m_xmlPropSessionForEachChannel = "foreachselectedChannelNoPulseType";
  private String m_xmlPropSessionForSinglePulse = "SinglePulseChannelTypeSelected";
  private String m_xmlPropSessionChannelProps = "onePropSession";
  private String m_xmlPropSessionChannelProp_id = "channelIDofPropSession";

  // CPropUIConfigOffline UiConfig
  private String m_xmlGUIStateOffline = "GUIStateOffline";
  #endregion xml section tags

  #endregion   member vars

}
