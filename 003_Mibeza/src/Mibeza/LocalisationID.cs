/*
 * Wraps a single localisation key so it can be serialised as a field.
 */
using System;

namespace Mibeza
{
    [Serializable]
    public class LocalisationID
    {
        public string key;

        public LocalisationID(string _key)
        {
            key = _key;
        }
    }
}
