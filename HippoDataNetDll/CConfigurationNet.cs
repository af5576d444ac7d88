/*
 * Stores one configuration's fields and translates between hardware IDs, which index
 * ElectrodeNumber, and the electrode numbers stored there.
 */
using System.Diagnostics;

namespace HippoDataNetDll
{
public class CConfigurationNet
{
	public string Name;
	public string Amplifier;
	public int NumberOfMeas;
	public int NumberOfHWChannelsPerMEA;
	public int[] ElectrodeNumber;

    public int GetElectrodeNumber(int iHWID)
    {
        return ElectrodeNumber[iHWID];
    }

    public int GetHWID(int iElectrodeNumber)
    {
        // A linear scan returns the first matching index; an unknown number trips Trace.Assert and
        // yields -1.
        for (int i = 0; i < ElectrodeNumber.Length; i++)
            if (ElectrodeNumber[i] == iElectrodeNumber)
                return (i);

       Trace.Assert(false);
       return (-1);
}

	
}
}
