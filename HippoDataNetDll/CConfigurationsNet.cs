/*
 * Wraps a native CConfigurations object that lives in unmanaged memory. The constructor allocates
 * a raw block with AllocHGlobal and constructs the object in place. Dispose destructs the object
 * and then frees the block.
 */
using System;
using System.Runtime.InteropServices;


namespace HippoDataNetDll
{
public unsafe partial class CConfigurationsNet: IDisposable
{
    CConfigurations* m_pConfigurations;
 
    private void ReleaseCConfigurations()
    {
        if(m_pConfigurations != null) 
        {
            m_pConfigurations->Destruct();
            Marshal.FreeHGlobal((IntPtr)m_pConfigurations);
            // Resetting the pointer to null makes a second Dispose call do nothing instead of
            // destructing and freeing twice.
            m_pConfigurations = null;
        }
    }

    protected virtual void Dispose(bool Disposing)
    {
        if (Disposing)
            ReleaseCConfigurations();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public CConfigurationsNet()
    {
        CConfigurations* pMemory = (CConfigurations*)Marshal.AllocHGlobal(40);
        CConfigurations* pConfigurations = null; 

        bool constructed = false;
        try
        {
            if (pMemory != null)
                pConfigurations = pMemory->Construct();
            constructed = true;
        }
        finally
        {
            // This runs only when Construct threw: the raw block is freed here and the exception
            // continues to the caller; on success the pointer is kept in m_pConfigurations.
            if (!constructed)
                Marshal.FreeHGlobal((IntPtr)pMemory);
        }
        m_pConfigurations = pConfigurations;
    }
}
}
