/*
 * Saves and restores the parameter selection of the somatic side and the dendritic side, each a
 * list index plus an enParameter value, inside one element named by name. Unlike the other
 * loaders, Load does not search by tag name but walks a fixed sequence of nodes. It therefore only
 * works with the exact nesting and order that Save produces.
 */
using System;

using System.Xml;				// read and write session XML files

using LTPPropNetDll;


namespace LTP_Analyzer
{
  public class CPropUIConfigOffline
  {
    /// <summary>
    /// Used as the element tag on both write and read, so a changed value no longer matches files
    /// already written.
    /// </summary>
    public string name = "PaireTabpageState";

    public CParamSelection ParamSelectSomatic;
    public CParamSelection ParamSelectDendritic;

    public CPropUIConfigOffline()
    {
      ParamSelectSomatic = new CParamSelection();
      ParamSelectDendritic = new CParamSelection();
    }

    public void Save(XmlWriter writer)
    {
      writer.WriteStartElement(name);
      {
        writer.WriteStartElement("paramSelectionSomatic");
        {
          ParamSelectSomatic.Save(writer);
        }
        writer.WriteEndElement();

        writer.WriteStartElement("paramSelectionDendritic");
        {
          ParamSelectDendritic.Save(writer);
        }
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    public void Load(XmlReader reader)
    {
      reader.Read();
      reader.MoveToContent();

      if (name != reader.Name)
        throw new System.FieldAccessException("should not be here - no elments like <guiStateOffline/> defined!");

      // read inner tags
      reader.Read();
      reader.MoveToContent();
      ParamSelectSomatic.Load(reader);
      // From the somatic selection's end tag, these two Reads step over </paramSelectionSomatic>
      // onto <paramSelectionDendritic>; the count assumes no whitespace nodes in between.
      reader.Read();
      reader.Read();
      reader.MoveToContent();
      ParamSelectDendritic.Load(reader);
    }

    public class CParamSelection
    {
      public Int32 ParamSelectIndex;
      public enParameter SelectedParam;

      private string m_tag = "SelexctParam";

      public void Save(XmlWriter writer)
      {
        writer.WriteStartElement(m_tag);
        {
          writer.WriteElementString("index", ParamSelectIndex.ToString());
          // Written by name, which Enum.Parse in Load turns back into the value.
          writer.WriteElementString("enum", SelectedParam.ToString());
        }
        writer.WriteEndElement();
      }

      public void Load(XmlReader reader)
      {
        reader.Read();
        reader.MoveToContent();

        if (m_tag != reader.Name)
          throw new System.FieldAccessException("should not be here - no elments like <SelectParamSomatic/> or <SelectParamSomatic/> defined!");

        while (reader.Read())
        {
          // Returns on this element's end tag, where the outer Load continues counting its steps.
          if (reader.NodeType == XmlNodeType.EndElement && reader.Name == m_tag)
          {
            break;
          }

          if ((reader.NodeType == XmlNodeType.Element) && !reader.IsEmptyElement)
          {

            if (reader.Name == "index")
            {
              ParamSelectIndex = int.Parse(reader.ReadString());
            }
            if (reader.Name == "enum")
            {
              String sEnum = reader.ReadString();
              SelectedParam = (enParameter)System.Enum.Parse(typeof(enParameter), sEnum);
            }
          }
        }
      }
    }
  }
}
