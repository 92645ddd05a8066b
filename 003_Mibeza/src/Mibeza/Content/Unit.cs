/*
 * Holds one pathway entry: its own id, the contentId of the content it plays, ordering, reward
 * values and text dictionaries. GetMenuType picks the menu from the content's UnitInfo type first.
 * It falls back to the quiz and questionnaire content IDs only when that type is none of Module,
 * Exercise or Simulator.
 */
using System.Collections.Generic;

namespace Mibeza.Content
{
    public class Unit
    {
        public string id;
        public int order;
        public bool enabled;
        public string slug;
        public string contentId;
        public string customisationId;
        public bool mandatory;
        public int xp;
        public int duration;
        public Dictionary<string, string> note;
        public Dictionary<string, string> title;
        public Dictionary<string, string> description;

        public const string QUIZ_CONTENT_ID = "mibeza.quiz";
        public const string QUESTIONNAIRE_CONTENT_ID = "mibeza.questionnaire";

        public static UnitMenuType GetMenuType(Unit unit, UnitInfo unitInfo)
        {
            switch (unitInfo.type)
            {
                case UnitType.Module:
                    return UnitMenuType.Module;
                case UnitType.Exercise:
                    return UnitMenuType.Exercise;
                case UnitType.Simulator:
                    return UnitMenuType.Simulator;
                default:
                    // Example: a unit whose contentId is "mibeza.quiz" maps to Quiz here, and any
                    // other unmatched ID maps to Unknown.
                    switch (unit.contentId)
                    {
                        case QUIZ_CONTENT_ID:
                            return UnitMenuType.Quiz;
                        case QUESTIONNAIRE_CONTENT_ID:
                            return UnitMenuType.Questionnaire;
                        default:
                            return UnitMenuType.Unknown;
                    }
            }

        }
    }
}
