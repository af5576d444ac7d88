/*
 * Shared constants for pulse indices, pathway counts and microsecond conversions, plus a two-way
 * mapping between enParameter values and their display names.
 */
using LTPPropNetDll;
namespace LTPAnalyzerGlobal
{
    public static class CLTPAnalyzerGlobal
    {
        public const int MAX_NUM_STIM_PATHWAYS = 2;
        public const int MAX_NUM_PULSES_PER_SWEEP = 2;
        /// <summary>
        /// These are the PulseIndex values used throughout; CBaselineAverage keeps separate sums
        /// for 0 and 1 and accepts no others.
        /// </summary>
        public const int PP_INDEX1 = 0;
        public const int PP_INDEX2 = 1;
        /// <summary>
        /// Same value as the per-parameter table length in CAnalyzerResults, one slot per
        /// enParameter value.
        /// </summary>
        public const int NUMBER_OF_ANALYZER_PARAMETERS = 16;
        /// <summary>
        /// Integer constants truncate when dividing: 90,000,000 microseconds divided by
        /// MUSEC_TO_MIN gives 1 minute, not 1.5, whereas the _D variants keep the fraction.
        /// </summary>
        public const int MUSEC_TO_SEC = 1000000;
        public const int MUSEC_TO_MIN = 60000000;
        public const int MUSEC_TO_MSEC = 1000;
        public const double MUSEC_TO_MSEC_D = 1000.0;
        public const double MUSEC_TO_SEC_D = 1000000.0;
        /// <summary>
        /// CAnalyzerResults divides sweep timestamps by the same product to get TimeValue in days.
        /// </summary>
        public const double PARAM_TIME_AXIS_RESOLUTION = 60000000.0 * 1440; // 1 day in micro seconds
        /// <summary>
        /// Returns "unknown" for any value outside the sixteen cases; for those sixteen,
        /// GetParamEnum maps the name back to the same value.
        /// </summary>
        public static string GetParamName(enParameter p)
        {
            switch (p)
            {
                case enParameter.PopSpException_p: return "PS Amplitude";
                case enParameter.PopSpLatency_p: return "PS Latency";
                case enParameter.PopSpArea_p: return "PS Area";
                case enParameter.fEPSPAmplitude_p: return "EPSP Amplitude";
                case enParameter.fEPSPLatency_p: return "EPSP Latency";
                case enParameter.fEPSPSlope1090_p: return "EPSP Slope 10/90";
                case enParameter.fEPSPSlope3070_p: return "EPSP Slope 30/70";
                case enParameter.fEPSPArea_p: return "EPSP Area";
                case enParameter.PpRatioPopSpAmplitude_p: return "PP Ratio PS Amp.";
                case enParameter.PpRatioPopSpLatency_p: return "PP Ratio PS Lat.";
                case enParameter.PpRatioPopSpArea_p: return "PP Ratio PS Area";
                case enParameter.PpRatiofEPSPAmplitude_p: return "PP Ratio EPSP Amp.";
                case enParameter.PpRatiofEPSPLatency_p: return "PP Ratio EPSP Lat.";
                case enParameter.PpRatiofEPSPArea_p: return "PP Ratio EPSP Area";
                case enParameter.PpRatiofEPSPSlope1090_p: return "PP Ratio EPSP Slope 10/90";
                case enParameter.PpRatiofEPSPSlope3070_p: return "PP Ratio EPSP Slope 30/70";
                default: return "unknown";
            }
        }
        /// <summary>
        /// Matches exactly and case-sensitively on the names GetParamName returns. Any other
        /// string, including "unknown", yields PopSpException_p, so an unrecognized name cannot be
        /// told apart from "PS Amplitude".
        /// </summary>
        public static enParameter GetParamEnum(string name)
        {
            switch (name)
            {
                case "PS Amplitude": return enParameter.PopSpException_p;
                case "PS Latency": return enParameter.PopSpLatency_p;
                case "PS Area": return enParameter.PopSpArea_p;
                case "EPSP Amplitude": return enParameter.fEPSPAmplitude_p;
                case "EPSP Latency": return enParameter.fEPSPLatency_p;
                case "EPSP Area": return enParameter.fEPSPArea_p;
                case "EPSP Slope 10/90": return enParameter.fEPSPSlope1090_p;
                case "EPSP Slope 30/70": return enParameter.fEPSPSlope3070_p;
                case "PP Ratio PS Amp.": return enParameter.PpRatioPopSpAmplitude_p;
                case "PP Ratio PS Lat.": return enParameter.PpRatioPopSpLatency_p;
                case "PP Ratio PS Area": return enParameter.PpRatioPopSpArea_p;
                case "PP Ratio EPSP Amp.": return enParameter.PpRatiofEPSPAmplitude_p;
                case "PP Ratio EPSP Lat.": return enParameter.PpRatiofEPSPLatency_p;
                case "PP Ratio EPSP Area": return enParameter.PpRatiofEPSPArea_p;
                case "PP Ratio EPSP Slope 10/90": return enParameter.PpRatiofEPSPSlope1090_p;
                case "PP Ratio EPSP Slope 30/70": return enParameter.PpRatiofEPSPSlope3070_p;
                default: return enParameter.PopSpException_p;
            }
        }
        

        public const int DefaultMaxExperimentOnlineElectrodes = 4;

    };
}
