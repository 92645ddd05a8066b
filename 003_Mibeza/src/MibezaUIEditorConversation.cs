using UnityEngine;

    /// <summary>
    /// Change Conversation Tutorial by modifying .uiel file referenced by personalStory or timelineAsset
    /// Change Conversation UI by modifying prefab referenced by personalStory or timelineAsset. To revert go to the prefab in Assets folder
    /// </summary>
    public class MibezaUIEditorConversation : MibezaUIEditorSpawner
    {

    }
