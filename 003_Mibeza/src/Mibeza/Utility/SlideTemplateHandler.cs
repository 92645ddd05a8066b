using Mibeza.Slippin_Slidin.Core;
using Mibeza.Slippin_Slidin.Scripts;
using Mibeza.Slippin_Slidin.Scripts.Models;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Mibeza.Utility
{
    public class SlideTemplateHandler
    {
    }
}
