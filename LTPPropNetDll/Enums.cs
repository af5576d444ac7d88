/*
 * Enums and constants of the recording settings that the whole program shares. Their numbers are
 * cast to and from the native enums one to one, so the member order is part of the interface.
 */
namespace LTPPropNetDll
{
    /// <summary>
    /// The sixteen response parameters in the order of CLTPAnalyzerGlobal.GetParamName: eight of
    /// one pulse, then the eight paired-pulse ratios. __LAST is their count.
    /// </summary>
    public enum enParameter
    {
        PopSpException_p,
        PopSpLatency_p,
        PopSpArea_p,
        fEPSPAmplitude_p,
        fEPSPLatency_p,
        fEPSPSlope1090_p,
        fEPSPSlope3070_p,
        fEPSPArea_p,
        PpRatioPopSpAmplitude_p,
        PpRatioPopSpLatency_p,
        PpRatioPopSpArea_p,
        PpRatiofEPSPAmplitude_p,
        PpRatiofEPSPLatency_p,
        PpRatiofEPSPArea_p,
        PpRatiofEPSPSlope1090_p,
        PpRatiofEPSPSlope3070_p,
        __LAST
    }

    public class CenParameterGlobal
    {
        /// <summary>
        /// Parameters below this number belong to one pulse; the rest are paired-pulse ratios.
        /// </summary>
        public const int NUM_AN_SINGLE_PARAMETERS_NET = 8;
    }

    /// <summary>
    /// Which response an electrode measures: somatic (population spike) or dendritic (fEPSP).
    /// </summary>
    public enum enResponse
    {
        Undefined,
        Somatic,
        Dendritic
    }

    /// <summary>
    /// dmIndividual lets an ROI's manual cursor, when set, give the trough.
    /// </summary>
    public enum enDetectionMethod
    {
        dmAutomatic,
        dmIndividual
    }

    /// <summary>
    /// The pulse a trace ROI belongs to; stored natively as 0, 1 and 2.
    /// </summary>
    public enum enAnPulse
    {
        single,
        paired1,
        paired2
    }

    /// <summary>
    /// One member per device check of PerfusionDeviceInfoNet.
    /// </summary>
    public enum enKnownPerfusionSystemsNet
    {
        enManual,
        enAlaVc3,
        enPPS5
    }

    /// <summary>
    /// The function fitted to an input/output curve.
    /// </summary>
    public enum EnFitFunction
    {
        Linear,
        Boltzmann
    }

    public enum enArchiveMode
    {
        enModeRead,
        enModeWrite
    }
}
