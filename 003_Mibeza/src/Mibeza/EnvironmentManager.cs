using System;
using System.Collections;
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using Mibeza.VR;
using Mibeza.Avatars;
using System.Linq;

namespace Mibeza
{
	/// <summary>
	/// Scene-level manager for the additive environment scene, its props and its seats. One
	/// instance is reached through Singleton&lt;EnvironmentManager&gt;.
	/// </summary>
	public class EnvironmentManager : Singleton<EnvironmentManager>
	{
		[SerializeField] private GameObject holdingEnvironment;
		/// <summary>
		/// Maps each live prop object to its owner string. Lookups elsewhere go by object name, so
		/// two props with the same name make FindLoadedProp return whichever comes first.
		/// </summary>
		Dictionary<GameObject, string> loadedProps = new Dictionary<GameObject, string>();
		public EnvironmentBank environmentBank;

		[SerializeField] private bool debugMode = false;

		private Scene loadedScene;
		private string loadedEnvironment;
		private AssetReference loadedEnvironmentRef;
		private AsyncOperation loadingOperation;
		private AsyncOperationHandle<SceneInstance> loadedSceneHandle;

        public event Action OnLocationChange;

        private const string USER_SEAT_NAME = "UserSeat";
        private Dictionary<string, AvatarSeat> seats;

        [HideInInspector] public Staging currentStaging;
        [HideInInspector] public bool fromCheckpoint;

        public AssetReference LoadedEnvironmentRef
		{
			get { return loadedEnvironmentRef; }
		}
		/*	-------------
			Load the environment
			-------------
		*/
		public IEnumerator LoadEnvironment(AssetReference addressableRef)
		{
			// Show the default holding environment while loading scene
			ShowHoldingEnvironment(true);

			// If no environment is loaded and no env specified in staging - STOP!
			if (!addressableRef.RuntimeKeyIsValid() && !loadedEnvironmentRef.RuntimeKeyIsValid())
			{
				Debug.LogError("No environment specified in staging, and no environment loaded!");
				yield break;
			}

			// Only load the environment if the environment to load is not already loaded
			if (addressableRef.RuntimeKeyIsValid() && (loadedEnvironmentRef == null || loadedEnvironmentRef.AssetGUID != addressableRef.AssetGUID))
			{
				// Unload the previously loaded scene
				if (loadedScene.name != null)
				{
					// The props belonged to the scene being unloaded, so their entries are dropped
					// before the scene goes away.
					loadedProps.Clear();

					AsyncOperationHandle<SceneInstance> unloadScene = Addressables.UnloadSceneAsync(loadedSceneHandle);

					// Wait until unload is done
					yield return new WaitUntil(() => unloadScene.IsDone);
				}

				// Start loading the environment
				AsyncOperationHandle<SceneInstance> loadScene = Addressables.LoadSceneAsync(addressableRef, LoadSceneMode.Additive, true);

				// Wait until complete
				yield return new WaitUntil(() => loadScene.IsDone);

				// The scene name is kept so that GetSceneByName can find the scene again on a
				// later call that reloads nothing.
				loadedEnvironment = loadScene.Result.Scene.name;
				loadedEnvironmentRef = addressableRef;
				loadedSceneHandle = loadScene;
			}

			// Get the loaded scene
			loadedScene = SceneManager.GetSceneByName(loadedEnvironment);

			// Set the new scene as the active scene.
			// Lighting works when setting the active scene to the new one
			// Lightmapped static objects need to have 'light probe group' checked in the inspector for it to work
			SceneManager.SetActiveScene(loadedScene);

			// Send out subscribed events for a new location
			OnLocationChange?.Invoke();

			// Disable the holding environment now the scene is loaded
			ShowHoldingEnvironment(false);
			
			// Reset seats dictionary
			seats = new Dictionary<string, AvatarSeat>();
			
			// Get all the seats, make lower case for better string comparison and populate dictionary
			GameObject[] rootObjects = loadedScene.GetRootGameObjects();
			// Seat names are lower-cased to act as keys. Seats of different areas may share a name:
			// a later one is keyed by its area too, so that GetSeat with an area still finds it.
			foreach (var root in rootObjects)
			{
				AvatarSeat[] seatsComponents = root.GetComponentsInChildren<AvatarSeat>();
				foreach (var seat in seatsComponents)
					if (!seats.TryAdd(seat.name.ToLower(), seat))
						seats.Add(seat.seatingArea.SeatArea.ToLower() + "/" + seat.name.ToLower(), seat);
			}
		}

