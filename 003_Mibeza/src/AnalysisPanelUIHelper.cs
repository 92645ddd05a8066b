/*
 * Picks the localised message that explains why an analysis panel has no result. VR is checked
 * before internet, so when both are required and both are missing, the VR message wins. If every
 * required feature is present, or none is required, the insufficient-data message is returned.
 */
using Mibeza;

public static class AnalysisPanelUIHelper
{
    public static string SetErrorStatusText(bool requiresInternet = false, bool requiresVR = false)
    {
        if (requiresVR && !AppSettings.Features.VR)
        {
            return Localisation.GetText(ANALYSIS_VR_ERROR);
        }
        else if (requiresInternet && !AppSettings.Features.Internet)
        {
            return Localisation.GetText(ANALYSIS_INTERNET_ERROR);
        }
        else
        {
            return Localisation.GetText(ANALYSIS_DATA_ERROR);
        }
    }

    private const string ANALYSIS_VR_ERROR = "dialog/analysis/notAvailable/noVR";
    private const string ANALYSIS_INTERNET_ERROR = "dialog/analysis/notAvailable/noInternet";
    private const string ANALYSIS_DATA_ERROR = "dialog/analysis/notAvailable/insufficentData";
}
