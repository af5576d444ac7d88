/*
 * The other halves of the partial settings wrappers: constructors that create the native object,
 * the release steps their Dispose methods call, and the members that read several native fields
 * at once.
 */
using System;
using System.Collections.Generic;

namespace LTPPropNetDll
{
    public partial class CPropChannelsNet
    {
        /// <summary>No slice selected, no plot IDs, at most four electrodes measured online.</summary>
        public unsafe CPropChannelsNet()
        {
            m_pPropChannels = Module1.New<CPropChannels>();
            m_pPropChannels->MaxExpOnlineElectrodes = 4;
            ResetPlotIDs(new int[0]);
        }

        /// <summary>An independent copy of the given channels.</summary>
        public unsafe CPropChannelsNet(CPropChannelsNet source)
        {
            m_pPropChannels = Module1.New<CPropChannels>();
            *m_pPropChannels = *source.m_pPropChannels;
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropChannels);
        }

        private ushort[] SliceIDs(Func<ushort, bool> test)
        {
            List<ushort> slices = new List<ushort>();
            for (ushort s = 1; s <= GetMaxSliceNumber(); s++)
                if (test(s))
                    slices.Add(s);
            return slices.ToArray();
        }

        /// <summary>The selected slices (recorded and shown in the raw data grid), in ID order.</summary>
        public ushort[] GetSelectedSliceIDs()
        {
            return SliceIDs(IsSliceAccepted);
        }

        public ushort[] GetSelectedForMeasurement()
        {
            return SliceIDs(IsSliceSelectedForMeasurement);
        }

        public unsafe ushort[] GetSelectedForStimPathway1()
        {
            return SliceIDs(s => m_pPropChannels->StimState[s - 1] == (int)EnSelStates.SSSelectedLeft);
        }

        public unsafe ushort[] GetSelectedForStimPathway2()
        {
            return SliceIDs(s => m_pPropChannels->StimState[s - 1] == (int)EnSelStates.SSSelectedRight);
        }

        /// <summary>The plot ID of each given slice, in the same order.</summary>
        public int[] GetPlotIDs(ushort[] sliceIDs)
        {
            return Array.ConvertAll(sliceIDs, s => GetPlotID(s));
        }

        /// <summary>
        /// Gives slice s the plot ID plotIDs[s - 1] (a layout's plot ID of each channel); slices
        /// beyond the array get none (0xFFFF).
        /// </summary>
        public void ResetPlotIDs(int[] plotIDs)
        {
            for (ushort s = 1; s <= GetMaxSliceNumber(); s++)
                SetPlotID(s, s <= plotIDs.Length ? (ushort)plotIDs[s - 1] : ushort.MaxValue);
        }