		/*	-------------
			Get view for first character, used for opening shot
			-------------
		*/
		public Transform GetHeroView()
		{
			// Looks the object up by exact name across all loaded scenes. Returns null when there
			// is no such object.
			GameObject heroViewTransform = GameObject.Find("Hero View Position");
			return heroViewTransform?.transform;
		}

		/*	-------------
			Find properties that have persisted between scene loads
			-------------
		*/
		public GameObject FindLoadedProp(string path)
		{
			// Find the first game object with the same name
			foreach (KeyValuePair<GameObject, string> p in loadedProps)
			{
				if (p.Key.name == path)
				{
					return p.Key;
				}
			}

			return null;
		}

        private GameObject CreateNewPropInstance(Prop prop)
        {
	        GameObject propGO = null;
	        // Props that are in the current scene by default
	        if (!prop.prefabObj)
	        {
		        // The search includes inactive objects, because LoadAndPlaceProps has just
		        // deactivated every StaticProp.
		        StaticProp sProp = FindObjectsOfType<StaticProp>(true).FirstOrDefault(x => x.name == prop.path);
		        
		        // For a better debugging and if prefab didn't exist the game was crashing within if's because of null
		        if (sProp == null)
		        {
			        Debug.LogError("Prop prefab missing: " + prop.Key);
			        return null;
		        }
		        
		        propGO = sProp.gameObject;
		        propGO.SetActive(true);
	        }
	        else // New props that are created when loading the staging
	        {
		        // The instance takes the prop's Key as its name, and CleanupUnusedProps matches
		        // loaded props against that name.
		        propGO = Instantiate(prop.prefabObj);
		        propGO.name = prop.Key;
		        // The instance is moved into the environment scene so it is unloaded together with
		        // that scene.
		        SceneManager.MoveGameObjectToScene(propGO, GetScene());
	        }
	        
	        loadedProps.Add(propGO, prop.owner);
	        return propGO;
        }

		public void LoadAndPlaceProps(Staging staging)
		{
			// Collects the props that CleanupUnusedProps will remove once the staging's props are
			// in place.
			List<GameObject> unusedProps = new List<GameObject>();
			
			// Disable all props by default and enable props described by the staging afterwards
			var loadedStaticProps = FindObjectsOfType<StaticProp>();
			// Every StaticProp starts hidden. Only the ones the staging names are turned back on,
			// in CreateNewPropInstance or PlacePropInLocation.
			for (int i = loadedStaticProps.Length - 1; i >= 0; i--)
			{
				loadedStaticProps[i].gameObject.SetActive(false);
			}
			
			if (staging.props != null)
			{
				foreach (Prop prop in staging.props)
				{
					// Check props that have already been loaded on previous stagings
					GameObject propGO = FindLoadedProp(prop.path);
					// When creation fails this is null, so a missing prop with a location set
					// reaches PlacePropInLocation as null.
					if (!propGO)
						propGO = CreateNewPropInstance(prop);

					// Put the prop in its location
					if (!string.IsNullOrEmpty(prop.location))
					{
						PlacePropInLocation(prop, propGO);
					}
				}
			}

			// Cleanup unused props
			CleanupUnusedProps(staging, unusedProps);
		}
		
