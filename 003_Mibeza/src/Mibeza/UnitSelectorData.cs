/*
 * Unit selection panel data, valid when either a course ID or an assignment ID is set; by default
 * it advances to Checkpoints and returns to Courses.
 */
using Mibeza.Activities;
using Mibeza.Content;

namespace Mibeza
{
    public class UnitSelectorData : ActivityData
    {
        public PanelType nextPanel = PanelType.Checkpoints;
        public PanelType previousPanel = PanelType.Courses;
        public string courseID;
        public string assignmentID;


        public override bool IsValid()
        {
            return !string.IsNullOrEmpty(courseID) || !string.IsNullOrEmpty(assignmentID);
        }
    }
}
