/*
 * The other halves of the partial wrappers: the members the program calls, each handed on to the
 * native object (HippoDataNative.cs).
 */
using LTPPropNetDll;

namespace HippoDataNetDll
{
    public unsafe partial class CConfigurationsNet
    {
        /// <summary>Reads the configurations catalogue of the folder; 0 when it was read.</summary>
        public int ReadAvailableConfigurations(string Folder)
        {
            return (m_pConfigurations->ReadAvailableConfigurations(Folder));
        }

        /// <summary>0 when the catalogue holds a configuration of that name.</summary>
        public int SelectConfigurationFromName(string Name)
        {
            return (m_pConfigurations->SelectConfigurationFromName(Name));
        }

        /// <summary>The selected configuration, or null when none is selected.</summary>
        public CConfigurationNet GetSelectedConfiguration()
        {
            return (m_pConfigurations->GetSelectedConfiguration());
        }
    }

    public unsafe partial class CMeaLayoutNet
    {
        /// <summary>Reads the layouts catalogue of the folder; 0 when it was read.</summary>
        public int ReadAvailableLayouts(string Folder)
        {
            return (m_pMeaLayout->ReadAvailableLayouts(Folder));
        }

        /// <summary>The layouts of the catalogue that belong to the amplifier.</summary>
        public LayoutDescNet[] GetAvailableMeaLayouts(string Amplifier)
        {
            return (m_pMeaLayout->GetAvailableMeaLayouts(Amplifier));
        }

        /// <summary>Selects a layout of the catalogue; 0 when its file was loaded.</summary>
        public int SelectMeaLayout(LayoutDescNet Desc)
        {
            return (m_pMeaLayout->SelectMeaLayout(Desc));
        }

        public LayoutDescNet GetSelectedMeaLayoutDesc()
        {
            return (m_pMeaLayout->GetSelectedMeaLayoutDesc());
        }

        public string GetMeaLayoutChannelName(int ElectrodeID)
        {
            return (m_pMeaLayout->GetMeaLayoutChannelName(ElectrodeID));
        }

        /// <summary>The electrodes of the selected layout, in the order of its file.</summary>
        public LayoutNet[] GetSelectedMeaLayout()
        {
            LayoutNet[] layout = new LayoutNet[m_pMeaLayout->GetNumberOfElectrodes()];
            for (int i = 0; i < layout.Length; i++)
                layout[i] = MakeLayoutNet(m_pMeaLayout->GetLayout(i));
            return (layout);
        }
    }

    public unsafe partial class CHippoDataReaderNet
    {
        public void SetFilename(string FileName)
        {
            m_pDataReader->SetFilename(FileName);
        }

        /// <summary>Reads the experiment file's header; throws ExcDataReaderNet when it can't.</summary>
        public void ReadParameterFile()
        {
            string error = m_pDataReader->ReadParameterFile();
            if (error != null)
                throw new ExcDataReaderNet(error);
        }

        public string GetGuidAsString()
        {
            return (m_pDataReader->GetGuidAsString());
        }

        public string GetNameOfSelectedConfiguration()
        {
            return (m_pDataReader->GetNameOfSelectedConfiguration());
        }

        public string GetNameOfSelectedLayout()
        {
            return (m_pDataReader->GetNameOfSelectedLayout());
        }

        /// <summary>
        /// Reads the Index-th sweep of the slice in the task (with both pathways, the Index-th
        /// pathway-1 sweep): samples in µV, time stamp in µs, the sweep id. Returns the sample count.
        /// </summary>
        public int ReadSweep(ushort SliceID, CPropTaskNet.enTask Task, int Index, bool BothPathways, out int[] Data, out long TimeStamp, out int SweepID)
        {
            return (m_pDataReader->ReadSweep(SliceID, (int)Task, Index, BothPathways, out Data, out TimeStamp, out SweepID));
        }

        /// <summary>Reads the slice's sweep that follows the last one read.</summary>
        public int ReadNextSweep(ushort SliceID, out int[] Data, out long TimeStamp, out int SweepID)
        {
            return (m_pDataReader->ReadNextSweep(SliceID, out Data, out TimeStamp, out SweepID));
        }
    }
}
