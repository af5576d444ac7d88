/*
 * Exposes native settings objects to managed code, with each wrapper holding a pointer to its
 * native object. Callers create a wrapper, then call Save or Load with a CXMLArchiveNet, and
 * finally call Dispose. Save and Load read the handle held in the archive's native
 * object and pass it, with the wrapped pointer, to a Module1 function. Getters either read ints
 * straight from the fields of the native object or forward to Module1 calls, so they always show
 * the current native state. The constructors of CPropIOCurveResultsNet, PerfusionDeviceInfoNet and
 * CXmlFileHeaderNet allocate and initialize their native object, and disposal runs a native
 * release step.
 */
namespace LTPPropNetDll;

using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

public partial class CPropExpMeaNet : IDisposable
{
    /// <summary>
    /// Native object passed to every Module1 call in this class; it must point to a live object
    /// whenever Save or Load runs.
    /// </summary>
    private unsafe CPropExpMea* m_pPropExpMea;

    public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
    {
        // The archive argument is the handle held in the native archive
        // object, not the CXMLArchiveNet itself; every Save and Load here passes it the same way.
        Module1.SaveExpMea(m_pPropExpMea, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
    {
        // The int from LoadExpMea is returned as is; no success or failure mapping happens in
        // managed code.
        return Module1.LoadExpMea(m_pPropExpMea, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    /// <summary>
    /// Only the disposing path does any work; a call with disposing false releases nothing.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            BasicDispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        // Tells the garbage collector not to run a finalizer, since the disposing path has already
        // run.
        GC.SuppressFinalize(this);
    }
}

public partial class CPropImageInfoNet : IDisposable
{
    /// <summary>
    /// Pointer into native memory that all six properties read from.
    /// </summary>
    private unsafe CPropImageInfo* m_PropImageInfo;

    /// <summary>
    /// Reads the field of the same name in the native object, as do the next five properties.
    /// Every read goes straight to native memory, so values changed on the
    /// native side show up at once.
    /// </summary>
    public int IDEl1
    {
        get
        {
            unsafe
            {
                return m_PropImageInfo->IDEl1;
            }
        }
    }

    public int IDEl2
    {
        get
        {
            unsafe
            {
                return m_PropImageInfo->IDEl2;
            }
        }
    }

    public int XPosEl1
    {
        get
        {
            unsafe
            {
                return m_PropImageInfo->XPosEl1;
            }
        }
    }

    public int YPosEl1
    {
        get
        {
            unsafe
            {
                return m_PropImageInfo->YPosEl1;
            }
        }
    }

    public int XPosEl2
    {
        get
        {
            unsafe
            {
                return m_PropImageInfo->XPosEl2;
            }
        }
    }

    public int YPosEl2
    {
        get
        {
            unsafe
            {
                return m_PropImageInfo->YPosEl2;
            }
        }
    }

    public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
    {
        Module1.SaveImageInfo(m_PropImageInfo, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
    {
        // The int from LoadImageInfo is handed back unchanged, as in the other Load methods.
        return Module1.LoadImageInfo(m_PropImageInfo, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            BasicDispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public class CPropIOCurveResultsNet : IDisposable
{
    private unsafe CPropIOCurveResults* m_pPropIOCurveResults;

    /// <summary>
    /// Allocates 12 bytes of native memory and runs Module1.InitIOCurveResults on them; its return
    /// value, not the raw allocation, becomes m_pPropIOCurveResults.
    /// </summary>
    public unsafe CPropIOCurveResultsNet()
    {
        CPropIOCurveResults* ptr = (CPropIOCurveResults*)Module1.@new(12u);
        // initialized stays false only if InitIOCurveResults throws, which tells the finally block
        // to free the raw allocation so the memory is not lost while the exception propagates.
        bool initialized = false;
        CPropIOCurveResults* result;
        try
        {
            if (ptr != null)
            {
                result = Module1.InitIOCurveResults(ptr);
                initialized = true;
            }
            else
            {
                // If the allocation returned null, the wrapper is left holding a null pointer
                // instead of throwing.
                result = null;
                initialized = true;
            }
        }
        finally
        {
            if (!initialized)
            {
                Module1.delete(ptr);
            }
        }
        m_pPropIOCurveResults = result;
    }

    private unsafe void ReleaseNative()
    {
        // The null check lets a wrapper whose allocation failed still be disposed without a native
        // call.
        CPropIOCurveResults* pPropIOCurveResults = m_pPropIOCurveResults;
        if (pPropIOCurveResults != null)
        {
            // ClearIOCurves runs before delete, so the native object is torn down while its memory is
            // still valid.
            Module1.ClearIOCurves(pPropIOCurveResults);
            Module1.delete(pPropIOCurveResults);
            m_pPropIOCurveResults = null;
        }
    }

    public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
    {
        Module1.SaveIOCurveResults(m_pPropIOCurveResults, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
    {
        return Module1.LoadIOCurveResults(m_pPropIOCurveResults, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe int GetNumIOCurves(ushort SliceID)
    {
        // SliceID is passed through as given, with no range check in managed code.
        return Module1.GetNumIOCurves(m_pPropIOCurveResults, SliceID);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsIOCurveFitValid(ushort SliceID, CPropStimulusNet.enStimulusPathway pthwy, int IOCurveIndex)
    {
        // The managed pathway enum is cast straight to the native EnStimulusPathway, so both enums
        // must keep matching numeric values.
        return Module1.IsIOCurveFitValid(m_pPropIOCurveResults, SliceID, (EnStimulusPathway)pthwy, IOCurveIndex);
    }

    public unsafe int GetFitAmplitude(ushort SliceID, CPropStimulusNet.enStimulusPathway pthwy, int IOCurveIndex)
    {
        return Module1.GetFitAmplitude(m_pPropIOCurveResults, SliceID, (EnStimulusPathway)pthwy, IOCurveIndex);
    }

    public unsafe double GetFitResponse(ushort SliceID, CPropStimulusNet.enStimulusPathway pthwy, int IOCurveIndex)
    {
        return Module1.GetFitResponse(m_pPropIOCurveResults, SliceID, (EnStimulusPathway)pthwy, IOCurveIndex);
    }

    public unsafe int GetFitResponseFraction(ushort SliceID, CPropStimulusNet.enStimulusPathway pthwy, int IOCurveIndex)
    {
        return Module1.GetFitResponseFraction(m_pPropIOCurveResults, SliceID, (EnStimulusPathway)pthwy, IOCurveIndex);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool HasValidIOCurve(ushort SliceID, CPropStimulusNet.enStimulusPathway pthwy)
    {
        return Module1.HasValidIOCurve(m_pPropIOCurveResults, SliceID, (EnStimulusPathway)pthwy);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool HasValidIOCurve(ushort SliceID)
    {
        // The overload without a pathway calls the two-argument form of Module1.HasValidIOCurve;
        // HasValidIOCurveFit below calls Module1.HasValidIOCurveFit the same way.
        return Module1.HasValidIOCurve(m_pPropIOCurveResults, SliceID);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool HasValidIOCurveFit(ushort SliceID, CPropStimulusNet.enStimulusPathway pthwy)
    {
        return Module1.HasValidIOCurveFit(m_pPropIOCurveResults, SliceID, (EnStimulusPathway)pthwy);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool HasValidIOCurveFit(ushort SliceID)
    {
        return Module1.HasValidIOCurveFit(m_pPropIOCurveResults, SliceID);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool WasIOCurveStarted()
    {
        return Module1.WasIOCurveStarted(m_pPropIOCurveResults);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseNative();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public class PerfusionDeviceInfoNet : IDisposable
{
    private unsafe PerfusionDeviceInfo* m_pPerfusionDeviceInfo;

    public unsafe PerfusionDeviceInfoNet()
    {
        // Uses the same allocate-then-initialize pattern as CPropIOCurveResultsNet, here with 40
        // bytes and InitPerfusionDeviceInfo as the initializer.
        PerfusionDeviceInfo* ptr = (PerfusionDeviceInfo*)Module1.@new(40u);
        bool initialized = false;
        PerfusionDeviceInfo* result;
        try
        {
            if (ptr != null)
            {
                result = Module1.InitPerfusionDeviceInfo(ptr);
                initialized = true;
            }
            else
            {
                result = null;
                initialized = true;
            }
        }
        finally
        {
            if (!initialized)
            {
                Module1.delete(ptr);
            }
        }
        m_pPerfusionDeviceInfo = result;
    }

    private unsafe void ReleaseNative()
    {
        PerfusionDeviceInfo* pPerfusionDeviceInfo = m_pPerfusionDeviceInfo;
        if (pPerfusionDeviceInfo != null)
        {
            // DestroyPerfusionDeviceInfo runs before delete, in the same order as in
            // CPropIOCurveResultsNet.
            Module1.DestroyPerfusionDeviceInfo(pPerfusionDeviceInfo);
            Module1.delete(pPerfusionDeviceInfo);
            m_pPerfusionDeviceInfo = null;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsManualPerfusion()
    {
        // Each device check forwards to its own Module1 function and returns that result as a
        // bool.
        return Module1.IsManualPerfusion(m_pPerfusionDeviceInfo);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsAlaVc3()
    {
        return Module1.IsAlaVc3(m_pPerfusionDeviceInfo);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool IsPPS5()
    {
        return Module1.IsPPS5(m_pPerfusionDeviceInfo);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            ReleaseNative();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public partial class CPropPerfusionNet : IDisposable
{
    /// <summary>
    /// Device-info wrapper owned by this object; Dispose disposes it even if the native release
    /// step throws.
    /// </summary>
    private readonly PerfusionDeviceInfoNet m_PerfusionDeviceInfo;

    private unsafe CPropPerfusion* m_pPerfusion;

    private enKnownPerfusionSystemsNet PerfusionSystem;

    public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
    {
        Module1.SavePerfusion(m_pPerfusion, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
    {
        return Module1.LoadPerfusion(m_pPerfusion, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe enKnownPerfusionSystemsNet GetPerfusionSystem()
    {
        // The native result is returned without a range check, so a value with no matching member
        // comes back as an unnamed enum value.
        return Module1.GetPerfusionSystem(m_pPerfusion);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool GetPumpOn(int i)
    {
        // Pump index i goes to Module1.GetPumpOn unchecked; GetPumpVelocity passes its index to
        // Module1.GetPumpVelocity the same way.
        return Module1.GetPumpOn(m_pPerfusion, i);
    }

    public unsafe int GetPumpVelocity(int i)
    {
        return Module1.GetPumpVelocity(m_pPerfusion, i);
    }

    public unsafe int GetPPS5NonDrugPhaseRingerVelocity()
    {
        return Module1.GetPPS5NonDrugPhaseRingerVelocity(m_pPerfusion);
    }

    /// <summary>
    /// On .NET Framework 4, a corrupted-state exception such as an access violation would skip the
    /// finally block below unless this attribute is present; with it, the device-info wrapper is
    /// still disposed if BasicDispose fails that way.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                BasicDispose();
            }
            finally
            {
                m_PerfusionDeviceInfo.Dispose();
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public partial class CPropUIConfigNet : IDisposable
{
    private unsafe CPropUIConfig* m_pPropUIConfig;

    public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
    {
        Module1.SaveUIConfig(m_pPropUIConfig, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
    {
        // The int from LoadUIConfig is returned unchanged.
        return Module1.LoadUIConfig(m_pPropUIConfig, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            BasicDispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public class CXmlFileHeaderNet : IDisposable
{
    private unsafe CXmlFileHeader* m_pXmlFileHeader;

    public unsafe CXmlFileHeaderNet()
    {
        // Uses the same allocate-then-initialize pattern as the other constructors, with 200 bytes
        // and InitFileHeader as the initializer.
        CXmlFileHeader* ptr = (CXmlFileHeader*)Module1.@new(200u);
        bool initialized = false;
        CXmlFileHeader* result;
        try
        {
            if (ptr != null)
            {
                result = Module1.InitFileHeader(ptr);
                initialized = true;
            }
            else
            {
                result = null;
                initialized = true;
            }
        }
        finally
        {
            if (!initialized)
            {
                Module1.delete(ptr);
            }
        }
        m_pXmlFileHeader = result;
    }

    public unsafe void Save(CXMLArchiveNet XMLArchiveNet)
    {
        Module1.SaveFileHeader(m_pXmlFileHeader, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
    }

    public unsafe int Load(CXMLArchiveNet XMLArchiveNet)
    {
        // LoadFileHeader yields a bool, which is mapped to 1 for true and 0 for false so that this
        // Load returns an int like the other wrappers.
        return Module1.LoadFileHeader(m_pXmlFileHeader, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle) ? 1 : 0;
    }

    public unsafe int GetFileVersion()
    {
        // The version comes straight from Module1.GetFileVersion on the native header; no value is
        // cached in managed code.
        return Module1.GetFileVersion(m_pXmlFileHeader);
    }

    public unsafe void Dispose()
    {
        Module1.Free(ref m_pXmlFileHeader);
    }
}
