using Mibeza.UI;
using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The journal panel of ApplicationUI and its browser.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        static DialogUI Journal(Transform panels, out JournalBrowserUI browser)
        {
            var popup = Panel<DialogUI>(panels, "Journal");
            browser = Views.Add<JournalBrowserUI>(popup.transform, "Browser");
            return popup;
        }
    }
}
