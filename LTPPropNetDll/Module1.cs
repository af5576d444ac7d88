/*
 * Copies trace-ROI and analyzer settings between managed objects and native structs through raw
 * pointers. ToNativeTraceRoi writes four consecutive ints. The two analyzer-parameter methods
 * mirror each other, moving settings for two pulse widths through indexed accessors and mapping
 * the response enums member by member.
 */
using System.Diagnostics;
using LTPPropNetDll;

internal partial class Module1
{
    /// <summary>
    /// The caller must pass a pointer to writable memory that holds at least four ints in the order
    /// pulse code, TBegin, TEnd, TManualCursor.
    /// </summary>
    internal static unsafe void ToNativeTraceRoi(CTraceRoiNet roiNet, CTraceRoi* traceroi)
    {
        // Treats the struct as an int array, so each field is written by offset and this depends
        // on that layout.
        int* roi = (int*)traceroi;
        enAnPulse pulse = roiNet.Pulse;
        // Pulse codes are 0 for single, 1 for paired1 and 2 for paired2. Any other
        // value only asserts in debug builds and leaves the first slot unwritten.
        if (pulse == enAnPulse.single)
        {
            roi[0] = 0;
        }
        else if (pulse == enAnPulse.paired1)
        {
            roi[0] = 1;
        }
        else if (pulse == enAnPulse.paired2)
        {
            roi[0] = 2;
        }
        else
        {
            Debug.Assert(false);
        }
        // These three values are copied unchanged, with no range or ordering check.
        roi[1] = roiNet.TBegin;
        roi[2] = roiNet.TEnd;
        roi[3] = roiNet.TManualCursor;
    }

    /// <summary>
    /// Index 0 holds the PW1 values and index 1 holds the PW2 values.
    /// </summary>
    internal static unsafe void ToNativeAnalyzerParams(CAnalyzerParamsNet paramsNet, CAnalyzerParams* @params)
    {
        SetNoiseThreshold(@params, 0, paramsNet.NoiseThreshold_PW1);
        SetNoiseThreshold(@params, 1, paramsNet.NoiseThreshold_PW2);
        SetAverageInterval(@params, 0, paramsNet.AverageInterval_PW1);
        SetAverageInterval(@params, 1, paramsNet.AverageInterval_PW2);
        SetResponse(@params, 0, ToNativeResponse(paramsNet.Response_PW1));
        SetResponse(@params, 1, ToNativeResponse(paramsNet.Response_PW2));
    }

    /// <summary>
    /// Uses the same index convention as ToNativeAnalyzerParams, so a round trip keeps all six
    /// values when both responses are known members.
    /// </summary>
    internal static unsafe void FromNativeAnalyzerParams(CAnalyzerParams* @params, CAnalyzerParamsNet paramsNet)
    {
        paramsNet.NoiseThreshold_PW1 = GetNoiseThreshold(@params, 0);
        paramsNet.NoiseThreshold_PW2 = GetNoiseThreshold(@params, 1);
        paramsNet.AverageInterval_PW1 = GetAverageInterval(@params, 0);
        paramsNet.AverageInterval_PW2 = GetAverageInterval(@params, 1);
        paramsNet.Response_PW1 = FromNativeResponse(GetResponse(@params, 0));
        paramsNet.Response_PW2 = FromNativeResponse(GetResponse(@params, 1));
    }

    private static EnResponse ToNativeResponse(enResponse response)
    {
        switch (response)
        {
            case enResponse.Undefined:
                return EnResponse.Undefined;
            case enResponse.Somatic:
                return EnResponse.Somatic;
            case enResponse.Dendritic:
                return EnResponse.Dendritic;
            // An unknown value asserts in debug builds, but release builds fall back to Undefined
            // without any signal.
            default:
                Debug.Assert(false);
                return EnResponse.Undefined;
        }
    }

    private static enResponse FromNativeResponse(EnResponse response)
    {
        switch (response)
        {
            case EnResponse.Undefined:
                return enResponse.Undefined;
            case EnResponse.Somatic:
                return enResponse.Somatic;
            case EnResponse.Dendritic:
                return enResponse.Dendritic;
            // Unknown native values are handled the same way, falling back to Undefined.
            default:
                Debug.Assert(false);
                return enResponse.Undefined;
        }
    }
}
