/*
 * Fills tool-strip combo boxes with axis presets from a CPropPlotUINet object, wrapping each
 * preset in an item that keeps its label, min and max. A caller first runs InitValues on a
 * concrete subclass to fill the list, then reads the range of an entry by index or of the current
 * selection.
 */
using System.Windows.Forms;

using LTPPropNetDll;

namespace LTP_Analyzer
{
    /// <summary>
    /// Copies the label and limits out of an axis setting when built, so the item no longer refers
    /// to it; ToString gives the label the combo box displays.
    /// </summary>
    public class TSComboBoxItem
    {
        public string Text;
        public double Min;
        public double Max;
        public TSComboBoxItem(CPropPlotUINet.CAxisSettingsNet AxisSettings)
        {
            Text = AxisSettings.Label;
            Min = AxisSettings.Min;
            Max = AxisSettings.Max;
        }
        public override string ToString()
        {
            return Text;
        }
    }

    public abstract class TSComboBoxAxisSettings : ToolStripComboBox
    {
        public int DefaultIndex;
        public abstract void InitValues(CPropPlotUINet PPlotUI);
        /// <summary>
        /// Throws if index is out of range; an entry that is not a TSComboBoxItem makes the cast
        /// null, and the field access then throws.
        /// </summary>
        public virtual void GetAxisValuesFromIndex(int index, out double Min, out double Max)
        {
            Min = (Items[index] as TSComboBoxItem).Min;
            Max = (Items[index] as TSComboBoxItem).Max;
        }
        /// <summary>
        /// Needs a selection: with SelectedIndex at -1, as before any item is chosen, the Items
        /// lookup throws.
        /// </summary>
        public virtual void GetCurrentAxisValues(out double Min, out double Max)
        {
            Min = (Items[SelectedIndex] as TSComboBoxItem).Min;
            Max = (Items[SelectedIndex] as TSComboBoxItem).Max;
        }
    }

    public class TSComboBoxXAxisRaw : TSComboBoxAxisSettings
    {
        public override void InitValues(CPropPlotUINet PPlotUI)
        {
            foreach (CPropPlotUINet.CAxisSettingsNet AxisSettings in PPlotUI.GetRawXAxisSettings())
            {
                TSComboBoxItem MyItem = new TSComboBoxItem(AxisSettings);
                this.Items.Add( MyItem );
            }  
            
            // Selection is set only after the items exist, because the default index refers into
            // the list just filled.
            SelectedIndex = PPlotUI.GetRawXAxisSettingsDefaultIndex();
        }
        public TSComboBoxXAxisRaw()
        {
        }
    }
    public class TSComboBoxYAxisRaw : TSComboBoxAxisSettings
    {
        public override void InitValues(CPropPlotUINet PPlotUI)
        {
            foreach (CPropPlotUINet.CAxisSettingsNet AxisSettings in PPlotUI.GetRawYAxisSettings())
            {
                TSComboBoxItem MyItem = new TSComboBoxItem(AxisSettings);
                this.Items.Add(MyItem);
            }

            SelectedIndex = PPlotUI.GetRawYAxisSettingsDefaultIndex();
        }
        public TSComboBoxYAxisRaw()
        {
        }
    }
    public class TSComboBoxYAxisParam : TSComboBoxAxisSettings
    {
        public override void InitValues(CPropPlotUINet PPlotUI)
        {
            // Only fills the list and sets no selection, so GetCurrentAxisValues needs an item
            // chosen first.
            foreach (CPropPlotUINet.CAxisSettingsNet AxisSettings in PPlotUI.GetParamYAxisSettings())
            {
                TSComboBoxItem MyItem = new TSComboBoxItem(AxisSettings);
                this.Items.Add(MyItem);
            }
        }
        public TSComboBoxYAxisParam()
            : base()
        {
        }
    }
}
