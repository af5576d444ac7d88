/*
 * Enums for the raw plot's display mode and for an effect direction, whose values key ROI colours.
 */
using LTPPropNetDll;

namespace LTPAnalyzerGlobal
{
    public enum DisplayMode
    {
        continuous = 0,
        triggered  = 1
    }

    public enum enExpEffectDirection
    {
        eeNone = 0,
        eeEnhancing = 1,
        eeInhibiting = 2
    }

}
