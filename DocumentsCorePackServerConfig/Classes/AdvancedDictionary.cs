/*
 * Tracks edits to a Dictionary: adding, removing or clearing through these methods sets
 * HasChanged, and SetUnchanged clears it again.
 */
namespace DocumentsCorePackServerConfig.Classes
{
    using System.Collections.Generic;

    public class AdvancedDictionary<T1, T2> : Dictionary<T1, T2>
    {
        private bool hasChanged;

        public void Add(T1 TKey, T2 TValue)
        {
            this.Add(TKey, TValue, false);
        }

        public void Add(T1 TKey, T2 TValue, bool overrideValue)
        {
            // An existing key is skipped without throwing unless overrideValue is true.
            if (base.ContainsKey(TKey) && !overrideValue)
            {
                return;
            }
            this.hasChanged = true;
            // Replacement removes first, so the flag is set even if the value is equal.
            if (overrideValue)
            {
                base.Remove(TKey);
            }
            base.Add(TKey, TValue);
        }

        public void AddRange(AdvancedDictionary<T1, T2> dict)
        {
            foreach (KeyValuePair<T1, T2> pair in dict)
            {
                // Set even for pairs skipped as duplicates; an empty source leaves it unset.
                this.hasChanged = true;
                this.Add(pair.Key, pair.Value);
            }
        }

        public new void Clear()
        {
            this.hasChanged = true;
            base.Clear();
        }

        public new void Remove(T1 TKey)
        {
            // A missing key changes nothing, flag included.
            if (!base.ContainsKey(TKey))
            {
                return;
            }
            this.hasChanged = true;
            base.Remove(TKey);
        }

        public bool HasChanged
        {
            get
            {
                return this.hasChanged;
            }
        }

        internal void SetUnchanged()
        {
            this.hasChanged = false;
        }
    }
}
