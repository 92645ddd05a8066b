/*
 * Serializable holder for a class ID, name and module content string.
 */
namespace Mibeza
{
    [System.Serializable]
    public class ClassSettings
    {
        public string classID;
        public string classModuleContent;
        public string className;
    }
}
