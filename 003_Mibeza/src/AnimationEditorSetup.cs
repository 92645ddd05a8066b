using UnityEngine;

/// <summary>
/// Skips personal story and allows animation editor handler to determine what to start with
/// Personal Story -> TimeTransition -> Avatar Creation -> CharacterSelection(xyz scene) -> Animation Editor
/// </summary>
public class AnimationEditorSetup : MonoBehaviour
{
   
}
