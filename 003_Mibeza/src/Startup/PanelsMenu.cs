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
            // The items' panel, shown by the prefab's open animation and hidden by its close animation.
            var items = Views.Object("Items", go.transform, false);
            menu.onMenuOpen += () => items.SetActive(true);
            menu.onMenuClose += () => items.SetActive(false);
            foreach (var button in new[] { "journal", "checkpoints", "leave", "skipSubgraph", "settings", "profile", "avatar", "skipInduction", "quit", "pincode", "debug", "accessibility" })
                Views.Set(menu, button + "Button", Views.Button(items.transform, button, Localisation.GetText("menu/" + button)));
        }
    }
}
