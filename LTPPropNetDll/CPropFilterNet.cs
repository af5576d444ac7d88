/*
 * Wraps a native filter setting that is saved to and loaded from the shared XML archive. Its
 * parameters are set as three integers in one call and read back as type, interval and order.
 * Values cross to and from native code by numeric cast.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropFilterNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropFilter* m_pPropFilter;

        // Public enums
        public enum enFilterType
        {
          /// <summary>
          /// Read from native code by number: Undefined is 0 and SovitzkyGolay is 1. The order must
          /// stay as it is.
          /// </summary>
          Undefined,
          SovitzkyGolay
        };
        public enum enFilterOption
        {
          foFiltered,
          foRaw,
          foDetectFilteredDisplayRaw
        };

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must not be
            // disposed yet.
            Module1.Save(m_pPropFilter, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return Module1.Load(m_pPropFilter, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }

        // Additional routines
        unsafe public void SetFilterParams(int L, int R, int O)
        {
            // All three values go to native code in one call, with no managed checks on them.
            Module1.SetFilterParams(m_pPropFilter, L, R, O);
        }
        unsafe public enFilterType GetType()
        {
            return (enFilterType)Module1.GetType(m_pPropFilter);
        }
        unsafe public int GetInterval()
        {
            return Module1.GetInterval(m_pPropFilter);
        }
        unsafe public int GetOrder()
        {
            return Module1.GetOrder(m_pPropFilter);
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
