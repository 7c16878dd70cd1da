/*
 * Holds an entity name with an ordered list of subfolder names. A static helper looks up a setting
 * by entity name in a list of settings, and Clone gives a copy with its own list.
 */
using System;
using System.Collections.Generic;

namespace DocumentsCorePackServerConfig.Classes
{
    public class EntitySubfolderSetting : ICloneable
    {
        private string entityName;
        private List<string> subfolderList;

        public string EntityName { get { return this.entityName; } set { this.entityName = value; } }
        public List<string> SubfolderList { get { return this.subfolderList; } set { this.subfolderList = value; } }

        public EntitySubfolderSetting()
        {
            this.entityName = string.Empty;
            this.subfolderList = new List<string>();
        }

        public EntitySubfolderSetting(string entityName) : this()
        {
            this.entityName = entityName;
        }

        /// <summary>
        /// The given list is kept as the same reference, so later changes through either reference
        /// affect both.
        /// </summary>
        public EntitySubfolderSetting(string entityName, List<string> subfolders) : this (entityName)
        {
            this.subfolderList = subfolders;
        }

        /// <summary>
        /// For example, "account" with subfolders "A" and "B" gives "account {Subfolders: A / B}",
        /// and with no subfolders it gives "account {Subfolders: }".
        /// </summary>
        public override string ToString()
        {
            string subs = " {Subfolders: ";
            foreach (string sub in subfolderList)
                subs += sub + " / ";
            // Cuts the trailing " / " separator, which exists only if at least one subfolder was
            // appended.
            if (subfolderList.Count > 0)
                subs = subs.Substring(0, subs.Length - 3);
            subs += "}";
            return this.entityName + subs;
        }

        /// <summary>
        /// Linear scan returning the first setting whose name matches exactly and case-sensitively,
        /// or null when none matches or the list is empty.
        /// </summary>
        public static EntitySubfolderSetting FindByEntityName(string name, List<EntitySubfolderSetting> settings)
        {
            foreach (EntitySubfolderSetting setting in settings)
            {
                if (setting.EntityName == name)
                    return setting;
            }
            return null;
        }

        /* ICloneable */

        public object Clone()
        {
            // The clone gets a new list, so adding to or removing from its subfolders leaves the
            // original untouched.
            EntitySubfolderSetting clone = new EntitySubfolderSetting(this.entityName);
            foreach (string sub in subfolderList)
                clone.subfolderList.Add((string)sub.Clone());
            return clone;
        }
    }
}
