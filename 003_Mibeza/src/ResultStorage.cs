/*
 * Stores analytics results in a static list shared by every caller for the life of the process.
 * Each result carries an id and a type string. ChatResult adds speaker and transcript pairs.
 * Results can be added blindly, upserted by id, removed, cleared, or found by id or type.
 */
using Mibeza;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChatResult : Result
{
    public List<TranscriptPart> chat = new List<TranscriptPart>();

    public ChatResult(string id, Type type)
    {
        this.id = id;
        // Stores the enum name as text, so Type.chat becomes "chat". GetResultByType compares
        // against this text.
        this.type = type.ToString();
    }
}

[System.Serializable]
public class TranscriptPart
{
    public string speaker;
    public string transcript;

    public TranscriptPart(string speaker, string transcript)
    {
        this.speaker = speaker;
        this.transcript = transcript;
    }
}

[System.Serializable]
public class Result
{
    public enum Type
    {
        chat,
        transcript
    }

    public string type;
    public string id;
}

/// <summary>
/// Stores analytics recorded by modules
/// </summary>
public class ResultStorage
{
    /// <summary>
    /// Static, so results persist across scenes until ClearResults or RemoveResult runs.
    /// </summary>
    static List<Result> results = new List<Result>();

    /// <summary>
    /// Does not check ids, so a duplicate id can exist alongside an earlier result.
    /// </summary>
    public static void AddResult(Result result)
    {
        results.Add(result);
    }

    /// <summary>
    /// Replaces the first result with the same id in place. When no result has that id, it appends.
    /// </summary>
    public static void UpdateResult(Result result)
    {
        var currentResult = GetResultById(result.id);
        if (currentResult != null)
        {
            results[results.IndexOf(currentResult)] = result;
        }
        else
        {
            results.Add(result);
        }
    }
    
    public static void RemoveResult(Result result)
    {
        results.Remove(result);
    }

    public static void ClearResults()
    {
        results.Clear();
    }

    /// <summary>
    /// Returns the live list itself, so changes a caller makes alter the stored results.
    /// </summary>
    public static List<Result> GetResults()
    {
        return results;
    }

    public static Result GetResultByType(Result.Type type)
    {
        return results.Find(r => r.type == type.ToString());
    }

    public static Result GetResultById(string id)
    {
        return results.Find(r => r.id == id);
    }
}
