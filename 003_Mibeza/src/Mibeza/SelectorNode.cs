/*
 * Picks one key per visit from a filtered selection set and writes it to a session state, cycling
 * through the set in either fixed or shuffled order. The filter is a comma-separated tag list that
 * comes from a mustache expression. When its resolved value changes, or no order exists yet, the
 * set is rebuilt and the cursor goes back to the start. Otherwise each visit continues from where
 * the last one stopped and wraps at the end.
 */
using UnityEngine;
using XNode;
using Mibeza.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;

namespace Mibeza
{
    [CreateNodeMenu("Flow/Selector")]
    [Node.NodeTint("#436953")]
    public class SelectorNode : StepNode
    {
        enum SelectionType { Random, Sequential }

        [SerializeField] private SelectionSet filterSet;
        [SerializeField] SelectionType selectionType;
        [SerializeField] private string filterBy;
        [FormerlySerializedAs("setVar")]
        [SerializeField, Tooltip("This is the key of the state that this node will set")]
        private string key;

        List<string> set;
        int[] orderedIndices;
        int nextIndex;
        string currentFilter;

        [Input]
        public Empty reentry;

        /// <summary>
        /// Evaluated on every entry, so a change in the state behind filterBy forces a rebuild even
        /// partway through a cycle.
        /// </summary>
        private bool RequiresInitialisation => orderedIndices == null || orderedIndices.Length == 0 || StateManagement.GetStateString(filterBy) != currentFilter;

        void InitFilteredSet()
        {
            // On these early returns the set is left as it was, so a first visit with no session
            // has nothing to select from.
            if (!Application.isPlaying || Singleton<ScenarioManager>.Instance?.currentSession == null)
            {
                Debug.LogError("Not in play mode or session is missing");
                return;
            }

            if (filterSet == null)
            {
                Debug.LogError("No selection set passed");
                return;
            }

            currentFilter = StateManagement.GetStateString(filterBy);

            if (!string.IsNullOrEmpty(filterBy))
            {
                // For example, a resolved filter "a,b" gives tags {"a","b"}. Spaces are kept, so
                // "a, b" yields " b".
                string[] tags = currentFilter.Split(',');
                set = filterSet.GetFiltered(tags);
            }
            else
            {
                set = filterSet.GetFiltered();
            }

            OrderSet();
            nextIndex = 0;
        }

        void OrderSet()
        {
            orderedIndices = new int[set.Count];

            for (int i = 0; i < set.Count; i++)
            {
                orderedIndices[i] = i;
            }

            if (selectionType == SelectionType.Random)
            {
                // Shuffles by sorting on a random key per element. This happens only at rebuild,
                // so a random cycle repeats the same order until the next rebuild.
                orderedIndices = orderedIndices.OrderBy(x => Random.value).ToArray();
            }
        }

        string GetNextFromSelection()
        {
            string toReturn = set[orderedIndices[nextIndex]];

            // Wraps modulo the length; for example, with 3 entries the cursor goes 0, 1, 2, 0.
            nextIndex = (nextIndex + 1) % orderedIndices.Length;

            return toReturn;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            if (RequiresInitialisation) InitFilteredSet();
            if (orderedIndices == null || orderedIndices.Length == 0)
            {
                Debug.LogError("Selection set is empty or was not built");
                OnExit();
                return;
            }
            Singleton<ScenarioManager>.Instance.currentSession.SetState(key, GetNextFromSelection());

            OnExit();
        }
    }
}
