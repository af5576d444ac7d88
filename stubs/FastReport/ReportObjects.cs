// Stand-in for the FastReport report engine, written for this project: the report objects a
// template names (see Report.cs for the template format).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows.Forms.DataVisualization.Charting;

namespace FastReport
{
    public class ComponentBase
    {
        public string Name { get; internal set; }
        public bool Visible { get; set; } = true;
    }

    public class TextObject : ComponentBase
    {
    }

    public class CheckBoxObject : ComponentBase
    {
    }
}

namespace FastReport.MSChart
{
    /// <summary>A chart slot of the report; its chart has one title.</summary>
    public class MSChartObject : ComponentBase
    {
        public Chart Chart { get; } = new Chart();

        public MSChartObject()
        {
            if (Chart.Titles != null)
            {
                Chart.Titles.Add(new Title());
                return;
            }
            // Mono's Chart leaves Titles null and its collections' Add is not implemented: the
            // collection is set through its setter (public there) and the title put in its items.
            typeof(Chart).GetProperty("Titles").SetValue(Chart, Activator.CreateInstance(typeof(TitleCollection)));
            PropertyInfo items = typeof(Collection<Title>).GetProperty("Items", BindingFlags.NonPublic | BindingFlags.Instance);
            ((IList<Title>)items.GetValue(Chart.Titles)).Add(new Title());
        }
    }
}
