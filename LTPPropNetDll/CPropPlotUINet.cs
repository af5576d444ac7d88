/*
 * Reads the plot axis presets held in a native CPropPlotUI and gives them to managed callers as
 * lists of CAxisSettingsNet. Each list getter walks one native vector by index and copies every
 * entry into a new managed object, so a list is a snapshot that does not follow later native
 * changes. The default-index getters read plain native fields, while GetDefaultYAxisIndex asks
 * native code about the same collection that GetParamYAxisSettings lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace LTPPropNetDll
{
    public partial class CPropPlotUINet : IDisposable
    {
        /// <summary>
        /// Must point to a live native object, since every method dereferences it directly.
        /// </summary>
        protected unsafe CPropPlotUI* m_PropPlotUI;

        public unsafe int GetRawXAxisSettingsDefaultIndex()
        {
            return m_PropPlotUI->iXAxisPopupDefaultIndex;
        }

        public unsafe List<CAxisSettingsNet> GetRawXAxisSettings()
        {
            List<CAxisSettingsNet> AxisSettingsList = new List<CAxisSettingsNet>();
            int i = 0;

            // size() is re-read on every pass. An empty vector yields an empty list, never null.
            while (i < m_PropPlotUI->vAxisSettingsX.size())
            {
                CAxisSettingsNet c = new CAxisSettingsNet(&m_PropPlotUI->vAxisSettingsX.pS[i]);
                AxisSettingsList.Add(c);
                i += 1;
            }

            return AxisSettingsList;
        }

        public unsafe int GetRawYAxisSettingsDefaultIndex()
        {
            return m_PropPlotUI->iRawYAxisPopupDefaultIndex;
        }

        public unsafe List<CAxisSettingsNet> GetRawYAxisSettings()
        {
            List<CAxisSettingsNet> AxisSettingsList = new List<CAxisSettingsNet>();
            int i = 0;

            while (i < m_PropPlotUI->vAxisSettingsY1.size())
            {
                CAxisSettingsNet c = new CAxisSettingsNet(&m_PropPlotUI->vAxisSettingsY1.pS[i]);
                AxisSettingsList.Add(c);
                i += 1;
            }

            return AxisSettingsList;
        }

        public unsafe List<CAxisSettingsNet> GetParamYAxisSettings()
        {
            List<CAxisSettingsNet> AxisSettingsList = new List<CAxisSettingsNet>();
            int i = 0;

            while (i < m_PropPlotUI->vAxisSettingsY2.size())
            {
                CAxisSettingsNet c = new CAxisSettingsNet(&m_PropPlotUI->vAxisSettingsY2.pS[i]);
                AxisSettingsList.Add(c);
                i += 1;
            }

            return AxisSettingsList;
        }

        /// <summary>
        /// Passes the address of vAxisSettingsY2 reinterpreted as CAllParamYAxisSettings*. param is
        /// converted by numeric value, so enParameter and the native EnParameter must keep the same
        /// order.
        /// </summary>
        public unsafe int GetDefaultYAxisIndex(enParameter param)
        {
            return CLR_PropPlotUI_GetDefaultYAxisIndex((CPropPlotUI.CAllParamYAxisSettings*)&m_PropPlotUI->vAxisSettingsY2, (CPropPlotUI.EnParameter)param);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
        {
            if (disposing)
                DestructClrObject();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public class CAxisSettingsNet
        {
            public double Min;
            public double Max;
            public String Label;
            public String Unit;
            public int UnitIndex;
            public int Tag;

            /// <summary>
            /// Copies the native entry field by field, so the finished object keeps no link to
            /// native memory.
            /// </summary>
            public unsafe CAxisSettingsNet(CPropPlotUI.CAxisSettings* s)
            {
                Min = s->dMin;
                Max = s->dMax;
                {
                    void* labelChars;
                    // When capacity() exceeds 0xf, the first pointer-sized field of strLabel is
                    // taken as the address of the characters; otherwise they are read from
                    // strLabel's own storage. new String(sbyte*) then copies bytes up to the first
                    // zero byte.
                    if (s->strLabel.capacity() > 0xf)
                        labelChars = *(Byte**)&s->strLabel;
                    else
                        labelChars = &s->strLabel;
                    Label = new String((sbyte*)labelChars);
                }
                {
                    // Same two-way choice as for Label, applied to strUnit.
                    void* unitChars;
                    if (s->strUnit.capacity() > 0xf)
                        unitChars = *(Byte**)&s->strUnit;
                    else
                        unitChars = &s->strUnit;
                    Unit = new String((sbyte*)unitChars);
                }
                UnitIndex = s->iUnitIndex;
                Tag = s->iTag;
            }

            /// <summary>
            /// Leaves Min, Max, UnitIndex and Tag at 0, and Label and Unit null.
            /// </summary>
            public CAxisSettingsNet()
            {
            }
        }


    }
}
