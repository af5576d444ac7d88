/*
 * Declares plain managed classes for MEA layout descriptions, headers and per-electrode entries,
 * and wraps a native CMeaLayout object in unmanaged memory. Each query method passes its arguments
 * straight to the native object and returns its result. MakeLayoutNet copies one native Layout_t
 * record into a LayoutNet. The native object exists from construction until Dispose, so queries
 * are valid only between the two.
 */
using System;
using System.Runtime.InteropServices;

namespace HippoDataNetDll
{
public class LayoutDescNet
{
	public string Amplifier;
	public string FileName;
	public string Name;
	public int DisplayRows;
	public int DisplayCols;
	public int[] PlotIDs;
	}

public class LayoutHeadernet
{
	private string Name;
	private int NumElectrodes;
	private int Distance;
	private int Diameter;
	private int Type;
	private int SubType;
	private string Tag;
	private int Zero;
}

/// <summary>
/// This is a managed copy of one native Layout_t record, filled field by field in MakeLayoutNet.
/// </summary>
public class LayoutNet
{
	public int Number;
	public string Name;
	public int x;
	public int y;
	public int z;
	public int Diam;
	public int Rec;
	public int Stim;
	public string Tag;
}


public unsafe partial class CMeaLayoutNet: IDisposable
{
    CMeaLayout* m_pMeaLayout;

    private void ReleaseCMeaLayout()
    {
        // Resetting to null after freeing makes any later release call a no-op.
        if(m_pMeaLayout != null) 
        {
            m_pMeaLayout->Destruct();
            Marshal.FreeHGlobal((IntPtr)m_pMeaLayout);
            m_pMeaLayout = null;
        }
    }
   
    protected virtual void Dispose(bool Disposing)
    {
        if (Disposing)
            ReleaseCMeaLayout();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


	
    public CMeaLayoutNet()
    {
        CMeaLayout* pMemory = (CMeaLayout*)Marshal.AllocHGlobal(124);
        CMeaLayout* pMeaLayout = null; 

        bool constructed = false;
        try
        {
            if (pMemory != null)
                pMeaLayout = pMemory->Construct();
            constructed = true;
        }
        finally
        {
            // This runs only if Construct threw: the raw block is freed so it is not leaked, and
            // the exception propagates to the caller.
            if (!constructed)
                Marshal.FreeHGlobal((IntPtr)pMemory);
        }
        m_pMeaLayout = pMeaLayout;
    }


	public int GetMeaLayoutIndex(int ElectrodeIndex)
    {
         // No range check happens here; ElectrodeIndex is passed to the native object exactly as
         // given.
         return (m_pMeaLayout->GetMeaLayoutIndex(ElectrodeIndex));  
    }

	public int GetHWIDFromSliceID(ushort SliceID)
    {
        return (m_pMeaLayout->GetHWIDFromSliceID(SliceID));
    }

    /// <summary>
    /// MarshalAs U1 marshals the bool as a single byte whenever this return value crosses an
    /// interop boundary.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
	public bool IsMeaLayoutSelected()
    {
        return (m_pMeaLayout->IsMeaLayoutSelected());
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsRecording(int ElectrodeID)
    {
        return (m_pMeaLayout->IsRecording(ElectrodeID));
    }

    [return: MarshalAs(UnmanagedType.U1)]
	public bool IsStimulation(int ElectrodeID)
    {
        return (m_pMeaLayout->IsStimulation(ElectrodeID));
    }

	public int GetDisplayRows()
    {
        return (m_pMeaLayout->GetDisplayRows());
    }

	public int GetDisplayCols()
    { 
		return (m_pMeaLayout->GetDisplayCols());
    }

	public int GetIndexOfSelectedMeaLayout()
    {
        return (m_pMeaLayout->GetIndexOfSelectedMeaLayout());
    }
    
    public int GetNumberOfMeasurementElectrodes()
    {
        return (m_pMeaLayout->GetNumberOfMeasurementElectrodes());
    
    }

    public int GetNumberOfStimulationElectrodes()
    {
        return (m_pMeaLayout->GetNumberOfStimulationElectrodes());
    }

    /// <summary>
    /// The method reads through l without a null check, so the caller must pass a valid native
    /// record.
    /// </summary>
    private LayoutNet MakeLayoutNet(Layout_t* l)
    {
        LayoutNet layout = new LayoutNet();

        layout.Number = l->Number;
        // new string on a pointer copies characters up to the first terminating null, so Name and
        // Tag must be null-terminated in the native record.
        layout.Name = new string(l->Name);
        layout.x = l->x;
        layout.y = l->y;
        layout.z = l->z;
        layout.Diam = l->Diam;
        layout.Rec = l->Rec;
        layout.Stim = l->Stim;
        layout.Tag = new string(l->Tag);
        return (layout);
    }
}
}