		/// <summary>
		/// A loaded prop counts as used when its object name equals the Key of any prop in the
		/// staging. Otherwise a StaticProp is hidden and an instantiated prop is destroyed.
		/// </summary>
		private void CleanupUnusedProps(Staging staging, List<GameObject> unusedProps)
		{
			foreach (KeyValuePair<GameObject, string> loadedProp in loadedProps)
			{
				bool inCurrentStaging = false;

				if (staging.props != null)
				{
					foreach (Prop p in staging.props)
					{
						if (loadedProp.Key.name == p.Key)
						{
							inCurrentStaging = true;
							break;
						}
					}
				}

				if (!inCurrentStaging)
				{
					unusedProps.Add(loadedProp.Key);
				}
			}

			// Cleanup props not used in the current staging
			for (int i = 0; i < unusedProps.Count; i++)
			{
				// Removal happens here, after the loop over loadedProps has finished, because
				// changing a Dictionary during foreach throws.
				loadedProps.Remove(unusedProps[i]);

				if (unusedProps[i].GetComponent<StaticProp>())
				{
					unusedProps[i].SetActive(false);
				}
				else
				{
					Destroy(unusedProps[i]);
				}
			}
		}

		private static void PlacePropInLocation(Prop prop, GameObject propGO)
		{
			// A scene prop stays where it was authored and is only shown.
			if (propGO.GetComponent<StaticProp>())
			{
				propGO.SetActive(true);
				return;
			}

			bool foundLocation = false;

			// Find prospective locations of the prop
			PropLocation[] propLocations = FindObjectsOfType<PropLocation>();
			foreach (PropLocation loc in propLocations)
			{
				if (prop.location == loc.GetPath())
				{
					// Passing false for worldPositionStays keeps the prefab's local pose, so the
					// prop lands relative to the location.
					propGO.transform.SetParent(loc.transform, false);
					foundLocation = true;
					break;
				}
			}

			if (!foundLocation)
			{
				// The error lists every location path it found, so a misspelt location can be
				// spotted in the log.
				string allLocations = "";
				foreach (PropLocation loc in propLocations)
				{
					allLocations = allLocations + loc.GetPath() + ",";
				}

				Debug.LogError("Could not find prop location: " + prop.location + " for " + prop.path + " in: " + allLocations);
			}
		}

		public void RemovePropsBelongingTo(string owner)
		{
			foreach (KeyValuePair<GameObject, string> prop in loadedProps)
			{
				// Acts on the first matching entry only, then breaks. Breaking straight after
				// Remove also avoids the exception that would come from continuing to enumerate a
				// changed dictionary.
				if (prop.Value == owner)
				{
					if (prop.Key != null)
					{
						Destroy(prop.Key);
					}
					loadedProps.Remove(prop.Key);
					break;
				}
			}
		}

		public void ShowHidePropsBelongingTo(string owner, bool state)
		{
			foreach (KeyValuePair<GameObject, string> prop in loadedProps)
			{
				// Only the first prop found with this owner is shown or hidden.
				if (prop.Value == owner)
				{
					if (prop.Key != null)
					{
						prop.Key.SetActive(state);
					}
					break;
				}
			}
		}
		/*	-------------
			Get AvatarSeat by name
			-------------
		*/
		public AvatarSeat GetSeat(string seatName, string sceneAreaId = "")
		{
			// This is null until the first LoadEnvironment has finished.
			if (seats == null)
				return null;
			
			var seatToGet = seatName.ToLower();
			
			if (string.IsNullOrEmpty(sceneAreaId))
			{
				return seats.TryGetValue(seatToGet, out AvatarSeat seat) ? seat : null;
			}
			else
			{
				// When an area is given, the match is on seatingArea's SeatID and SeatArea,
				// ignoring case, instead of the GameObject name key.
				return seats.Values.FirstOrDefault(seat => seat.seatingArea.SeatID.Equals(seatToGet, StringComparison.OrdinalIgnoreCase) && seat.seatingArea.SeatArea.Equals(sceneAreaId, StringComparison.OrdinalIgnoreCase));
			}
		}
		
