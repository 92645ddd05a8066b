/*
 * Shows only the clothing GameObjects listed for one UserClothingType and hides every other listed
 * group. On enable it takes the clothing type from the current scenario of the ScenarioManager
 * singleton, or the default type when there is no manager or no scenario. A swap is skipped when
 * the requested type equals the last one applied.
 */
using System.Collections.Generic;
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using static Scenario;

public class SwapAvatarClothes : MonoBehaviour
{

    public List<AvatarClothes> avatarClothes = new List<AvatarClothes>();
    [SerializeField] private UserClothingType defaultClothingType;
    [SerializeField, Header("Editor Only")] private UserClothingType swapToClothing;

    /// <summary>
    /// Starts at the enum's default value, so a first request for that type changes nothing, and
    /// the objects keep their scene state.
    /// </summary>
    private UserClothingType currentClothingType = default;

    /// <summary>
    /// This will typically be called by the AfterLoad node
    /// </summary>
    private void OnEnable()
    {
        var scenarioManager = Singleton<ScenarioManager>.Instance;
        if (scenarioManager == null) 
        {
            SetToDefault();
            return;
        }
        
        var scenario = scenarioManager.CurrentScenario;
        if (scenario == null) 
        {
            SetToDefault();
            return;
        }
        
        SwapClothes(scenario.userClothingType);
    }

    private void SwapClothes(UserClothingType userClothingType)
    {
        if (userClothingType == currentClothingType) return;
        currentClothingType = userClothingType;

        foreach (AvatarClothes avatarClothingCombo in avatarClothes)
        {
            // If several entries share a type, all of them are enabled; an object listed under two
            // types ends up in the state set by its last entry.
            bool activateClothes = (avatarClothingCombo.userClothingType == userClothingType) ? true : false;

            foreach (GameObject clothing in avatarClothingCombo.clothes)
            {
                clothing.SetActive(activateClothes);
            }            
        }
    }

    /// <summary>
    /// This method is void so we can call it from the editor
    /// </summary>
    private void SwapClothing()
    {
        SwapClothes(swapToClothing);
    }

    private void SetToDefault()
    {
        SwapClothes(defaultClothingType);
    }

    [System.Serializable]
    public class AvatarClothes
    {
        public UserClothingType userClothingType;
        public GameObject[] clothes;
    }
}
