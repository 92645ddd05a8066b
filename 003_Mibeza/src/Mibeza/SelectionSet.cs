/*
 * Holds keyed, tagged entries and returns the keys whose tags overlap a given tag list, or every
 * key when no list is passed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    [CreateAssetMenu(fileName = "New Set", menuName = "Mibeza/Filter Set")]
    public class SelectionSet : ScriptableObject
    {
        public List<TaggedValues> values;

        /// <summary>
        /// Keeps asset order and adds each key at most once: the added flag breaks both loops. For
        /// example, tags {"x","y"} against an entry tagged {"y","x"} add that entry once. An empty
        /// tags array matches nothing.
        /// </summary>
        public List<string> GetFiltered(string[] tags = null)
        {
            List<string> filteredList = new();

            for (int i = 0; i < values.Count; i++)
            {
                if (tags == null) // if no tags passed, spit out entire set.
                {
                    filteredList.Add(values[i].key);
                }
                else
                {
                    bool added = false;
                    foreach (var selectionTag in values[i].tags)
                    {
                        foreach (var tag in tags)
                        {
                            if (tag == selectionTag)
                            {
                                filteredList.Add(values[i].key);
                                added = true;
                                break;
                            }
                        }
                        if (added) { break; }
                    }
                }
            }

            return filteredList;
        }
    }
}
