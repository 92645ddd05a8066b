/*
 * Supplies a store key and launch module, read once from the Android launch intent or, in the
 * editor, from the inspector debug values. Init runs on Awake or on the first HasLaunchParameters
 * read, whichever comes first, and sets _hasInit so it runs once. The GetLaunchModule and
 * GetStoreKey getters do not trigger Init.
 */
using Mibeza.Utility;
using System;
using UnityEngine;

[Serializable]
public struct AppLaunchParameters
{
  public string storeKey;
  public string launchModule;

  /// <summary>
  /// True only when both fields are non-empty, so a null or missing extra fails the check.
  /// </summary>
  public bool Valid()
  {
    return (!string.IsNullOrEmpty(storeKey)) && (!string.IsNullOrEmpty(launchModule));
  }
}

public class IntentLaunchManager : Singleton<IntentLaunchManager>
{
  public bool useDebugLaunch;

  public AppLaunchParameters debugLaunchParameters;

  private bool _hasInit;
  private AppLaunchParameters _appLaunchParameters;

  public string GetLaunchModule => _appLaunchParameters.launchModule;
  public string GetStoreKey => _appLaunchParameters.storeKey;
  public bool HasLaunchParameters
  {
    get
    {
      if(!_hasInit)
      {
        Init();
      }
      
      return _appLaunchParameters.Valid();
    }
  }

  void Awake()
  {
    if (!_hasInit)
    {
      Init();
    }
  }

  private void Init()
  {
    // Debug parameters apply only in the editor with useDebugLaunch set; outside the editor the
    // parameters come from the launch intent.
    if (Application.isEditor && useDebugLaunch)
    {
      _appLaunchParameters = debugLaunchParameters;
    }
    else if (!Application.isEditor)
    {
      _appLaunchParameters = GetLaunchIntent();
    }

    _hasInit = true;
  }

  private static AppLaunchParameters GetLaunchIntent()
  {
    try
    {
      // Reads the two string extras from the current activity's intent; getStringExtra yields null
      // for an absent extra.
      using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
      {
        using (AndroidJavaObject currentActivity = player.GetStatic<AndroidJavaObject>("currentActivity"))
        using (AndroidJavaObject intent = currentActivity.Call<AndroidJavaObject>("getIntent"))
          return new AppLaunchParameters()
          {
            storeKey = intent.Call<string>("getStringExtra", "storeKey"),
            launchModule = intent.Call<string>("getStringExtra", "launchModule")
          };
      }
    }
    catch (Exception ex)
    {
      // Any failure returns empty parameters, so HasLaunchParameters reports false.
      Debug.LogError("GetLaunchIntent error: " + ex.Message);

      return new AppLaunchParameters();
    }
  }
}
