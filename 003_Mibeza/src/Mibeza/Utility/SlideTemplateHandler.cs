/*
 * Declares an empty class with no fields or methods.
 */
using Sirenix.OdinInspector;
using UnityEngine;

namespace Mibeza.Utility
{
    public class SlideTemplateHandler
    {
    }
}
