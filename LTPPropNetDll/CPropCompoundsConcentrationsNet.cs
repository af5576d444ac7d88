/*
 * Wraps a native compound concentration object and writes it into the shared XML archive through
 * the handle held by a CXMLArchiveNet. Dispose(true) hands cleanup to BasicDispose.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropCompoundsConcentrationsNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropCompoundsConcentrations* m_pPropCompoundsConcentrations;

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must not be
            // disposed first.
            Module1.Save(m_pPropCompoundsConcentrations, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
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
