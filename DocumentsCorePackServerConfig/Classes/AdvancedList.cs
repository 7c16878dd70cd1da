using System;
using System.Collections.Generic;

namespace DocumentsCorePackServerConfig.Classes
{
    /// <summary>
    /// List class inherited from the System.Collections.Generic.List<T1>. Records changes with HasChanged.
    /// </summary>
    public class AdvancedList<T1> : List<T1>
    {
        /// <summary>
        /// Set only by this class's Add, AddRange, Clear and Remove. They hide rather than
        /// override, so calls through a List&lt;T1&gt; reference, the indexer or Insert leave it
        /// unset.
        /// </summary>
        private bool hasChanged = false;

        public AdvancedList()
            : base()
        {
        }

        /// <summary>
        /// Adds only new values
        /// </summary>
        public new void Add(T1 value)
        {
            // Duplicates are ignored and do not mark the list changed.
            if (base.Contains(value))
                return;
            this.hasChanged = true;

            base.Add(value);
        }

        /// <summary>
        /// Adds and sets HasChanged
        /// </summary>
        public new void AddRange(System.Collections.Generic.IEnumerable<T1> collection)
        {
            // Marks changed even for an empty collection and, unlike Add, lets duplicates in.
            this.hasChanged = true;

            base.AddRange(collection);
        }
        /// <summary>
        /// Clears and sets HasChanged
        /// </summary>
        public new void Clear()
        {
            // Marks changed even if the list was already empty.
            hasChanged = true;
            base.Clear();
        }

        /// <summary>
        /// Removes a value if it is contained.
        /// </summary>
        public new void Remove(T1 value)
        {
            if (!base.Contains(value))
                return;

            hasChanged = true;
            base.Remove(value);
        }

        /// <summary>
        /// True if the list was changed.
        /// </summary>
        public bool HasChanged { get { return this.hasChanged; } }

        /// <summary>
        /// Set to false
        /// </summary>
        internal void SetUnchanged()
        {
            this.hasChanged = false;
        }
    }
}
