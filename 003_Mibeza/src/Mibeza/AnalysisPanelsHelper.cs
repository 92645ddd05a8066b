/*
 * Decides whether an analysis panel is shown by mapping each panel type to one mobility config
 * flag. Body language, power pose and hand movement panels follow the hand flag, while eye
 * contact, head movement and group eye contact follow the head flag.
 */
namespace Mibeza
{
    public static class AnalysisPanelsHelper
    {
        public static bool IsPanelEnabled(AnalysisPanelType panelType)
        {
            switch (panelType)
            {
                case AnalysisPanelType.BodyLanguage:
                    return ConfigManager.GetBool("mobility/handMovement", false);
                case AnalysisPanelType.EyeContact:
                    return ConfigManager.GetBool("mobility/headMovement", false);
                case AnalysisPanelType.PowerPose:
                    return ConfigManager.GetBool("mobility/handMovement", false);
                case AnalysisPanelType.HeadMovement:
                    return ConfigManager.GetBool("mobility/headMovement", false);
                case AnalysisPanelType.HandMovement:
                    return ConfigManager.GetBool("mobility/handMovement", false);
                case AnalysisPanelType.GroupEyeContact:
                    return ConfigManager.GetBool("mobility/headMovement", false);
                // Panel types with no mobility dependency are always enabled.
                default:
                    return true;
            }
        }
    }
}
