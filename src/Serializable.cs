/*
 * Base for objects that cache a serialized string form and track whether they have changed since
 * it was taken.
 */
using System;

namespace VALMEBEX
{
    /// <summary>
    ///     Abstrakte Klasse zum (De-)Serialisieren
    /// </summary>
    [System.Serializable]
    public abstract class Serializable
    {
        private string _Serialized;

        // ------------------------------------------------------------------------------------------
        // Eigenschaften
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Ist die Instanz bereits verändert?
        /// </summary>
        protected internal bool IsDirty { get; set; }

        /// <summary>
        /// Becomes true only through the Serialized setter; nothing here resets it to false.
        /// </summary>
        internal bool IsSerialized { get; set; }

        /// <summary>
        ///     Serialisierte Version des Objektes
        /// </summary>
        internal string Serialized
        {
            get
            {
                return _Serialized;
            }
            set
            {
                // Storing a form, even null, marks the instance serialized and clean; code that
                // changes the object must set IsDirty itself, as nothing here does.
                _Serialized = value;
                IsSerialized = true;
                IsDirty = false;
            }
        }

        // ------------------------------------------------------------------------------------------
        // Konstruktor
        // ------------------------------------------------------------------------------------------
        /// <summary>
        ///     Konstruktor
        /// </summary>
        protected Serializable()
        {
            // A new instance counts as neither serialized nor dirty until a subclass or the
            // Serialized setter changes that.
            this.IsSerialized = false;
            this.IsDirty = false;
        }
    }
}
