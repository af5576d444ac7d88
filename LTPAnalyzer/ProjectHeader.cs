using System;
using System.Windows.Forms;

using System.Xml;				// read and write session XML files


internal class ProjectHeader
{

  // number of properites saved in the session archive ...
  private const Int32 dftOfflineProperties = 4;

  /// <summary>
  /// Written into the header and compared on read; a file carrying another module name is rejected.
  /// </summary>
  private const String m_smoduleName = "BRANELOR LTP Analyzer";				// name of module for app name

  public string Version;
  public string Creator;
  public Int32 Revision;
  public string Owner;
  public string Notes;
  public Int32 PropertyCount;
  public System.Guid Id;

  // xml tags
  private string XmlListOfMetaData = "PropSessionInfoData";
  private string m_xmlModuleName = "moduleName";
  private string m_xmlCountOfMetaData = "count";
  private string m_xmlVersionOfModule = "moduleVersion";
  private string m_xmlHISFileName = "HISfile";
  private string m_xmlHFSFileName = "HFSfile";
  private string m_xmlMCDFileName = "MCDfile";
  private string m_xmlMainComment = "mainComment";
  private string m_xmlGUID = "GUID";

  public void WriteHeader(XmlWriter writer)
  {
    writer.WriteStartElement(XmlListOfMetaData);
    {
      // include module name for later check if a xml is viewable in selected sbs module
      // like LTP-Analyzer or PPF-Analyzer
      writer.WriteElementString(m_xmlModuleName, m_smoduleName);

      writer.WriteElementString(m_xmlVersionOfModule, Application.ProductVersion);

      // The HFS tag carries a revision number, read back into Revision with Int32.Parse, so it
      // must stay numeric.
      writer.WriteElementString(m_xmlHFSFileName, "1");

      // number of properties included like: HIS filename, HFS filename, ... 
      writer.WriteElementString(m_xmlCountOfMetaData, dftOfflineProperties.ToString());

      // Creator is stored under the HIS tag and read back from it.
      writer.WriteElementString(m_xmlHISFileName, Creator);

      // Owner is kept under the MCD tag and read back from it.
      writer.WriteElementString(m_xmlMCDFileName, Owner);

      writer.WriteElementString(m_xmlMainComment, Notes);

      writer.WriteElementString(m_xmlGUID, Id.ToString());

    }
    writer.WriteEndElement();
  }

  public void ReadHeader(XmlReader reader)
  {
    reader.Read();
    reader.MoveToContent();

    if (XmlListOfMetaData != reader.Name)
      throw new System.FieldAccessException("should not be here - no elments like <metadataList/> defined!");

    // Tags are matched by name, so their order in the file does not matter to this loop.
    while (reader.Read())
    {
      if (reader.NodeType == XmlNodeType.EndElement && reader.Name == XmlListOfMetaData)
      {
        break;
      }

      if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement)
      {
        if (reader.Name == m_xmlModuleName)
        {
          // check if app name is correct
          if (reader.ReadString() != m_smoduleName)
          {
            // A mismatched module name stops the header read with an exception.
            throw new System.FieldAccessException("should not be here - wrong parameter in moduleName tag!");
          }
        }
        if (reader.Name == m_xmlVersionOfModule)
        {
          Version = reader.ReadString();
        }
        if (reader.Name == m_xmlHFSFileName)
        {
          string s = reader.ReadString();
          Revision = Int32.Parse(s);
        }
        if (reader.Name == m_xmlCountOfMetaData)
        {
          string s = reader.ReadString();
          PropertyCount = Int32.Parse(s);
        }
        if (reader.Name == m_xmlHISFileName)
        {
          Creator = reader.ReadString();
        }
        if (reader.Name == m_xmlMCDFileName)
        {
          Owner = reader.ReadString();
        }
        if (reader.Name == m_xmlMainComment)
        {
          Notes = reader.ReadString();

        }
        if (reader.Name == m_xmlGUID)
        {
          string s = reader.ReadString();
          // The Guid constructor throws FormatException on an empty or malformed string.
          Id = new System.Guid(s);

        }
      }
    }
  }

}
