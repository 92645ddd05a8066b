using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// A scriptable object that stores the information about what conversation
    /// should be launched from the Main Scene as soon as it loads.
    /// </summary>
    [CreateAssetMenu(fileName = "Main Scene Launcher", menuName = "Mibeza/Main Scene Launcher", order = 1)]
    public class MainSceneLauncher : ScriptableObject
    {
    }
}
