using Mibeza.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Asset that holds one scenario's camera directions and the prefab of camera locations those
/// directions refer to.
/// </summary>
[CreateAssetMenu(fileName = "CameraDirectionBank", menuName = "Mibeza/Camera Direction Bank")]
public class CameraDirectionBank : ScriptableObject
{
    // Directions
    public GameObject cameraLocationsPrefab;

    [Tooltip("Generic camera directions are available for all modules. They contain the common and reusbale camera directions.")]
    [ReadOnly]
    public CameraDirectionBank genericCameraDirections;
    /// <summary>
    /// Asset path of the shared bank that lookups fall back to when an ID is not found in this
    /// bank.
    /// </summary>
    const string genericCameraDirectionsBankPath = "Assets/App/Shared/Graphs&Data/Generic_CameraDirectionBank.asset";

    /// <summary>
    /// SerializeReference keeps each entry's concrete subclass, so fixed-location and POV
    /// directions survive serialization in one list.
    /// </summary>
    [SerializeReference]
    public List<BaseCameraDirection> directions;

    // Link to the guide on how to use camera directions
    public void OpenHelpPage()
    {
        Application.OpenURL("https://docs.example/camera-directions-and-transitions");
    }

    // Utility function to add a new fixed location direction if it is not already in the bank
    public string AddNew_FixedLocation(string locationID, bool hideAvatar)
    {
        // The ID is built from every field that defines the direction, so equal inputs always give
        // the same ID. For example, location "Door" with hideAvatar true gives
        // "fixed_Door_hide_True".
        string id = $"fixed_{locationID}_hide_{hideAvatar}";
        // If a direction with that name already exists we don't add it again
        if (directions.Any(directions => directions.ID == id))
        {
            // The existing ID is returned so callers can use it without checking whether anything
            // was added.
            return id;
        }

        FixedLocationCameraDirection newDir = new FixedLocationCameraDirection() { ID = id, hideEmbodiedAvatar = hideAvatar, locationID = locationID };
        directions.Add(newDir);
        return id;
    }

    // Utility function to add a new directionif it is not already in the bank
    public string AddNew_Pov(bool hideAvatar, string pov, List<string> targets)
    {
        // If a direction with that name already exists we don't add it again
        string id = $"pov_{pov}_at_{string.Join(',', targets)}_hide_{hideAvatar}";
        // The ID joins the targets in their given order, so the same targets in a different order
        // make a separate direction. For example, pov "A" looking at B and C gives
        // "pov_A_at_B,C_hide_False".
        if (directions.Any(directions => directions.ID == id))
        {
            return id;
        }

        POVCameraDirection newDir = new POVCameraDirection() { ID = id, hideEmbodiedAvatar = hideAvatar, pov = pov, targets = targets };
        directions.Add(newDir);
        return id;
    }

    /// <summary>
    /// This bank's own directions win over generic ones that have the same ID. Returns null and
    /// logs a warning when neither bank has the ID.
    /// </summary>
    public BaseCameraDirection GetCameraDirectionByID(string id)
    {
        foreach (var dir in directions)
        {
            if (dir.ID == id)
            {
                return dir;
            }
        }

        // If we did not find a camera direction, try to find it in the generic camera directions
        foreach (var dir in genericCameraDirections.directions)
        {
            if (dir.ID == id)
            {
                return dir;
            }
        }

        Debug.LogWarning($"Could not find camera direction {id} from {name}.");
        return null;
    }
}
