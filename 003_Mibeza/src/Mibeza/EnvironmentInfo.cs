/*
 * Stores an environment's area ID, scene ID and name, trimming whitespace on assignment; null
 * stays null.
 */
namespace Mibeza
{
    public class EnvironmentInfo
    {
        private string _areaID;
        private string _sceneID;
        private string _name;
        public string areaID { get => _areaID; set => _areaID = value?.Trim(); }
        public string sceneID { get => _sceneID; set => _sceneID = value?.Trim(); }
        public string name { get => _name; set => _name = value?.Trim(); }
    }
}
