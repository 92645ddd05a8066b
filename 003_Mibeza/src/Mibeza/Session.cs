/*
 * Tracks one learner's run through a scenario: identity and device fields, start and completion
 * times, checkpoints passed, a free-form string state dictionary and journal counters, and it
 * round-trips through JSON with Newtonsoft. PassCheckpoint appends checkpoint entries in order and
 * can mark the previous one complete; Complete closes the last one and freezes Duration.
 * PercentageComplete sums completed entries, and UpdatePassedCheckpoints refreshes their stored
 * percentages from a scenario first, so the total follows the scenario's current values.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza
{
    /// <summary>
    /// Key-value pair with public fields, consumed as arrays by SetStateFromKeyValuePairs.
    /// </summary>
    [Serializable]
    public struct SerializableKeyValuePair
    {
        public string key;
        public string value;

        public SerializableKeyValuePair(string key, string value)
        {
            this.key = key;
            this.value = value;
        }
    }
    
    /// <summary>
    /// One entry per checkpoint passed; complete stays false until the next checkpoint or Complete
    /// closes it, and timePassed copies secondsPlayed at the moment it was added.
    /// </summary>
    [Serializable]
    public class CheckpointStatus
    {
        public string id;
        public float modulePercentage;
        public bool complete;
        public float timePassed;
        public PercentageType percentageType = new PercentageType();
    }

    [Serializable]
    public class Session
    {
        public const int CURRENT_VERSION = 2;
        
        /// <summary>
        /// Private setters mean only PassCheckpoint and SetCurrentCheckpoint change these two ids.
        /// </summary>
        public string LastPassedCheckpoint { get; private set;  }
        
        public string CurrentCheckpointID { get; private set; }
        
        public string ID;
        public string scenarioID;
        public string unitID;
        public string assignmentID;
        public string userID;
        public bool started;
        public bool completed;
        public string classLearnerID;
        public string deviceID;
        public string buildVersion;
        public string platform;
        public string locale;
        public DateTime startDateTime;
        public DateTime completeDateTime;
        /// <summary>
        /// Seconds from start to completion once completed, otherwise to the current local time, so
        /// it keeps growing while the session runs; e.g. started at 10:00:00 and read at 10:02:30
        /// gives 150.
        /// </summary>
        public float Duration
        {
            get
            {
                if (completed)
                {
                    return (float)completeDateTime.Subtract(startDateTime).TotalSeconds;                    
                }
                else
                {
                    DateTime now = DateTime.Now;
                    return (float)now.Subtract(startDateTime).TotalSeconds;
                }
            }
        }

        public float secondsPlayed;
        public string avatarUsed;
        public string segmentationGroup;

        public List<CheckpointStatus> passedCheckpoints;
        
        public int resumes;
        
        [FormerlySerializedAs("journalSections")] public List<JournalSection> receivedJournalSections;
        public int generatedJournalsSectionsCount;
        public int generatedJournalsCount;

        /// <summary>
        /// Any id reads as Complete in debugMode; otherwise the first entry with the id decides
        /// between Passed and Complete, and an id never passed is NotPassed.
        /// </summary>
        public CheckpointProgressState GetCheckpointProgressState(string id)
        {
            if (ConfigManager.GetBool("debugMode", false))
            {
                return CheckpointProgressState.Complete;
            }
            for (int i = 0; i < passedCheckpoints.Count; i++)
            {
                var status = passedCheckpoints[i];
                if (status.id == id)
                {
                    if (!status.complete)
                    {
                        return CheckpointProgressState.Passed;
                    }
                    else
                    {
                        return CheckpointProgressState.Complete;
                    }
                }
            }

            return CheckpointProgressState.NotPassed;
        }

        public void PassCheckpoint(string id, float percentage, bool completeLastCheckpoint, PercentageType percentageType)
        {
            LastPassedCheckpoint = id;
            CurrentCheckpointID = id;
            // A repeat id still updates both ids above but returns before adding an entry or
            // completing the previous one, so each id appears once.
            if (passedCheckpoints.FindIndex(item => item.id == id) >= 0)
            {
                return;            
            }

            // Example: passing A and then B with this flag set leaves A complete and B passed but
            // not complete.
            if (completeLastCheckpoint)
            {
                CompleteLastCheckpoint();
            }
            
            passedCheckpoints.Add(new CheckpointStatus()
            {
                id = id,
                modulePercentage = percentage,
                complete = false,
                timePassed = secondsPlayed,
                percentageType = percentageType
            });
        }

        /// <summary>
        /// Marks the most recently added entry; does nothing on an empty list.
        /// </summary>
        public void CompleteLastCheckpoint()
        {
            if (passedCheckpoints.Count > 0)
            {
                passedCheckpoints[passedCheckpoints.Count-1].complete = true;
            }
        }
        
        public void Complete()
        {
            CompleteLastCheckpoint();
            // Setting completed freezes Duration at completeDateTime.
            completed = true;
            completeDateTime = DateTime.Now;
        }

        public void SetCurrentCheckpoint(string checkpointID)
        {
            CurrentCheckpointID = checkpointID;
        }

        #region Serialization

        public static string ToJson(Session session)
        {
            return JsonConvert.SerializeObject(session);
        }

        /// <summary>
        /// Throws ArgumentNullException when the incoming reference is null; otherwise the
        /// reference is replaced by a new deserialized Session rather than filled in place.
        /// </summary>
        public static void FromJson(string json, [NotNull] ref Session session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            session = JsonConvert.DeserializeObject<Session>(json);
        }
        #endregion
        
        #region Session State

        public Dictionary<string, string> state = new Dictionary<string, string>();

        /// <summary>
        /// Missing keys give null rather than throwing.
        /// </summary>
        public string GetState(string key)
        {
            return state.ContainsKey(key) ? state[key] : null;
        }

        /// <summary>
        /// Pairs are applied in order, so a later duplicate key overwrites an earlier one.
        /// </summary>
        public void SetStateFromKeyValuePairs(SerializableKeyValuePair[] pairs)
        {
            foreach (var state in pairs)
            {
                SetState(state.key, state.value);
            }
        }
        
        public void SetState(string key, string value)
        {
            state[key] = value;
        }

        public void DeleteState(string key)
        {
            state.Remove(key);
        }

        /// <summary>
        /// Swaps in a new dictionary, so one obtained earlier from GetStates keeps its old entries.
        /// </summary>
        public void ClearAllState()
        {
            state = new Dictionary<string, string>();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it change the session's
        /// state.
        /// </summary>
        public Dictionary<string, string> GetStates()
        {
            return state;
        }
        
        /// <summary>
        /// One key=value line per entry, each ending in a newline.
        /// </summary>
        public string GetStateDebugOutput()
        {
            var builder = new System.Text.StringBuilder();
            foreach (var state in state)
            {
                builder.Append(state.Key);
                builder.Append("=");
                builder.Append(state.Value);
                builder.Append("\n");
            }

            return builder.ToString();
        }

        #endregion

        public int version = 1;

        /// <summary>
        /// Creates the lists so FindIndex, Add and the loops over passedCheckpoints work on a new
        /// session.
        /// </summary>
        public Session()
        {
            passedCheckpoints = new List<CheckpointStatus>();
            receivedJournalSections = new List<JournalSection>();
            generatedJournalsCount = 0;
            generatedJournalsSectionsCount = 0;
        }

        /// <summary>
        /// GetCheckpointProgressState here produces only the first three values.
        /// </summary>
        public enum CheckpointProgressState
        {
            NotPassed,
            Passed,
            Complete,
            Disabled,
            Current
        }

        /// <summary>
        /// Only complete checkpoints count. Relative entries add up and other entries raise the
        /// total to at least their value. Example: relative 20 and 30, then one other at 40, give
        /// 50; in the reverse order, 40 plus 20 plus 30 gives 90.
        /// </summary>
        public float PercentageComplete()
        {
            float percentage = 0;
            
            if (passedCheckpoints == null)
            {
                return 0;
            }

            foreach (var checkpoint in passedCheckpoints)
            {
                if (checkpoint.complete)
                {
                    if (checkpoint.percentageType == PercentageType.Relative)
                    {
                        percentage += checkpoint.modulePercentage;
                    }
                    else
                    {
                        if (checkpoint.modulePercentage > percentage)
                        {
                            percentage = checkpoint.modulePercentage;
                        }
                    }
                }
            }

            return percentage;
        }

        /// <summary>
        /// Copies percentageType and modulePercentage from the scenario's checkpoint node with the
        /// same id onto each stored entry; entries with no matching node keep their old values, and
        /// completion flags and timePassed are untouched.
        /// </summary>
        public void UpdatePassedCheckpoints(Scenario scenario)
        {
            var checkpointNodes = scenario.GetOrderedCheckpointNodes(false);

            for (int i = 0; i < passedCheckpoints.Count; i++)
            {
                var checkpoint = passedCheckpoints[i];
                var node = checkpointNodes.Find(n => n.id == checkpoint.id);

                if (node == null)
                {
                    continue;
                }

                checkpoint.percentageType = node.percentageType;
                checkpoint.modulePercentage = node.modulePercentage;
            }
        }
    }
}
