/*
 * Builds an outfit at runtime by instantiating top, bottoms and shoes prefabs under the body's
 * skinned mesh and rebinding their skinned renderers to the body's bones. On enable it applies the
 * current scenario's clothing type, or the default when there is no scenario, and logs any
 * exception instead of throwing. Each switch destroys the previous outfit, spawns the new pieces,
 * then puts the body's skin material into one material slot of each piece. During the switch,
 * Animator culling is set to always animate, then back to culling transforms.
 */
using System.Collections.Generic;
using System.Linq;
using Mibeza;
using static Mibeza.Reveal;
using Mibeza.Utility;
using UnityEngine;
using static Scenario;

public class SwapAvatarClothesv05 : MonoBehaviour
{

    [Header("Rig Setup")]
    public SkinnedMeshRenderer skinnnedMeshRenderer;
    public Transform clothingParent;
    [Header("Skin Materials")]
    public Material urpSkinMaterial;
    public Material ralretraSkinMaterial;
    [Header("Outfits")]
    public List<Outfit> avatarOutfit = new List<Outfit>();
    
    [SerializeField] private UserClothingType defaultClothingType;
    [Header("Editor Only")]
    [SerializeField] private UserClothingType swapToClothing;
    private List<GameObject> currentOutfit = new List<GameObject>();
    private Animator animator;
    private ScenarioManager scenarioManager;

    /// <summary>
    /// This will typically be called by the AfterLoad node
    /// </summary>
    private void OnEnable()
    {
        try
        {
            scenarioManager = Singleton<ScenarioManager>.Instance;
            // GetComponent gives null when clothingParent has no Animator; SwitchClothing checks
            // for that before changing culling.
            animator = clothingParent.GetComponent<Animator>();
            var scenario = scenarioManager.CurrentScenario;
            if (scenario == null)
            {
                SetToDefault();
                return;    
            }
        
            SwitchClothing(scenario.userClothingType);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }   
    
    
    
    private void SwitchClothing(UserClothingType userClothingType)
    {
        if (animator != null)
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate; //disable culling while instantiatiting clothes to prevent breaking bindpose
        
        RemoveClothing();

        // Find returns null when no outfit has this id, and the field reads below then throw.
        Outfit outfit = avatarOutfit.Find(x => x.id == userClothingType);
        
        if (outfit.top != null)  currentOutfit.Add(SpawnClothing(outfit.top));
        if (outfit.bottoms != null) currentOutfit.Add(SpawnClothing(outfit.bottoms));
        if (outfit.shoes != null)  currentOutfit.Add(SpawnClothing(outfit.shoes));

        AssignSkin();

        if (animator != null)
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms; //re-enable culling once the clothes are bound
    }

    private GameObject SpawnClothing(GameObject prefab)
    {
        // Parented under the body renderer's transform so RemoveClothing can clear it by
        // destroying that transform's children.
        var instance = Instantiate(prefab, skinnnedMeshRenderer.transform);
        
        SkinnedMeshRenderer rend = instance.GetComponentInChildren<SkinnedMeshRenderer>();
        // Bone weights in the clothing mesh then index into the body's bone array, so the clothing
        // mesh needs the same bone order.
        rend.bones = skinnnedMeshRenderer.bones;
        rend.rootBone = skinnnedMeshRenderer.rootBone;
        // Keeps skinning updated even while the piece's bounds are off screen.
        rend.updateWhenOffscreen = true;
        
        return instance;
    }

    private void AssignSkin()
    {
        //assume that the last material on the clothes is the one which should be swapped with the body skin
        foreach (var instance in currentOutfit)
        {
            SkinnedMeshRenderer rend = instance.GetComponentInChildren<SkinnedMeshRenderer>();

            // A piece with a single material has no slot to replace.
            if (rend.sharedMaterials.Length < 2) continue;
            
            var materialIndex = 1; // default to this being the second material (ie. middle between 0 and last)
            // Two materials use slot 1, and three or more use the last slot, so 4 materials give
            // index 3.
            if (rend.sharedMaterials.Length > 2) materialIndex = rend.sharedMaterials.Length -1; 
            // sharedMaterials returns a copy, so the array is edited and then assigned back.
            var mats = rend.sharedMaterials.ToArray();
            // The body renderer's first shared material is taken as the skin.
            mats[materialIndex] = skinnnedMeshRenderer.sharedMaterials[0]; 
            rend.sharedMaterials = mats;

            //also add it to original swapper... tricky
            var switcher = rend.GetComponent<AvatarMaterialSwitcher>();
            
            // Pieces without a switcher keep only the direct material change.
            if (switcher == null) continue;
            switcher.bdspMaterials[materialIndex] = ralretraSkinMaterial;
            switcher.urpMaterials[materialIndex] = urpSkinMaterial;
            // Puts the skin materials into the switcher's bdsp and urp arrays at the same slot,
            // then applies the URP set.
            switcher.SwitchMaterials(MaterialType.URP);
        }
    }

    
    private void RemoveClothing() 
    {
        // Destroy is deferred to the end of the frame; outside Play mode nothing is destroyed, yet
        // the list is still cleared below.
        foreach (var instance in currentOutfit)
        {
            if (Application.isPlaying)   
                    Destroy(instance.gameObject);
            
        }

        // Destroys every child of the body renderer's transform, not only the tracked pieces.
        for (var i = skinnnedMeshRenderer.transform.childCount - 1; i >= 0; i--)
        {
            if (Application.isPlaying)   
                Destroy(skinnnedMeshRenderer.transform.GetChild(i).gameObject);
        }

        currentOutfit.Clear();
    }
    
    private void SetToDefault()
    {
        SwitchClothing(defaultClothingType);
    }

    /// <summary>
    /// This method is void so we can call it from the editor
    /// </summary>
    private void SwapClothing()
    {
        // Editor path; it goes through the same switch but without OnEnable's exception handling.
        Debug.Log("Swapping to " + swapToClothing.ToString());
        SwitchClothing(swapToClothing);
    }

    [System.Serializable]
    public class Outfit
    {
        public UserClothingType id;
        public GameObject top;
        public GameObject bottoms;
        public GameObject shoes;
    }
}
