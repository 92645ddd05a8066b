using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

// UI Panels
public class MibezaUIEditorGenericPopup : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/GenericPopup", priority = 2000)]
    static void SpawnPrefab()
    {
        MibezaUIEditorGenericPopup existingInstance = FindAnyObjectByType<MibezaUIEditorGenericPopup>();

        if (existingInstance == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorGenericPopup";
        }
        else
        {
            Debug.LogWarning("An instance of " + existingInstance.gameObject.name + " already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorFeedback : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/Feedback", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorFeedback") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorFeedback";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorFeedback already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorObservation : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/Observation", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorObservation") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorObservation";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorObservation already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorPlayback : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/Playback", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorPlayback") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorPlayback";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorPlayback already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorPhonePopup : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/PhonePopup", priority = 2000)]
    static void SpawnPrefab()
    {
        MibezaUIEditorPhonePopup existingInstance = FindAnyObjectByType<MibezaUIEditorPhonePopup>();

        if (existingInstance == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorPhonePopup";
        }
        else
        {
            Debug.LogWarning("An instance of " + existingInstance.gameObject.name + " already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorRecording : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/Recording", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorRecording") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorRecording";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorRecording already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorStanceToggle : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/StanceToggle", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorStanceToggle") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorStanceToggle";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorStanceToggle already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorSurvey : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/Survey", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorSurvey") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorSurvey";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorSurvey already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorTVSlides : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/TVSlides", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorTVSlides") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorTVSlides";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorTVSlides already exists, spawning is prevented.");
        }
    }
#endif
}

public class MibezaUIEditorWaitForSaidPhrase : MibezaUIEditorSpawner
{
#if UNITY_EDITOR
    [UnityEditor.MenuItem("GameObject/MibeZa/UI/WaitForSaidPhrase", priority = 2000)]
    static void SpawnPrefab()
    {
        if (GameObject.Find("UIEditorWaitForSaidPhrase") == null)
        {
            GameObject prefab = SpawnAndSetupPrefab();
            prefab.name = "UIEditorWaitForSaidPhrase";
        }
        else
        {
            Debug.LogWarning("An instance of UIEditorWaitForSaidPhrase already exists, spawning is prevented.");
        }
    }
#endif
}
