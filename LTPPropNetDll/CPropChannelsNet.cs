/*
 * Wraps a native channel object that tracks slices by ID: whether each is selected, selected for
 * measurement or marked for stimulation on the left or right, and which plot shows it. Save and
 * Load hand it the handle held inside a CXMLArchiveNet, so that archive must still own its native
 * object when they run. Slice and plot IDs go straight to Module1. The raw pointer is also handed
 * out, for callers that need the native object itself.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropChannelsNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropChannels* m_pPropChannels;

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads m_hHandle through the archive's native pointer. After the archive is disposed,
            // that pointer still refers to the deleted object, so the archive must stay undisposed
            // for the call.
            Module1.Save(m_pPropChannels, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            // Returns Module1.Load's result unchanged.
            return Module1.Load(m_pPropChannels, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public void ClearSlices()
        {
            Module1.ClearSlices(m_pPropChannels);
        }
        unsafe public void SetSelect(ushort wSliceID, [MarshalAs(UnmanagedType.U1)]bool bSelect)
        {
            // Selection is set one slice at a time. ClearSlices is the only call here that affects
            // all slices at once.
            Module1.SetSelect(m_pPropChannels, wSliceID, bSelect);
        }
        unsafe public void SetSelectForMeasurement(ushort wSliceID, [MarshalAs(UnmanagedType.U1)]bool bSelect)
        {
            Module1.SetSelectForMeasurement(m_pPropChannels, wSliceID, bSelect);
        }
        public enum enSelStates
        {
          /// <summary>
          /// Cast to EnSelStates by number (SSNormal 0, SSSelectedLeft 1, SSSelectedRight 2,
          /// SSEmpty 3), so this order must not change.
          /// </summary>
          SSNormal,
          SSSelectedLeft,
          SSSelectedRight,
          SSEmpty
        };
        unsafe public void SetSelectForStimulation(ushort wSliceID, enSelStates SelState)
        {
            Module1.SetSelectForStimulation(m_pPropChannels, wSliceID, (EnSelStates)SelState);
        }
        unsafe public uint GetMaxSliceNumber()
        {
            // The native value is cast to uint, so callers always see an unsigned count.
            return (uint)Module1.GetMaxSliceNumber(m_pPropChannels);
        }
        unsafe public uint GetMaxExpOnlineElectrodes()
        {
            return (uint)Module1.GetMaxExpOnlineElectrodes(m_pPropChannels);
        }
        unsafe public uint GetNumberOfSelectedSlices()
        {
            return (uint)Module1.GetNumberOfSelectedSlices(m_pPropChannels);
        }
        /// <summary>
        /// GetPlotID takes a ushort slice ID and returns int, while SetPlotID takes both IDs as
        /// ushort. A plot ID above 65535 can therefore be passed to GetSliceID but never stored.
        /// </summary>
        unsafe public int GetPlotID(ushort SliceID)
        {
            return Module1.GetPlotID(m_pPropChannels, SliceID);
        }
        unsafe public void SetPlotID(ushort SliceID, ushort PlotID)
        {
            Module1.SetPlotID(m_pPropChannels, SliceID, PlotID);
        }
        unsafe public ushort GetSliceID(int wPlotID)
        {
            return Module1.GetSliceID(m_pPropChannels, wPlotID);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsSliceAccepted(ushort wSliceID)
        {
            return Module1.IsSliceAccepted(m_pPropChannels, wSliceID);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool IsSliceSelectedForMeasurement(ushort wSliceID)
        {
            return Module1.IsSliceSelectedForMeasurement(m_pPropChannels, wSliceID);
        }
        unsafe public CPropChannels* GetPropChannels()
        {
            // Hands out the wrapped pointer itself rather than a copy, so the caller and this
            // wrapper share one native object.
            return m_pPropChannels;
        }

        // Constructors and Destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool aisDisposing)
        {
            // With false, nothing is released. Only Dispose() reaches BasicDispose.
            if (aisDisposing)
                this.BasicDispose();
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
