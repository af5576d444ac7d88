/*
 * Copies session settings between the offline objects kept per channel in dictionaries and the
 * LTPPropNetDll analyzer object. The two Push methods clear the analyzer's list and rebuild it
 * with one entry per dictionary key. The two Copy methods go the other way for a single channel,
 * writing field by field into an object the caller already holds. Pulse width parameters and
 * raw-data ROIs are handled by separate pairs, and the field lists in each direction mirror each
 * other.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DataPlotCtrl;

using LTPPropNetDll;

using System.Windows.Forms.DataVisualization.Charting;

using LTP_Analyzer;

internal class NetDataMapper
{


  public static void PushAnalyzerParams(CPropAnalyzerNet plotPropAna,
  Dictionary<UInt16, PulseWidthParams> propAnalyzerParamsDict)
  {
    // Clearing first makes the analyzer hold exactly the dictionary's channels; an empty
    // dictionary leaves it with none.
    plotPropAna.ClearAnalyzerParams();

    foreach (KeyValuePair<UInt16, PulseWidthParams> channelEntry in propAnalyzerParamsDict)
    {
      // A new object per channel, so no two channel entries share one instance.
      CAnalyzerParamsNet analyzerParams = new CAnalyzerParamsNet();

      analyzerParams.NoiseThreshold_PW1 = channelEntry.Value.NoiseThresholdPw1;
      analyzerParams.AverageInterval_PW1 = channelEntry.Value.AverageIntervalPw1;
      analyzerParams.Response_PW1 = channelEntry.Value.ResponsePw1;

      analyzerParams.NoiseThreshold_PW2 = channelEntry.Value.NoiseThresholdPw2;
      analyzerParams.AverageInterval_PW2 = channelEntry.Value.AverageIntervalPw2;
      analyzerParams.Response_PW2 = channelEntry.Value.ResponsePw2;

      plotPropAna.AddAnalyzerParams(channelEntry.Key, analyzerParams);
    }
  }

  public static void CopyParamsToSet(UInt16 idChannel, CAnalyzerParamsNet analyzerParams,
                                     PulseWidthParams propAnalyzerParams)
  {
    // Each of the six values (noise threshold, average interval and response for both pulse
    // widths) is overwritten in the given object, so the change is seen by whoever holds that
    // reference, such as the dictionary it came from.
    propAnalyzerParams.NoiseThresholdPw1 = analyzerParams.NoiseThreshold_PW1;
    propAnalyzerParams.AverageIntervalPw1 = analyzerParams.AverageInterval_PW1;
    propAnalyzerParams.ResponsePw1 = analyzerParams.Response_PW1;

    propAnalyzerParams.NoiseThresholdPw2 = analyzerParams.NoiseThreshold_PW2;
    propAnalyzerParams.AverageIntervalPw2 = analyzerParams.AverageInterval_PW2;
    propAnalyzerParams.ResponsePw2 = analyzerParams.Response_PW2;
  }

  public static void PushRawDataRois(CPropAnalyzerNet plotPropAna,
    Dictionary<UInt16, RawDataRoiOffline> channelRawDataROIsDict)
  {
    // Same clear-then-rebuild order as for the analyzer parameters.
    plotPropAna.ClearROIRawData();

    foreach (KeyValuePair<UInt16, RawDataRoiOffline> channelEntry in channelRawDataROIsDict)
    {
      CRawDataRoiNet rawDataROI = new CRawDataRoiNet();

      rawDataROI.RoiSingle.Pulse = channelEntry.Value.RoiSingle.Pulse;
      rawDataROI.RoiSingle.TBegin = channelEntry.Value.RoiSingle.TBegin;
      rawDataROI.RoiSingle.TEnd = channelEntry.Value.RoiSingle.TEnd;
      rawDataROI.RoiSingle.TManualCursor = channelEntry.Value.RoiSingle.TManualCursor;

      rawDataROI.RoiPaired1.Pulse = channelEntry.Value.RoiPaired1.Pulse;
      rawDataROI.RoiPaired1.TBegin = channelEntry.Value.RoiPaired1.TBegin;
      rawDataROI.RoiPaired1.TEnd = channelEntry.Value.RoiPaired1.TEnd;
      rawDataROI.RoiPaired1.TManualCursor = channelEntry.Value.RoiPaired1.TManualCursor;

      rawDataROI.RoiPaired2.Pulse = channelEntry.Value.RoiPaired2.Pulse;
      rawDataROI.RoiPaired2.TBegin = channelEntry.Value.RoiPaired2.TBegin;
      rawDataROI.RoiPaired2.TEnd = channelEntry.Value.RoiPaired2.TEnd;
      rawDataROI.RoiPaired2.TManualCursor = channelEntry.Value.RoiPaired2.TManualCursor;

      // The flag and the detection method travel with the three windows, so the analyzer gets the
      // whole ROI set in one AddRawDataROI call.
      rawDataROI.IsSinglePulse = channelEntry.Value.IsSinglePulse;
      rawDataROI.DetectionMethod = channelEntry.Value.DetectionMethod;

      plotPropAna.AddRawDataROI(channelEntry.Key, rawDataROI);
    }
  }

  public static void CopyRoiToOffline(UInt16 idChannel, CRawDataRoiNet rawDataROI,
                                      RawDataRoiOffline rawDataRoiOffline)
  {
    // The offline object's three TraceRoiOffline instances are updated in place rather than
    // replaced, so references to them held elsewhere stay current.
    rawDataRoiOffline.RoiSingle.Pulse = rawDataROI.RoiSingle.Pulse;
    rawDataRoiOffline.RoiSingle.TBegin = rawDataROI.RoiSingle.TBegin;
    rawDataRoiOffline.RoiSingle.TEnd = rawDataROI.RoiSingle.TEnd;
    rawDataRoiOffline.RoiSingle.TManualCursor = rawDataROI.RoiSingle.TManualCursor;

    rawDataRoiOffline.RoiPaired1.Pulse = rawDataROI.RoiPaired1.Pulse;
    rawDataRoiOffline.RoiPaired1.TBegin = rawDataROI.RoiPaired1.TBegin;
    rawDataRoiOffline.RoiPaired1.TEnd = rawDataROI.RoiPaired1.TEnd;
    rawDataRoiOffline.RoiPaired1.TManualCursor = rawDataROI.RoiPaired1.TManualCursor;

    rawDataRoiOffline.RoiPaired2.Pulse = rawDataROI.RoiPaired2.Pulse;
    rawDataRoiOffline.RoiPaired2.TBegin = rawDataROI.RoiPaired2.TBegin;
    rawDataRoiOffline.RoiPaired2.TEnd = rawDataROI.RoiPaired2.TEnd;
    rawDataRoiOffline.RoiPaired2.TManualCursor = rawDataROI.RoiPaired2.TManualCursor;

    rawDataRoiOffline.IsSinglePulse = rawDataROI.IsSinglePulse;
    rawDataRoiOffline.DetectionMethod = rawDataROI.DetectionMethod;
  }
}
