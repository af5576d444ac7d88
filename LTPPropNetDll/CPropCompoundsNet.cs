/*
 * Wraps a native compound settings object and writes it to, or reads it from, the shared XML
 * archive through the handle inside a CXMLArchiveNet. Dispose(true) hands cleanup to BasicDispose.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropCompoundsNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropCompounds* m_pPropCompounds;

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must stay
            // undisposed for this call.
            Module1.Save(m_pPropCompounds, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            // Returns Module1.Load's result unchanged.
            return Module1.Load(m_pPropCompounds, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }

        // Constructors and Destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool aisDisposing)
        {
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
