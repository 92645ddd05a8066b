/*
 * Puts a logo texture on the emission map of one material slot of this object's MeshRenderer, then
 * asks an EmissionColorUpdater to refresh the emission. At start the logo comes from a base64
 * image string saved under the "logo" key in PlayerPrefs. PreviewNewTexture applies the Texture2D
 * assigned in the Inspector instead.
 */
using UnityEngine;

namespace Mibeza
{
    public class ClientLogoPlacement : MonoBehaviour
    {
        public int materialSlot; // Index of the material slot.

        [Header("Change Texture")]
        public Texture2D texture2D;  // Assign a Texture2D in the Inspector,

        [Header("Emission Color")]
        public bool updateEmissionColor;
        public EmissionColorUpdater emissionColorUpdater; // Reference to the EmissionColorUpdater script

        private void Start()
        {
            if (PlayerPrefs.HasKey("logo"))
            {
                // LoadImage replaces the 2x2 size with the decoded image's own dimensions.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(System.Convert.FromBase64String(PlayerPrefs.GetString("logo")));
                tex.Apply();
                // Reading renderer.materials gives this renderer its own material copies, so other
                // objects sharing the material keep their emission map.
                GetComponent<MeshRenderer>().materials[materialSlot].SetTexture("_EmissionMap", tex);
                UpdateEmissionColor();
            }

        }




        public void PreviewNewTexture()
        {
            if (texture2D == null)
            {
                Debug.LogError("Texture is not assigned.");
                return;
            }

            GetComponent<MeshRenderer>().materials[materialSlot].SetTexture("_EmissionMap", texture2D);

            UpdateEmissionColor();
        }

        private void UpdateEmissionColor()
        {
            if (emissionColorUpdater == null)
            {
                Debug.LogError("EmissionColorUpdater is not assigned.");
                return;
            }

            emissionColorUpdater.UpdateEmission();
        }
    }
}
