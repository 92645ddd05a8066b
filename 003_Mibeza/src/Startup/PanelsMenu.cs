using Mibeza.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The collapsible menu: its toggle button and the buttons inside and outside a module.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        static void CollapsibleMenu(Transform canvas)
        {
            var go = Views.Object("Menu", canvas);
            var menu = go.AddComponent<CollapsibleMenu>();
            Views.Set(menu, "collapsibleMenuAnimator", go.AddComponent<Animator>());
            Views.Set(menu, "menuButton", Views.Button(go.transform, "MenuButton", Localisation.GetText("menu/menu")));
            foreach (var button in new[] { "journal", "checkpoints", "leave", "skipSubgraph", "settings", "profile", "avatar", "skipInduction", "quit", "pincode", "debug", "accessibility" })
                Views.Set(menu, button + "Button", Views.Button(go.transform, button, Localisation.GetText("menu/" + button)));
        }
    }
}
