/*
 * Switches a renderer's second material slot between on and off materials, starting off from
 * Awake.
 */
using UnityEngine;

public class CameraMirrorLight : MonoBehaviour{
    [SerializeField]
    private Material onMaterial;

    [SerializeField]
    private Material offMaterial;

    public Renderer lightRenderer;

    private void Awake(){
        TurnOff();
    }

    public void TurnOn(){
        if(lightRenderer){
            // The materials array is edited, then assigned back; the renderer needs at least two
            // materials.
            var mats = lightRenderer.materials;
            mats[1] = onMaterial;
            lightRenderer.materials = mats;
        }
    }

    public void TurnOff(){
        if(lightRenderer){
            var mats = lightRenderer.materials;
            mats[1] = offMaterial;
            lightRenderer.materials = mats;
        }
    }
}
