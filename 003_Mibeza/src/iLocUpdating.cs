/*
 * Shows each frame's delta time and offers actions for pulling translations into I2 Localization's
 * first source and displaying ilocTestString. UpdateiLoc starts the Google import coroutine, which
 * on completion applies the downloaded data and refreshes the text. ReloadScene reloads the active
 * scene by name and opens the persistent data folder.
 */
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class iLocUpdating : MonoBehaviour
{
    public TMP_Text timeText;
    public TMP_Text ilocText;

    #region Start/Update
    void Start()
    {
    }

    void Update()
    {
        timeText.text = Time.deltaTime.ToString();
    }
    #endregion

    #region public functions
    public void UpdateiLoc()
    {
        StartCoroutine(CheckGoogleSheet());
    }

    public void ReloadScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Application.OpenURL(Application.persistentDataPath);
    }

    public void RefreshTextbox()
    {
        LocalizationManager.Sources[0].ApplyDownloadedDataFromGoogle(false);
        ilocText.text = LocalizationManager.GetTranslation("ilocTestString");
    }
    #endregion

    #region Local functions
    IEnumerator CheckGoogleSheet()
    {
        yield return LocalizationManager.Sources[0].Import_Google_Coroutine(false, true);
        RefreshTextbox();
    }
    #endregion
}
