/*
 * Holds the analyzer settings of one channel for the two pulse widths: a noise threshold, an
 * averaging interval and a response kind each. It writes them to or reads them from a
 * PropAnalyzerParams element. Load returns at once when the entry has no such element, and
 * otherwise clamps both thresholds and both intervals into the limits published by
 * CPropAnalyzerNet.
 */
using System;
using System.Globalization;

using System.Xml;				// read and write session XML files

using LTPPropNetDll;

internal class PulseWidthParams
{
  public double NoiseThresholdPw1;
  public Int32 AverageIntervalPw1;
  public enResponse ResponsePw1;

  public double NoiseThresholdPw2;
  public Int32 AverageIntervalPw2;
  public enResponse ResponsePw2;

  private string m_tag = "PropAnalyzerParams";

  public void Save(XmlWriter writer)
  {
    writer.WriteStartElement(m_tag);
    {
      // The number is formatted in the invariant culture, as double.Parse in Load reads it, so a
      // file reads back the same under any decimal separator.
      writer.WriteElementString("NoiseThresholdPW1", NoiseThresholdPw1.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("AverageIntervalPW1", AverageIntervalPw1.ToString());
      // Enum values are written by name and read back with Enum.Parse.
      writer.WriteElementString("ResponsePW1", ResponsePw1.ToString());

      writer.WriteElementString("NoiseThresholdPW2", NoiseThresholdPw2.ToString(CultureInfo.InvariantCulture));
      writer.WriteElementString("AverageIntervalPW2", AverageIntervalPw2.ToString());
      writer.WriteElementString("ResponsePW2", ResponsePw2.ToString());

    }
    writer.WriteEndElement();
  }

  public void Load(XmlReader reader)
  {
    reader.Read();
    reader.MoveToContent();

    // An entry saved from an empty dictionary holds only its channel id: nothing to load.
    if (reader.NodeType == XmlNodeType.EndElement)
      return;

    if (m_tag != reader.Name)
      throw new System.FieldAccessException("should not be here - no elments like <tigger/> defined!");

    while (reader.Read())
    {
      // Stops on this element's end tag, where ProjectState's loop expects the reader.
      if (reader.NodeType == XmlNodeType.EndElement && reader.Name == m_tag)
      {
        break;
      }

      // Empty elements are skipped and keep the value the field already had.
      if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
      {

        if (reader.Name == "NoiseThresholdPW1")
        {
          NoiseThresholdPw1 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
        }
        if (reader.Name == "AverageIntervalPW1")
        {
          AverageIntervalPw1 = int.Parse(reader.ReadString());
        }
        if (reader.Name == "ResponsePW1")
        {
          // Enum.Parse throws on a name that enResponse does not define.
          ResponsePw1 = (enResponse)System.Enum.Parse(typeof(enResponse), reader.ReadString());
        }

        if (reader.Name == "NoiseThresholdPW2")
        {
          NoiseThresholdPw2 = double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
        }
        if (reader.Name == "AverageIntervalPW2")
        {
          AverageIntervalPw2 = int.Parse(reader.ReadString());
        }
        if (reader.Name == "ResponsePW2")
        {
          ResponsePw2 = (enResponse)System.Enum.Parse(typeof(enResponse), reader.ReadString());
        }

        // range check ...
        // Nosie threshold
        if (NoiseThresholdPw1 < CPropAnalyzerNet.MinParamsNoiseThreshold)
        {
          NoiseThresholdPw1 = CPropAnalyzerNet.MinParamsNoiseThreshold;
        }
        // The clamping runs after every element rather than once at the end, so fields not yet
        // read are clamped from their defaults and later overwritten. A field absent from the file
        // ends as its default pulled into range; for example, an unread threshold of 0 becomes
        // MinParamsNoiseThreshold if that minimum is above 0.
        if (NoiseThresholdPw1 > CPropAnalyzerNet.MaxParamsNoiseThreshold)
        {
          // A value above the maximum is cut down to it: with a maximum of 3, a saved 5 loads as
          // 3.
          NoiseThresholdPw1 = CPropAnalyzerNet.MaxParamsNoiseThreshold;
        }

        if (NoiseThresholdPw2 < CPropAnalyzerNet.MinParamsNoiseThreshold)
        {
          NoiseThresholdPw2 = CPropAnalyzerNet.MinParamsNoiseThreshold;
        }
        if (NoiseThresholdPw2 > CPropAnalyzerNet.MaxParamsNoiseThreshold)
        {
          NoiseThresholdPw2 = CPropAnalyzerNet.MaxParamsNoiseThreshold;
        }

        // average interval
        if (AverageIntervalPw1 < CPropAnalyzerNet.MinParamsAverageInterval)
        {
          AverageIntervalPw1 = CPropAnalyzerNet.MinParamsAverageInterval;
        }
        if (AverageIntervalPw1 > CPropAnalyzerNet.MaxParamsAverageInterval)
        {
          AverageIntervalPw1 = CPropAnalyzerNet.MaxParamsAverageInterval;
        }

        // The intervals are held to their own range in the same way, using the average interval
        // limits.
        if (AverageIntervalPw2 < CPropAnalyzerNet.MinParamsAverageInterval)
        {
          AverageIntervalPw2 = CPropAnalyzerNet.MinParamsAverageInterval;
        }
        if (AverageIntervalPw2 > CPropAnalyzerNet.MaxParamsAverageInterval)
        {
          AverageIntervalPw2 = CPropAnalyzerNet.MaxParamsAverageInterval;
        }


      }
    }
  }

}
