using System;
using System.Collections.Generic;

namespace VALMEBEX
{
    /// <summary>
    ///     Klasse, die die (De-)Serializierung von dynamischen Eigenschaften unterstützt
    /// </summary>
    [System.Serializable]
    public abstract class Dynamic : Serializable
    {
        // ------------------------------------------------------------------------------------------
        // Felder
        // ------------------------------------------------------------------------------------------
        private Dictionary<string, object> _DynamicProperties = new Dictionary<string, object>();

        // ------------------------------------------------------------------------------------------
        // Eigenschaften
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Dynamischen Eigenschaften
        /// </summary>
        public Dictionary<string, object> DynamicProperties
        {
            get
            {
                return _DynamicProperties;
            }
            set
            {
                // Assigning null installs a fresh empty dictionary, so DynamicProperties never
                // returns null.
                _DynamicProperties = value ?? new Dictionary<string, object>();
            }
        }

        // ------------------------------------------------------------------------------------------
        // Öffentliche Methoden
        // ------------------------------------------------------------------------------------------
        public object GetDynamicValue(string key)
        {
            object value = null;
            // Returns null both for a missing key and for a key stored with a null value, so the
            // two cases cannot be told apart here. A null key throws ArgumentNullException.
            if (DynamicProperties.TryGetValue(key, out value))
            {
                return value;
            }
            return null;
        }

        public void SetDynamicValue(string key, object value)
        {
            // Adds the key or overwrites an existing value, so a duplicate key never throws.
            DynamicProperties[key] = value;
        }

        /// <summary>
        ///     Gibt den entsprechenden dynamischen Wert frei. Gibt true zurück, wenn der Wert gefunden wurde, ansonsten false.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>Gibt die Information zurück, ob das Entfernen erfolgreich war oder nicht.</returns>
        public bool UnsetDynamicValue(string key)
        {
            // Removing a missing key returns false instead of throwing.
            return DynamicProperties.Remove(key);
        }
    }
}
