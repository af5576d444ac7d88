/*
 * Holds one acquisition channel's per-slice sample buffers along with the metadata of the current
 * sweep: sweep ID, timestamp, stimulus type, task and pathway. ConfigureAcquisition must run
 * first. It builds one entry per selected slice ID, each with raw and smoothed arrays sized to the
 * driver's samples per trace, and copies the driver's conversion factor, voltage range, gain and
 * hardware channel number. The StoreSweepData methods then replace a slice's raw buffer and record
 * the sweep ID and timestamp for the whole object. GetSliceSamples and GetSliceSmoothed hand out
 * the live arrays by slice ID, so a smoothing pass writes into Smoothed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LTPPropNetDll;

class ChannelAcquisition
{

    /// <summary>
    /// One slice's buffers; Smoothed is written from outside through the reference returned by
    /// GetSliceSmoothed.
    /// </summary>
    private class SliceData
    {
        public Int32[] Samples;
        public Int32[] Smoothed;

        ~SliceData()
        {
        }
    }

    /// <summary>
    /// Data is created with the entry, so ConfigureAcquisition only has to fill in the arrays.
    /// </summary>
    private class ChannelEntry
    {
        public UInt16 SliceId;
        public SliceData Data = new SliceData();

        public ChannelEntry(UInt16 sliceId)
        {
            SliceId = sliceId;
        }
    }

    /// <summary>
    /// Entries follow the order of GetSelectedSliceIDs, and every lookup is a linear scan that
    /// stops at the first matching ID.
    /// </summary>
    private List<ChannelEntry> mSlices = new List<ChannelEntry>();

    public ChannelAcquisition()
    {
        GlobalConversionFactorMuVolt = 0.0;
        GlobalVoltageRangeMinMuVolt = 0.0;
        GlobalGain = 0.0;
        mHWChannelNumber = 0;
        mTimeStamp = 0;
        SweepID = 0;
        CurrentStimulusType = CPropStimulusNet.enStimulusType.Unknown;
        CurrentTask = CPropTaskNet.enTask.NIL;
        CurrentPathway = CPropStimulusNet.enStimulusPathway.PathwayNull;
    }

    ~ChannelAcquisition()
    {
        Clear();
    }

    public void ConfigureAcquisition(CPropChannelsNet channels, CPropDataAcqDriverNet dataAcq)
    {
        Clear();
        Int32 samples = dataAcq.GetSamplesPerTrace();
        UInt16[] slices = channels.GetSelectedSliceIDs();
        mSlices.Clear();
        // A duplicate ID in the selection adds a second entry that lookups never reach, because
        // they stop at the first match.
        foreach (UInt16 slice in slices)
        {
            ChannelEntry ps = new ChannelEntry(slice);
            // Samples and Smoothed start with equal length; the smoothing filter indexes both with
            // the same positions.
            ps.Data.Samples = new Int32[samples];
            ps.Data.Smoothed = new Int32[samples];
            mSlices.Add(ps);
        }

        GlobalConversionFactorMuVolt = dataAcq.GetConversionFactorMuVolt();
        GlobalVoltageRangeMinMuVolt = dataAcq.GetVoltageRangeMinMuVolt();
        GlobalGain = dataAcq.GetGain();
        mHWChannelNumber = dataAcq.GetHWChannelNumber();
    }

    public void StoreSweepData(UInt16 sliceID, Int32[] dataRaw, Int32 samples, Int64 timeStamp, Int32 sweepid, Boolean savGolFiltered)
    {
        // Sweep ID and timestamp are stored before the lookup, so they change even for an unknown
        // slice ID; they are shared by all slices, and the last call wins.
        SweepID = sweepid;
        mTimeStamp = timeStamp;
        Boolean found = false;
        UInt16 nPlotNum = 0;
        for (; nPlotNum < mSlices.Count; nPlotNum++)
        {
            if (sliceID == mSlices[nPlotNum].SliceId)
            {
                found = true;
                break;
            }
        }

        // The caller's array is kept by reference, so later changes by the caller show up in
        // Samples; an unknown sliceID is silently ignored.
        if (found)
        {
            // Replaces the buffer, so its length may no longer match Smoothed.
            mSlices[nPlotNum].Data.Samples = dataRaw;
        }
    }

    public void StoreSweepDataList(UInt16 sliceID, List<Int32> dataRaw, Int64 timeStamp, Int32 sweepid, Boolean savGolFiltered)
    {
        SweepID = sweepid;
        mTimeStamp = timeStamp;
        Boolean found = false;
        UInt16 nPlotNum = 0;
        for (; nPlotNum < mSlices.Count; nPlotNum++)
        {
            if (sliceID == mSlices[nPlotNum].SliceId)
            {
                found = true;
                break;
            }
        }

        if (found)
        {
            // ToArray copies the list, so unlike StoreSweepData the stored buffer does not follow
            // later changes to dataRaw.
            mSlices[nPlotNum].Data.Samples = dataRaw.ToArray();
        }
    }

    /// <summary>
    /// Returns the live array of the first matching entry, not a copy, or null when no entry
    /// matches.
    /// </summary>
    public Int32[] GetSliceSamples(UInt16 sliceID)
    {
        for (UInt16 u = 0; u < mSlices.Count; u++)
        {
            if (mSlices[u].SliceId == sliceID)
            {
                return mSlices[u].Data.Samples;
            }
        }
        return null;
    }

    public Int32[] GetSliceSmoothed(UInt16 usSliceID)
    {
        for (UInt16 u = 0; u < mSlices.Count; u++)
        {
            if (mSlices[u].SliceId == usSliceID)
            {
                return mSlices[u].Data.Smoothed;
            }
        }
        return null;
    }

    public Int64 GetTimeStamp()
    {
        return mTimeStamp;
    }

    public Int32 GetSweepId()
    {
        return SweepID;
    }

    /// <summary>
    /// Reads only the first slice, so it throws ArgumentOutOfRangeException when no slices are
    /// configured; after a StoreSweepData replacement it returns the new array's length.
    /// </summary>
    public Int32 GetSampleCount()
    {
        return mSlices[0].Data.Samples.Length;
    }

    /// <summary>
    /// Four because samples are stored as Int32.
    /// </summary>
    public UInt32 GetBytesPerSample()
    {
        return 4;
    }

    public void SetStimulusType(CPropStimulusNet.enStimulusType type)
    {
        CurrentStimulusType = type;
    }

    public CPropStimulusNet.enStimulusType GetStimulusType()
    {
        return CurrentStimulusType;
    }

    public void SetTask(CPropTaskNet.enTask task)
    {
        CurrentTask = task;
    }

    public CPropTaskNet.enTask GetTask()
    {
        return CurrentTask;
    }

    public void SetPathway(CPropStimulusNet.enStimulusPathway pathway)
    {
        CurrentPathway = pathway;
    }

    public CPropStimulusNet.enStimulusPathway GetPathway()
    {
        return CurrentPathway;
    }

    private void Clear()
    {
        mSlices.Clear();
    }

    /// <summary>
    /// Zero until ConfigureAcquisition copies them from the driver.
    /// </summary>
    double GlobalConversionFactorMuVolt;
    double GlobalVoltageRangeMinMuVolt;
    double GlobalGain;

    Int64 mTimeStamp;
    Int32 SweepID;
    Int32 mHWChannelNumber;

    CPropStimulusNet.enStimulusType CurrentStimulusType;
    CPropTaskNet.enTask CurrentTask;
    CPropStimulusNet.enStimulusPathway CurrentPathway;
}
