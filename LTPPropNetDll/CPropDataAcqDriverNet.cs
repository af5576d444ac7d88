/*
 * Wraps native acquisition driver settings: sampling frequency, USB transfer size, milliseconds
 * per buffer, gain, signal inversion, hardware channel and file header version. It also exposes
 * values that Module1 derives, such as the time step, pre-stimulus samples, samples per trace,
 * conversion factors and the voltage range minimum. Every setter and getter passes the same native
 * pointer. Save and Load move the whole object through the handle inside a CXMLArchiveNet.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropDataAcqDriverNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropDataAcqDriver* m_pPropDataAcqDriver;

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must still be
            // undisposed.
            Module1.Save(m_pPropDataAcqDriver, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return Module1.Load(m_pPropDataAcqDriver, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public void SetFileHeaderVersion(int version)
        {
            // The version number passes to native code unchanged.
            Module1.SetFileHeaderVersion(m_pPropDataAcqDriver, version);
        }
        unsafe public int GetNumberOfPreStimulusSamples()
        {
            return Module1.GetNumberOfPreStimulusSamples(m_pPropDataAcqDriver);
        }
        unsafe public int GetPreStimulusDuration()
        {
            return Module1.GetPreStimulusDuration(m_pPropDataAcqDriver);
        }
        unsafe public int GetSamplingFrequency()
        {
            return Module1.GetSamplingFrequency(m_pPropDataAcqDriver);
        }
        unsafe public void SetSamplingFrequency(int Freq)
        {
            // The frequency passes to native code as given. No managed check stops zero or a
            // negative value.
            Module1.SetSamplingFrequency(m_pPropDataAcqDriver, Freq);
        }
        unsafe public void SetUsbTransferSize(int uts)
        {
            Module1.SetUsbTransferSize(m_pPropDataAcqDriver, uts);
        }
        unsafe public int GetUsbTransferSize()
        {
            return Module1.GetUsbTransferSize(m_pPropDataAcqDriver);
        }
        unsafe public int GetTimeStepInMuSec()
        {
            return Module1.GetTimeStepInMuSec(m_pPropDataAcqDriver);
        }
        unsafe public int GetNumSamplesFromMuSec(long ValInMuSec)
        {
            // Converts a time in microseconds, taken as a long, into an int sample count.
            // GetMuSecLatency goes the other way, from a sample index to microseconds.
            return Module1.GetNumSamplesFromMuSec(m_pPropDataAcqDriver, ValInMuSec);
        }
        unsafe public long GetMuSecLatency(int Sample)
        {
            return Module1.GetMuSecLatency(m_pPropDataAcqDriver, Sample);
        }
        unsafe public int GetSamplesPerTrace()
        {
            return Module1.GetSamplesPerTrace(m_pPropDataAcqDriver);
        }
        unsafe public double GetConversionFactor()
        {
            // GetConversionFactor and GetConversionFactorMuVolt are separate values, the second
            // named for microvolts. Both come back from Module1 as double.
            return Module1.GetConversionFactor(m_pPropDataAcqDriver);
        }
        unsafe public double GetConversionFactorMuVolt()
        {
            return Module1.GetConversionFactorMuVolt(m_pPropDataAcqDriver);
        }
        unsafe public double GetVoltageRangeMinMuVolt()
        {
            return Module1.GetVoltageRangeMinMuVolt(m_pPropDataAcqDriver);
        }
        unsafe public void SetInvertedSignal([MarshalAs(UnmanagedType.U1)]bool Inverted)
        {
            // The flag crosses as a bool in both directions. GetInvertedSignal reads it back
            // through the same pointer.
            Module1.SetInvertedSignal(m_pPropDataAcqDriver, Inverted);
        }
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool GetInvertedSignal()
        {
            return Module1.GetInvertedSignal(m_pPropDataAcqDriver);
        }
        unsafe public void SetGain(int gain)
        {
            // The gain is an int here. SetGainFactor below takes a double instead.
            Module1.SetGain(m_pPropDataAcqDriver, gain);
        }
        unsafe public int GetGain()
        {
            return Module1.GetGain(m_pPropDataAcqDriver);
        }
        unsafe public void SetGainFactor(double factor)
        {
            Module1.SetGainFactor(m_pPropDataAcqDriver, factor);
        }
        unsafe public int GetHWChannelNumber()
        {
            // The getter returns int, but the setter below takes ushort, so only numbers from 0 to
            // 65535 can be set.
            return Module1.GetHWChannelNumber(m_pPropDataAcqDriver);
        }
        unsafe public void SetHWChannelNumber(ushort wHWChannelNumber)
        {
            Module1.SetHWChannelNumber(m_pPropDataAcqDriver, wHWChannelNumber);
        }
        unsafe public int GetMilliSecondsPerBuffer()
        {
            return Module1.GetMilliSecondsPerBuffer(m_pPropDataAcqDriver);
        }
        unsafe public void SetMilliSecondsPerBuffer(int milliSecondsPerBuffer)
        {
            // Milliseconds per buffer is an int in both directions and is not range-checked on the
            // managed side.
            Module1.SetMilliSecondsPerBuffer(m_pPropDataAcqDriver, milliSecondsPerBuffer);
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
