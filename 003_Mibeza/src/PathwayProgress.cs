/*
 * True only if every unit of the course is completed in the module progression; a course with no
 * units counts as completed.
 */
using System.Linq;
using Mibeza;
using Mibeza.Content;

public static class PathwayProgress
{
    public static bool IsPathwayCompleted(Course course, ModuleProgression moduleProgression)
    {
        return course.units.All(unit => moduleProgression.HasCompleted(unit.contentId, unit.id));
    }
}
