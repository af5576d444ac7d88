/*
 * The other half of CPropPlotUINet: the native object with the axis presets offered by the raw X
 * (ms), raw Y (µV) and parameter Y combo boxes of the main window, and their default entries.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LTPPropNetDll
{
    public partial class CPropPlotUINet
    {
        /// <summary>
        /// The unit text for each unit index used by the presets and by s_ParamUnits: 0 ms, 1 µV, 2
        /// µVms, 3 V/s. Index 4 is the unit of the unitless ratio presets.
        /// </summary>
        private static readonly string[] s_Units = { "ms", "µV", "µVms", "V/s", "" };

        /// <summary>The unit (index into s_Units) of each single-pulse parameter; ratios have none.</summary>
        private static readonly int[] s_ParamUnits = { 1, 0, 2, 1, 0, 3, 3, 2 };

        private static readonly (string Label, double Min, double Max, int Unit)[] s_RawX =
        {
            ("0 - 10 ms", 0, 10, 0), ("0 - 20 ms", 0, 20, 0), ("0 - 50 ms", 0, 50, 0), ("0 - 100 ms", 0, 100, 0), ("0 - 200 ms", 0, 200, 0)
        };

        private static readonly (string Label, double Min, double Max, int Unit)[] s_RawY =
        {
            ("±200 µV", -200, 200, 1), ("±500 µV", -500, 500, 1), ("±1000 µV", -1000, 1000, 1), ("±2000 µV", -2000, 2000, 1), ("±5000 µV", -5000, 5000, 1)
        };

        /// <summary>
        /// The presets are grouped by unit. CLR_PropPlotUI_GetDefaultYAxisIndex takes the first
        /// match, so each unit starts at its smallest range: µV at 0, ms at 3, µVms at 5, V/s at 7
        /// and ratios at 9.
        /// </summary>
        private static readonly (string Label, double Min, double Max, int Unit)[] s_ParamY =
        {
            ("0 - 1000 µV", 0, 1000, 1), ("0 - 2000 µV", 0, 2000, 1), ("0 - 5000 µV", 0, 5000, 1),
            ("0 - 10 ms", 0, 10, 0), ("0 - 20 ms", 0, 20, 0),
            ("0 - 5000 µVms", 0, 5000, 2), ("0 - 20000 µVms", 0, 20000, 2),
            ("-1 - 1 V/s", -1, 1, 3), ("-2 - 2 V/s", -2, 2, 3),
            ("0 - 2", 0, 2, 4), ("0 - 4", 0, 4, 4)
        };

        /// <summary>Raw X 0 - 50 ms and raw Y ±2000 µV by default.</summary>
        public unsafe CPropPlotUINet()
        {
            // New returns zeroed memory, so every vector starts with n 0 and pS null, and every
            // field is zero until it is set below.
            m_PropPlotUI = Module1.New<CPropPlotUI>();
            // These are indexes into s_RawX and s_RawY: entry 2 is "0 - 50 ms" and entry 3 is
            // "±2000 µV".
            m_PropPlotUI->iXAxisPopupDefaultIndex = 2;
            m_PropPlotUI->iRawYAxisPopupDefaultIndex = 3;
            // X, Y1 and Y2 hold the raw X, raw Y and parameter Y presets. DestructClrObject frees
            // all three.
            Fill(&m_PropPlotUI->vAxisSettingsX, s_RawX);
            Fill(&m_PropPlotUI->vAxisSettingsY1, s_RawY);
            Fill(&m_PropPlotUI->vAxisSettingsY2, s_ParamY);
        }

        private static unsafe void Fill(CPropPlotUI.CAxisSettingsVector* v, (string Label, double Min, double Max, int Unit)[] presets)
        {
            // One zeroed block of presets.Length entries (for example 5 for s_RawX). FreeVector
            // releases it with Module1.delete, so allocation and release must both go through
            // Module1.
            v->pS = (CPropPlotUI.CAxisSettings*)Module1.@new((uint)(presets.Length * sizeof(CPropPlotUI.CAxisSettings)));
            v->n = presets.Length;
            for (int i = 0; i < presets.Length; i++)
            {
                v->pS[i].dMin = presets[i].Min;
                v->pS[i].dMax = presets[i].Max;
                v->pS[i].iUnitIndex = presets[i].Unit;
                SetString(&v->pS[i].strLabel, presets[i].Label);
                // The unit text comes from s_Units at the same index that was stored in
                // iUnitIndex.
                SetString(&v->pS[i].strUnit, s_Units[presets[i].Unit]);
            }
        }

        /// <summary>Up to 15 bytes stay in the inline buffer; longer text is allocated and pointed to.</summary>
        private static unsafe void SetString(CPropPlotUI.StdString* s, string text)
        {
            // The bytes include a terminating zero, so a 9-character label gives 10 bytes in the
            // encoding used.
            byte[] bytes = Encoding.Default.GetBytes(text + "\0");
            byte* chars = s->Buf;
            s->Res = 15;
            // More than 16 bytes means more than 15 characters. The inline buffer then holds the
            // address of a heap block of exactly that size. For example, 20 characters give 21
            // bytes, a 21-byte block and Res 20.
            if (bytes.Length > 16)
            {
                chars = (byte*)Module1.@new((uint)bytes.Length);
                *(byte**)s->Buf = chars;
                s->Res = bytes.Length - 1;
            }
            Marshal.Copy(bytes, 0, (IntPtr)chars, bytes.Length);
            // Size counts the text without its terminator.
            s->Size = bytes.Length - 1;
        }

        private static unsafe void FreeVector(CPropPlotUI.CAxisSettingsVector* v)
        {
            // Only strings whose capacity exceeds the inline 15 own a heap block, which matches
            // the branch in SetString. The blocks are freed before the entry array that holds
            // their addresses.
            for (int i = 0; i < v->n; i++)
                foreach (CPropPlotUI.StdString* s in new[] { &v->pS[i].strLabel, &v->pS[i].strUnit })
                    if (s->capacity() > 15)
                        Module1.delete(*(byte**)s->Buf);
            Module1.delete(v->pS);
        }

        private unsafe void DestructClrObject()
        {
            // Free clears m_PropPlotUI, so a second Dispose returns here and frees nothing twice.
            if (m_PropPlotUI == null)
                return;
            // The vectors are embedded in the native object, so they are freed while that object
            // is still allocated.
            FreeVector(&m_PropPlotUI->vAxisSettingsX);
            FreeVector(&m_PropPlotUI->vAxisSettingsY1);
            FreeVector(&m_PropPlotUI->vAxisSettingsY2);
            Module1.Free(ref m_PropPlotUI);
        }

        /// <summary>The first parameter Y preset in the parameter's unit.</summary>
        private static unsafe int CLR_PropPlotUI_GetDefaultYAxisIndex(CPropPlotUI.CAllParamYAxisSettings* all, CPropPlotUI.EnParameter param)
        {
            // Ratio parameters and values outside the table get unit 4. For example, param 5
            // (fEPSPSlope1090_p) maps to unit 3, V/s, and with the constructor's presets the loop
            // returns 7, "-1 - 1 V/s". Param 8 maps to unit 4 and returns 9.
            int unit = (int)param < s_ParamUnits.Length ? s_ParamUnits[(int)param] : 4;
            for (int i = 0; i < all->vAxisSettings.size(); i++)
                if (all->vAxisSettings.pS[i].iUnitIndex == unit)
                    return i;
            // When no preset has the unit, the first preset is used.
            return 0;
        }
    }
}
