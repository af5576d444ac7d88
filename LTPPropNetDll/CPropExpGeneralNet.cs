/*
 * Wraps a native general experiment settings object. It reads and writes the experiment date as an
 * unsigned 64-bit value and saves or loads the object through the handle held by a CXMLArchiveNet.
 * Dispose(true) hands cleanup to BasicDispose.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropExpGeneralNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropExpGeneral *m_pPropExpGeneral;

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must stay
            // undisposed for this call.
            Module1.Save(m_pPropExpGeneral, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return Module1.Load(m_pPropExpGeneral, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public ulong GetExperimentDate()
        {
            // The date passes through as a ulong in both directions and is not converted here. Its
            // encoding is whatever Module1 uses.
            return Module1.GetExperimentDate(m_pPropExpGeneral);
        }
        unsafe public void SetExperimentDate(ulong experimentDate)
        {
            Module1.SetExperimentDate(m_pPropExpGeneral, experimentDate);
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
