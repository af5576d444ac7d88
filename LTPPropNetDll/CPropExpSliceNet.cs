/*
 * Wraps a native slice settings object: X, Y and Z coordinates, orientation, number of slices,
 * preparation start and end times, anaesthesia, slice thickness, and cooling, room and
 * experimental temperatures. Each getter and setter passes the pointer to Module1 with the value
 * unchanged, apart from a cast on the preparation times. Save and Load move the whole object
 * through the handle held by a CXMLArchiveNet. Dispose(true) hands cleanup to BasicDispose.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropExpSliceNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropExpSlice* m_pPropExpSlice;

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must not be
            // disposed yet.
            Module1.Save(m_pPropExpSlice, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return Module1.Load(m_pPropExpSlice, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public uint GetCoordX()
        {
            // Coordinates are uint, while orientation, slice count, thickness and temperatures are
            // int. Only the int values can be negative.
            return Module1.GetCoordX(m_pPropExpSlice);
        }
        unsafe public uint GetCoordY()
        {
            return Module1.GetCoordY(m_pPropExpSlice);
        }
        unsafe public uint GetCoordZ()
        {
            return Module1.GetCoordZ(m_pPropExpSlice);
        }
        unsafe public int GetOrientation()
        {
            return Module1.GetOrientation(m_pPropExpSlice);
        }
        unsafe public int GetNumberOfSlices()
        {
            return Module1.GetNumberOfSlices(m_pPropExpSlice);
        }
        unsafe public long GetPrepStartTime()
        {
            // The getter casts to long, while SetPrepStartTime takes ulong. A value that must
            // survive a set followed by a get should therefore stay between 0 and long.MaxValue.
            return (long)Module1.GetPrepStartTime(m_pPropExpSlice);
        }
        unsafe public long GetPrepEndTime()
        {
            // Returns long, the same as the start time, with the same range limit against its
            // ulong setter.
            return (long)Module1.GetPrepEndTime(m_pPropExpSlice);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetAnaesthesia()
        {
            // Read as a single bool flag. SetAnaesthesia writes the same flag.
            return Module1.GetAnaesthesia(m_pPropExpSlice);
        }
        unsafe public int GetSliceThickness()
        {
            return Module1.GetSliceThickness(m_pPropExpSlice);
        }
        unsafe public int GetCoolingTemp()
        {
            // Cooling, room and experimental temperatures are three independent ints read from the
            // native object.
            return Module1.GetCoolingTemp(m_pPropExpSlice);
        }
        unsafe public int GetRoomTemp()
        {
            return Module1.GetRoomTemp(m_pPropExpSlice);
        }
        unsafe public int GetExperimentalTemp()
        {
            return Module1.GetExperimentalTemp(m_pPropExpSlice);
        }
        unsafe public void SetCoordX(uint value)
        {
            Module1.SetCoordX(m_pPropExpSlice, value);
        }
        unsafe public void SetCoordY(uint value)
        {
            Module1.SetCoordY(m_pPropExpSlice, value);
        }
        unsafe public void SetCoordZ(uint value)
        {
            Module1.SetCoordZ(m_pPropExpSlice, value);
        }
        unsafe public void SetOrientation(int value)
        {
            Module1.SetOrientation(m_pPropExpSlice, value);
        }
        unsafe public void SetNumberOfSlices(int value)
        {
            Module1.SetNumberOfSlices(m_pPropExpSlice, value);
        }
        unsafe public void SetPrepStartTime(ulong value)
        {
            // Takes ulong, while GetPrepStartTime returns long. Values above long.MaxValue will
            // not read back as written.
            Module1.SetPrepStartTime(m_pPropExpSlice, value);
        }
        unsafe public void SetPrepEndTime(ulong value)
        {
            Module1.SetPrepEndTime(m_pPropExpSlice, value);
        }
        unsafe public void SetAnaesthesia([MarshalAs(UnmanagedType.U1)]bool value)
        {
            Module1.SetAnaesthesia(m_pPropExpSlice, value);
        }
        unsafe public void SetSliceThickness(int value)
        {
            // The thickness is passed as an int with no managed check.
            Module1.SetSliceThickness(m_pPropExpSlice, value);
        }
        unsafe public void SetCoolingTemp(int value)
        {
            Module1.SetCoolingTemp(m_pPropExpSlice, value);
        }
        unsafe public void SetRoomTemp(int value)
        {
            Module1.SetRoomTemp(m_pPropExpSlice, value);
        }
        unsafe public void SetExperimentalTemp(int value)
        {
            Module1.SetExperimentalTemp(m_pPropExpSlice, value);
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