		public AvatarSeat GetUserSeat()
		{
			return GetSeat(USER_SEAT_NAME);
		}

		/*	-------------
			Returns the current scene
			-------------
		*/
		public Scene GetScene()
		{
			return loadedScene;
		}

		/*	-------------
			Shows the holding environment when loading a new environment if needed
			-------------
		*/
		public void ShowHoldingEnvironment(bool state)
		{
			// The holding environment and the loaded scene's root objects are always in opposite
			// states, so only one of them is visible at a time.
			holdingEnvironment.gameObject.SetActive(state);

			if (loadedScene.isLoaded)
			{
				foreach (GameObject item in loadedScene.GetRootGameObjects())
				{
					item.SetActive(!state);
				}
			}
		}

		/*	-------------
			Compare current staging and new staging
			-------------
		*/
		public bool IsSameStaging(Staging staging)
		{
			// This is a single-use flag. It forces one full restage after a checkpoint and then
			// clears itself.
			if (fromCheckpoint)
			{
				if (debugMode)
					Debug.Log("STAGING COMPARISON: From checkpoint - continuing with staging");
				fromCheckpoint = false;
				return false;
			}
			
			if (currentStaging == null)
			{
				if(debugMode) Debug.LogError("STAGING COMPARISON: No current staging to compare to");
				return false;
			}

			// The scenes are compared by addressable GUID, because the AssetReference objects
			// themselves can differ.
			if (currentStaging.Scene.AssetGUID != staging.Scene.AssetGUID)
			{
				if(debugMode) Debug.Log("STAGING COMPARISON: Scene is different");
				return false;
			}
			
			// Characters comparison
			if (currentStaging.Characters.Length != staging.Characters.Length)
			{
				if(debugMode) Debug.Log("STAGING COMPARISON: Characters are different");
				return false;
			}

			for (int i = 0; i < currentStaging.Characters.Length; i++)
			{
				if (currentStaging.Characters[i] != staging.Characters[i])
				{
					if(debugMode) Debug.Log("STAGING COMPARISON: Characters are different");
					return false;
				}
			}
			
			// Seats comparison
			if (currentStaging.seats.Length != staging.seats.Length)
			{
				if(debugMode) Debug.Log("STAGING COMPARISON: Seats are different");
				return false;
			}
			
			for (int i = 0; i < currentStaging.seats.Length; i++)
			{
				if (currentStaging.seats[i] != staging.seats[i])
				{
					if(debugMode) Debug.Log("STAGING COMPARISON: Seats are different");
					return false;
				}
			}
			
			// User seat comparison
			if (currentStaging.userSeat != staging.userSeat)
			{
				if(debugMode) Debug.Log("STAGING COMPARISON: User seat is different");
				return false;
			}
			
			// Props comparison
			if ((currentStaging.props?.Length ?? 0) != (staging.props?.Length ?? 0))
			{
				if(debugMode) Debug.Log("STAGING COMPARISON: Props are different");
				return false;
			}

			// Props are compared in order, so the same props in a different order count as a
			// different staging.
			for (int i = 0; i < (currentStaging.props?.Length ?? 0); i++)
			{
				if (currentStaging.props[i].path != staging.props[i].path)
				{
					if(debugMode) Debug.Log("STAGING COMPARISON: Props are different");
					return false;
				}
				if (currentStaging.props[i].location != staging.props[i].location)
				{
					if(debugMode) Debug.Log("STAGING COMPARISON: Props are different");
					return false;
				}
				if (currentStaging.props[i].owner != staging.props[i].owner)
				{
					if(debugMode) Debug.Log("STAGING COMPARISON: Props are different");
					return false;
				}
			}

			BSLogger.Log("STAGING COMPARISON: Staging is the same as previous - continuing");
			
			return true;
		}
	}
}
