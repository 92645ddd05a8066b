using UnityEngine;

    /// <summary>
    /// Adds nothing to MibezaUIEditorSpawner.
    /// </summary>
    public class MibezaUIEditorAvatarSelection : MibezaUIEditorSpawner
    {

    }
