using Mibeza.Utility;

/// <summary>
/// This class encapsulates a group of speech scripts.
/// </summary>
[System.Serializable]
public class ScriptSection
{
	/// <summary>
	/// Unique ID of this section
	/// </summary>
	public string ID;

	/// <summary>
	/// An array of speech parts defining this section
	/// </summary>
	public SpeechPart[] parts;

	/// <summary>
	/// Returns the first part with this id, or null; unlike Script lookups, nothing is logged.
	/// </summary>
	public SpeechPart GetByID(string id)
	{
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].id == id)
			{
				return parts[i];
			}
		}

		return null;
	}

	public int GetIndexByID(string id)
	{
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i].id == id)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Picks from all parts of the section.
	/// </summary>
	public SpeechPart GetRandomPart()
	{
		return ArrayUtil.GetRandomElement(parts);
	}
}
