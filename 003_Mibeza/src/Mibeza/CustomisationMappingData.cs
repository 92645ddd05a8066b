/*
 * A ScriptableObject asset that pairs one customisation instance with a list of remaps. Each remap
 * names a variable of that customisation, a default value and a list of value-to-value
 * substitutions. The variable names come from reflection over the runtime type of the stored
 * customisation, so the public members of a derived type appear as choices. Each remap keeps a
 * back-reference to this asset so that it can read those names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mibeza
{
    /// <summary>
    /// Maps the values of a customisation's variables to other values.
    /// </summary>
    [CreateAssetMenu(fileName = "CustomisationMappingData", menuName = "ScriptableObjects/CustomisationMappingData")]
    public class CustomisationMappingData : ScriptableObject, IIdentifiable
    {
        [SerializeField]
        private string id = "";

        /// <summary>
        /// SerializeReference keeps the derived customisation type through serialisation, so the
        /// reflection in GetVariableNames sees the derived members and not only the base ones.
        /// </summary>
        [SerializeField]
        [SerializeReference]
        [FormerlySerializedAs("Customisation")]
        private CustomisationFlat customisationFlat;

        public List<CustomisationRemap> customisationRemaps = new List<CustomisationRemap>();

        public string ID => id;

        /// <summary>
        /// Replaces every null entry, and every entry with no Parent, with a fresh empty remap
        /// owned by this asset. An entry that lacks only its Parent also loses its variable name,
        /// default and remap list.
        /// </summary>
        private void InitializeRemaps()
        {
            for (int i = 0; i < customisationRemaps.Count; i++)
            {
                if (customisationRemaps[i] == null || customisationRemaps[i].Parent == null)
                {
                    customisationRemaps[i] = new CustomisationRemap(this);
                }
            }
        }

        /// <summary>
        /// Yields the public instance fields first, then the public instance properties, of the
        /// customisation's runtime type. Inherited public members such as id and title are
        /// included. Yields nothing when no customisation is set.
        /// </summary>
        public IEnumerable<string> GetVariableNames()
        {
            if (customisationFlat == null)
            {
                yield break;
            }

            Type customisationType = customisationFlat.GetType();

            foreach (FieldInfo field in customisationType.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                yield return field.Name;
            }

            foreach (PropertyInfo property in customisationType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                yield return property.Name;
            }
        }

        [Serializable]
        public class CustomisationRemap
        {
            /// <summary>
            /// Back-reference to the owning asset, used to list the variable names this remap can
            /// target.
            /// </summary>
            public CustomisationMappingData Parent;
            public string variableName;
            [Tooltip("This value will be used if no remaps are found.")]
            public string defaultValue;
            public List<Remap> remap = new List<Remap>();

            public CustomisationRemap(CustomisationMappingData parent)
            {
                Parent = parent;
            }

            private IEnumerable<string> GetParentVariableNames()
            {
                if (Parent == null)
                {
                    // Without a parent there are no names to offer, so an empty list is returned.
                    return new List<string>();
                }

                return Parent.GetVariableNames();
            }
        }

        [Serializable]
        public class Remap
        {
            public string value;
            public string remapValue;
        }
    }
}
