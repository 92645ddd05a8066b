/*
 * Content browsing enums: which menu panel is shown, the kind of unit in a menu, and the unit
 * type.
 */
namespace Mibeza.Content
{
    public enum PanelType
    {
        None,
        Categories,
        Series,
        Modules,
        Courses,
        Units,
        Exercises,
        Simulators,
        Checkpoints,
        AvatarSelection,
        ModulesFlat
    }

    public enum UnitMenuType
    {
        Module,
        Exercise,
        Simulator,
        Quiz,
        Questionnaire,
        Unknown
    }

    /// <summary>
    /// UnitType fixes its numbers with Unknown at 99, while UnitMenuType is numbered implicitly
    /// with Unknown at 5. Casting one to the other by value only matches Module, Exercise and
    /// Simulator.
    /// </summary>
    public enum UnitType
    {
        Module = 0,
        Exercise = 1,
        Simulator = 2,
        Hidden = 3,
        Unknown = 99
    }
}
