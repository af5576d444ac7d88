/*
 * Applies a symmetric Savitzky-Golay smoothing to one slice of a ChannelAcquisition. Configure
 * must run before SmoothSlice: it sizes the coefficient array to 2·nl+1 and fills it through
 * savgol with derivative order 0 and polynomial order mm. SmoothSlice writes each interior point
 * as the coefficient-weighted sum of its window, truncated to int, into the slice's smoothed
 * array. ClipAtEdge, read once at construction from the Globals section of the results INI file,
 * decides how the edges are handled.
 */
using System;

class SmoothingFilter
{
    const int NDATAMIN = 4;
    const int NADDMAX = 128;
    int numLeft = 0;
    int numRight = 0;
    double[] coeffs;
    Boolean clipAtEdge;

    public SmoothingFilter()
    {
        Nini.Config.IConfigSource config = new Nini.Config.IniConfigSource(AppPaths.ResultsFilePath());
        clipAtEdge = config.Configs["Globals"].GetBoolean("ClipAtEdge", false);
    }

    public void Configure(int nl, int mm)
    {
        SetData(nl, nl, mm);
    }

    void SetData(int nl, int nr, int mm)
    {
        numLeft = nl;
        numRight = nr;
        // Configure(4, mm) gives nl = nr = 4, so 9 coefficients.
        coeffs = new double[nl + nr + 1];

        NrLibNet.CNrFilterNet.savgol(ref coeffs,
                coeffs.Length,
                nl,
                nr,
                0, // DifferenciationOrder
                mm);
    }

    public void SmoothSlice(ushort sliceID, ChannelAcquisition pData)
    {
        int[] rawData = pData.GetSliceSamples(sliceID);
        int[] savGolData = pData.GetSliceSmoothed(sliceID);
        // Nothing is written when the window is at least as long as the data; for example, 9
        // coefficients and 9 samples leave savGolData unchanged.
        if (coeffs.Length >= rawData.Length)
            return;

        // The first numLeft and last numRight samples have no full window: with ClipAtEdge they
        // take the raw values, else they are never written and keep their earlier smoothed values.
        for (int i = 0; i < rawData.Length; i++)
        {
            // savGolData must be at least as long as rawData, since it is indexed up to
            // rawData.Length - 1.
            if (i < numLeft || i >= rawData.Length - numRight)
            {
                if (clipAtEdge)
                    savGolData[i] = rawData[i];
                continue;
            }
            double num = 0.0;
            for (int index = 0; index < numLeft + numRight + 1; index++)
            {
                // coeffs[0] weights the leftmost sample of the window; with numLeft = numRight = 2
                // and i = 5, samples 3 to 7 are used.
                num += this.coeffs[index] * rawData[i - numLeft + index];
            }
            // The cast truncates toward zero, so -3.7 becomes -3.
            savGolData[i] = (int)num;
        }
    }
}
