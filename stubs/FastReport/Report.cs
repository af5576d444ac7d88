// Stand-in for the FastReport report engine, written for this project. It renders nothing: Show
// and Design open a plain window listing the parameters (name = value), the registered data (each
// table of a DataSet with its rows, each enumerable with its items) and the visible objects.
// Template format: a text file, one object per line, "<type> <name>", type TextObject,
// CheckBoxObject or MSChartObject; blank lines are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using FastReport.MSChart;

namespace FastReport
{
    public class Report
    {
        private string m_FileName = "";
        private List<ComponentBase> m_Objects = new List<ComponentBase>();
        private SortedDictionary<string, object> m_Parameters = new SortedDictionary<string, object>();
        // Kept in the order registered; a name registered again is listed again.
        private List<KeyValuePair<string, object>> m_Data = new List<KeyValuePair<string, object>>();

        /// <summary>Reads the template's objects; parameters and data of an earlier load are dropped.</summary>
        public void Load(string fileName)
        {
            List<ComponentBase> objects = new List<ComponentBase>();
            foreach (string line in File.ReadAllLines(fileName))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                ComponentBase obj;
                switch (parts.Length == 2 ? parts[0] : "")
                {
                    case "TextObject": obj = new TextObject(); break;
                    case "CheckBoxObject": obj = new CheckBoxObject(); break;
                    case "MSChartObject": obj = new MSChartObject(); break;
                    default: throw new InvalidDataException(fileName + ": not \"<type> <name>\": " + line);
                }
                obj.Name = parts[1];
                objects.Add(obj);
            }
            m_FileName = fileName;
            m_Objects = objects;
            m_Parameters.Clear();
            m_Data.Clear();
        }

        public void SetParameterValue(string name, object value)
        {
            m_Parameters[name] = value;
        }

        public void RegisterData(DataSet data, string name)
        {
            m_Data.Add(new KeyValuePair<string, object>(name, data));
        }

        public void RegisterData(IEnumerable data, string name)
        {
            m_Data.Add(new KeyValuePair<string, object>(name, data));
        }

        /// <summary>The template's object of that name, or null.</summary>
        public ComponentBase FindObject(string name)
        {
            return m_Objects.FirstOrDefault(o => o.Name == name);
        }

        public void Show()
        {
            OpenWindow("Report preview");
        }

        public void Design()
        {
            OpenWindow("Report design");
        }

        private void OpenWindow(string title)
        {
            Form form = new Form { Text = title + " - " + m_FileName, Width = 800, Height = 600 };
            form.Controls.Add(new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Dock = DockStyle.Fill, Text = Listing()
            });
            form.Show();
        }

        private string Listing()
        {
            StringBuilder text = new StringBuilder("Parameters\r\n");
            foreach (KeyValuePair<string, object> p in m_Parameters)
                text.Append("  " + p.Key + " = " + p.Value + "\r\n");
            text.Append("Data\r\n");
            foreach (KeyValuePair<string, object> d in m_Data)
            {
                DataSet set = d.Value as DataSet;
                if (set == null)
                {
                    text.Append("  " + d.Key + "\r\n");
                    foreach (object item in (IEnumerable)d.Value)
                        text.Append("    " + string.Join(", ", item.GetType().GetProperties().Select(pi => pi.Name + " = " + pi.GetValue(item))) + "\r\n");
                    continue;
                }
                foreach (DataTable table in set.Tables)
                {
                    text.Append("  " + d.Key + "." + table.TableName + "\r\n");
                    foreach (DataRow row in table.Rows)
                        text.Append("    " + string.Join(", ", row.ItemArray) + "\r\n");
                }
            }
            text.Append("Objects\r\n");
            foreach (ComponentBase obj in m_Objects.Where(o => o.Visible))
            {
                text.Append("  " + obj.GetType().Name + " " + obj.Name);
                MSChartObject chart = obj as MSChartObject;
                if (chart != null)
                {
                    text.Append(": " + chart.Chart.Titles[0].Text);
                    foreach (var series in chart.Chart.Series)
                        text.Append("; series " + series.Name);
                }
                text.Append("\r\n");
            }
            return text.ToString();
        }
    }
}
