/*
 * Wraps a native CHippoDataReader held in unmanaged memory and forwards opening and closing of the
 * raw data files to it. It follows the same allocate, construct in place, then destruct-and-free
 * pattern as the other native wrappers here.
 */
using System;
using System.Runtime.InteropServices;



namespace HippoDataNetDll
{
public class ExcDataReaderNet : ApplicationException
{
    public ExcDataReaderNet(string message) : 
        base(message)
    {
    }
}

/// <summary>
/// Dispose closes the raw data file and releases the native reader and its memory.
/// </summary>
public unsafe partial class CHippoDataReaderNet : IDisposable
{
    CHippoDataReader* m_pDataReader;

    public void Dispose()
    {
        // The null check plus nulling afterwards lets Dispose run more than once without
        // destructing or freeing twice.
        if (m_pDataReader != null)
        {
            m_pDataReader->Destruct();
            Marshal.FreeHGlobal((IntPtr)m_pDataReader);
            m_pDataReader = null;
        }
    }

	public CHippoDataReaderNet()
    {
        CHippoDataReader* pMemory = (CHippoDataReader*)Marshal.AllocHGlobal(68);
        CHippoDataReader* pDataReader = null; 

        bool constructed = false;
        try
        {
            if (pMemory != null)
                pDataReader = pMemory->Construct();
            constructed = true;
        }
        finally
        {
            // This frees the block only when Construct threw, so nothing leaks and the exception
            // still reaches the caller.
            if (!constructed)
                Marshal.FreeHGlobal((IntPtr)pMemory);
        }
        m_pDataReader = pDataReader;
    }

    public ushort[] GetSelectedSliceIDs()
    {
        return (new ushort[10]);
    }

    public void OpenRawDataFiles()
    {
        // The native pointer is dereferenced with no check, so this must be called before Dispose,
        // because Dispose sets it to null.
        m_pDataReader->OpenRawDataFiles();
    }

    public void CloseRawDataFiles()
    {
        m_pDataReader->CloseRawDataFiles();
    }
}
}
