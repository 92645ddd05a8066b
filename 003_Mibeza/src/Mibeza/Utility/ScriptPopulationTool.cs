/*
 * Declares an empty class with no fields or methods.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza.Utility
{
    public class ScriptPopulationTool
    {
        
    }
}
