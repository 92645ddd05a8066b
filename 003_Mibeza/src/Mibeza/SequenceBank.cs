/*
 * Asset that maps string ids to prefabs, looked up by id.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Mibeza
{
    [CreateAssetMenu(fileName = "SequenceBank", menuName = "Mibeza/SequenceBank", order = 1)]
    public class SequenceBank : ScriptableObject
    {
        public List<Sequences> sequences = new List<Sequences>();
        
        [Serializable]
        public class Sequences
        {
            public string id;
            public GameObject prefab;
        }

        /// <summary>
        /// Linear search in list order, so with duplicate ids the first entry wins; a missing id
        /// logs a warning and returns null, which callers must handle.
        /// </summary>
        public GameObject GetSequencePrefabViaID(string id)
        {
            foreach (Sequences seqeunce in sequences)
            {
                if (seqeunce.id == id)
                {
                    return seqeunce.prefab;
                }
            }
            Debug.LogWarning("Could not find sequence " + id + " from sequenceBank.");
            return null;
        }
    }
}
