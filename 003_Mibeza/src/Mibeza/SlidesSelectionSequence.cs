/*
 * Opens a document browser, instantiated from a prefab under this object, with localisationID, and
 * waits until the user confirms a selection; PostTimelineCR then destroys every child of this
 * transform, including that browser, before the base post-timeline step.
 */
using System.Collections;
using Mibeza.UI;
using Mibeza.Utility;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Mibeza
{
    public class SlidesSelectionSequence : Sequence
    {
        [ReadOnly]
        public string localisationID;
        
        [SerializeField]
        private GameObject slidesSelectionUIPrefab;
        private DocumentBrowserUI slidesSelectionUI;
        
        protected override IEnumerator TimelineCR()
        {
            Initialise();
            
            slidesSelectionUI.OpenDocumentBrowser(localisationID);

            yield return new WaitWhile(() => !slidesSelectionUI.userConfirmedSelection);
        }

        void Initialise()
        {
            // Instantiated on every run, so each run gets its own browser.
            slidesSelectionUI = Instantiate(slidesSelectionUIPrefab, this.transform).GetComponent<DocumentBrowserUI>();
        }

        protected override IEnumerator PostTimelineCR()
        {
            Scenegraph.DestroyChildren(transform);
            return base.PostTimelineCR();
        }
    }
}
