/*
 * Plain data holder of three public string fields, with no logic.
 */
namespace Mibeza
{
    public class GoogleSheetSchema
    {
        public string version;
        public string schemaVersion;
        public string created;
    }
}
