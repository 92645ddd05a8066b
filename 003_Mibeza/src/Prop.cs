using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// This class represents a game object such as furniture or medical equipment that is needed in a scene
/// </summary>
[System.Serializable]
public class Prop
{
	public GameObject prefabObj;

    [FormerlySerializedAs("name"), HideInInspector]
	public string prefab;

	/// <summary>
	/// This describes which level of the hospital that this prop is located in
	/// </summary>
	public string location;

	/// <summary>
	/// Who owns this prop - released -> persists between scenes, locked (to scenario) -> destroyed on scene unload
	/// </summary>
	public string owner;

	/// <summary>
	/// Defines a child path from the parent GameObject that represents the anchor that the prop should be reframed by
	/// </summary>
	[Tooltip("mandatory - this will name the game object that holds the prop")]
	public string path;

	/// <summary>
	/// Path wins over prefab when set, so two props sharing a prefab stay distinct only if their
	/// paths differ. Null or empty path falls back to prefab.
	/// </summary>
	public string Key
	{
		get
		{
			if (!string.IsNullOrEmpty(path)) return path;

			return prefab;
		}
	}
}