        /// <summary>Each selected slice with its electrodes: one channel, the slice's own.</summary>
        public Dictionary<ushort, ushort[]> CreateSliceElectrodesMap()
        {
            Dictionary<ushort, ushort[]> map = new Dictionary<ushort, ushort[]>();
            foreach (ushort s in GetSelectedSliceIDs())
                map.Add(s, new[] { s });
            return map;
        }
    }

    public partial class CPropDataAcqDriverNet
    {
        /// <summary>Sweeps of 100 ms sampled at 10 kHz, the stimulus 10 ms after the start, gain factor 1.</summary>
        public unsafe CPropDataAcqDriverNet()
        {
            m_pPropDataAcqDriver = Module1.New<CPropDataAcqDriver>();
            m_pPropDataAcqDriver->SamplingFrequency = 10000;
            m_pPropDataAcqDriver->MilliSecondsPerBuffer = 100;
            m_pPropDataAcqDriver->PreStimulusDuration = 10000;
            m_pPropDataAcqDriver->GainFactor = 1;
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropDataAcqDriver);
        }
    }

    public partial class CPropStimulusNet
    {
        /// <summary>A stimulator of two channels, one electrode per pathway.</summary>
        public unsafe CPropStimulusNet()
        {
            m_pPropStimulus = Module1.New<CPropStimulus>();
            m_pPropStimulus->MaxChannelNumber = 2;
            m_pPropStimulus->MaxSyncNumber = 2;
            m_pPropStimulus->MaxTriggerNumber = 1;
            m_pPropStimulus->MaxLeftSelectNumber = 1;
            m_pPropStimulus->MaxRightSelectNumber = 1;
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropStimulus);
        }
    }

    public partial class CPropFilterNet
    {
        public unsafe CPropFilterNet()
        {
            m_pPropFilter = Module1.New<CPropFilter>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropFilter);
        }
    }

    public partial class CPropExpGeneralNet
    {
        public unsafe CPropExpGeneralNet()
        {
            m_pPropExpGeneral = Module1.New<CPropExpGeneral>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropExpGeneral);
        }
    }

    public partial class CPropExpAnimalNet
    {
        public unsafe CPropExpAnimalNet()
        {
            m_pPropExpAnimal = Module1.New<CPropExpAnimal>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropExpAnimal);
        }
    }

    public partial class CPropExpSliceNet
    {
        public unsafe CPropExpSliceNet()
        {
            m_pPropExpSlice = Module1.New<CPropExpSlice>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropExpSlice);
        }
    }

    public partial class CPropExpMeaNet
    {
        public unsafe CPropExpMeaNet()
        {
            m_pPropExpMea = Module1.New<CPropExpMea>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropExpMea);
        }

        public unsafe string GetNumber()
        {
            return Module1.Str(m_pPropExpMea->Number, 32);
        }

        public unsafe string GetComment()
        {
            return Module1.Str(m_pPropExpMea->Comment, 256);
        }
    }

    public partial class CPropImageInfoNet
    {
        public unsafe CPropImageInfoNet()
        {
            m_PropImageInfo = Module1.New<CPropImageInfo>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_PropImageInfo);
        }
    }

    public partial class CPropPerfusionNet
    {
        public unsafe CPropPerfusionNet()
        {
            m_pPerfusion = Module1.New<CPropPerfusion>();
            m_PerfusionDeviceInfo = new PerfusionDeviceInfoNet();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPerfusion);
        }

        public unsafe string GetPerfusionDeviceName()
        {
            return Module1.Str(m_pPerfusion->Device.Name, 36);
        }

        /// <summary>The pump and its velocity as entered for systems other than PPS5.</summary>
        public unsafe string GetPump()
        {
            return Module1.Str(m_pPerfusion->Pump, 32);
        }

        public unsafe string GetVelocity()
        {
            return Module1.Str(m_pPerfusion->Velocity, 32);
        }
    }

    public partial class CPropUIConfigNet
    {
        public unsafe CPropUIConfigNet()
        {
            m_pPropUIConfig = Module1.New<CPropUIConfig>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropUIConfig);
        }
    }

    public partial class CPropCompoundsNet
    {
        public unsafe CPropCompoundsNet()
        {
            m_pPropCompounds = Module1.New<CPropCompounds>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropCompounds);
        }
    }

    public partial class CPropCompoundsConcentrationsNet
    {
        public unsafe CPropCompoundsConcentrationsNet()
        {
            m_pPropCompoundsConcentrations = Module1.New<CPropCompoundsConcentrations>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropCompoundsConcentrations);
        }
    }

    public partial class CPropTaskNet
    {
        public unsafe CPropTaskNet()
        {
            m_pPropTask = Module1.New<CPropTask>();
        }

        private unsafe void BasicDispose()
        {
            Module1.Free(ref m_pPropTask);
        }

        /// <summary>The nine recorded phases in the order of their sections in the file.</summary>
        public static enTask[] GetExperimentPhases()
        {
            return new[] { enTask.BASELINE, enTask.HFS1, enTask.HFS2, enTask.HFS3, enTask.DRUGPHASE, enTask.LTP1, enTask.LTP2, enTask.LTP3, enTask.WASHOUT };
        }
    }
}
