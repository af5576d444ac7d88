/*
 * Reads and writes the raw-data regions of interest of one channel as session XML. TraceRoiOffline
 * is one window on a trace: a pulse with begin, end and manual cursor positions. RawDataRoiOffline
 * bundles three such windows with the single-pulse flag and the detection method, wrapping each
 * window in its own element and handing the writer or reader down to TraceRoiOffline. Each Load
 * expects the reader just before its own element and checks the tag. It returns with the reader on
 * that element's end tag, which the caller's loop relies on.
 */
using System;

using System.Xml;				// read and write session XML files

using LTPPropNetDll;


namespace LTP_Analyzer
{
  public class TraceRoiOffline
  {
    public enAnPulse Pulse;

    public int TBegin;

    public int TEnd;

    public int TManualCursor;

    private string m_tag = "TraceRoiProp";

    public void Save(XmlWriter writer)
    {
      writer.WriteStartElement(m_tag);
      {
        // The pulse is written in hex, so a value of 10 becomes "0xA"; Load parses it with base
        // 16, which accepts the 0x prefix.
        String s = String.Format("0x{0:X}", (int)Pulse);
        writer.WriteElementString("pulse", s);
        writer.WriteElementString("tBegin", TBegin.ToString());
        writer.WriteElementString("Tend", TEnd.ToString());
        writer.WriteElementString("ManualCursor", TManualCursor.ToString());
      }
      writer.WriteEndElement();
    }

    public void Load(XmlReader reader)
    {
      reader.Read();
      reader.MoveToContent();

      // The first content node after the current one must be this element, otherwise loading stops
      // with an exception.
      if (m_tag != reader.Name)
        throw new System.FieldAccessException("should not be here - no elments like <tigger/> defined!");

      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == m_tag)
        {
          break;
        }

        // Empty elements are passed over, leaving the field at its earlier value.
        if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
        {

          if (reader.Name == "pulse")
          {
            int pulse = System.Convert.ToInt32(reader.ReadString(), 16);
            Pulse = (enAnPulse)pulse;
          }
          if (reader.Name == "tBegin")
          {
            TBegin = int.Parse(reader.ReadString());
          }
          if (reader.Name == "Tend")
          {
            TEnd = int.Parse(reader.ReadString());
          }
          if (reader.Name == "ManualCursor")
          {
            TManualCursor = int.Parse(reader.ReadString());
          }
        }
      }
    }
  }

  /// <summary>
  /// Raw Data ROI consisting od three ROIs.
  /// </summary>
  public class RawDataRoiOffline
  {
    public TraceRoiOffline RoiSingle;

    public TraceRoiOffline RoiPaired1;

    public TraceRoiOffline RoiPaired2;

    public Boolean IsSinglePulse;

    public enDetectionMethod DetectionMethod;

    private string m_tag = "RawDataROIsSinglePulseProp";

    public RawDataRoiOffline()
    {
      RoiSingle = new TraceRoiOffline();
      RoiPaired1 = new TraceRoiOffline();
      RoiPaired2 = new TraceRoiOffline();
    }

    public void Save(XmlWriter writer)
    {
      writer.WriteStartElement(m_tag);
      {
        writer.WriteStartElement("singlePulse");
        RoiSingle.Save(writer);
        writer.WriteEndElement();
        writer.WriteStartElement("paired1Pulse");
        RoiPaired1.Save(writer);
        writer.WriteEndElement();
        writer.WriteStartElement("paired2Pulse");
        RoiPaired2.Save(writer);
        writer.WriteEndElement();
        // Written as 1 or 0; Load only recognises those two strings and leaves the flag unchanged
        // for anything else.
        int b = IsSinglePulse ? 1 : 0;
        writer.WriteElementString("isSinglePulse", b.ToString());
        // Written as its number; Enum.Parse in Load accepts the numeric string as well as a name.
        writer.WriteElementString("detectionMethod", ((int)DetectionMethod).ToString());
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
        if (reader.NodeType == XmlNodeType.EndElement && reader.Name == m_tag)
        {
          break;
        }

        if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
        {

          if (reader.Name == "singlePulse")
          {
            // The reader is on the wrapper element here; the nested Load reads on to the
            // TraceRoiProp element inside it, and this loop ignores the wrapper's end tag that
            // follows.
            RoiSingle.Load(reader);
          }
          if (reader.Name == "paired1Pulse")
          {
            RoiPaired1.Load(reader);
          }
          if (reader.Name == "paired2Pulse")
          {
            RoiPaired2.Load(reader);
          }
          if (reader.Name == "isSinglePulse")
          {
            String s = reader.ReadString();
            if (s == "0")
            {
              IsSinglePulse = false;
            }
            else if (s == "1")
            {
              IsSinglePulse = true;
            }
          }

          if (reader.Name == "detectionMethod")
          {
            String eName = reader.ReadString();
            DetectionMethod = (enDetectionMethod)System.Enum.Parse(typeof(enDetectionMethod), eName);
          }
        }
      }
    }



  }
}
