// Stand-in for the Microsoft.SharePoint object model (see SPSite.cs). This file: permissions, kept in ".spsecurity"
// files of "principal=Role;Role" lines; an object without its own file inherits its parent folder's.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPSecurableObject
    {
        /// <summary>The folder or file on disk.</summary>
        internal string Path;

        internal SPSecurableObject(string path)
        {
            Path = path;
        }

        internal string SecurityFile
        {
            get { return SPStore.Sidecar(Path, "spsecurity"); }
        }

        /// <summary>The nearest ".spsecurity" from this object up to the root.</summary>
        internal string SecuritySource
        {
            get
            {
                string root = SPStore.Root;
                string file = SecurityFile;
                string dir = System.IO.Path.GetDirectoryName(Path);
                while (!File.Exists(file) && dir.Length >= root.Length)
                {
                    file = System.IO.Path.Combine(dir, ".spsecurity");
                    dir = System.IO.Path.GetDirectoryName(dir);
                }
                return file;
            }
        }

        public SPRoleAssignmentCollection RoleAssignments
        {
            get { return new SPRoleAssignmentCollection(this); }
        }

        /// <summary>Gives the object its own assignments, a copy of the inherited ones or none; no-op when it has them.</summary>
        public void BreakRoleInheritance(bool copyRoleAssignments)
        {
            if (!File.Exists(SecurityFile))
            {
                File.WriteAllLines(SecurityFile, copyRoleAssignments ? SPStore.ReadLines(SecuritySource).ToArray() : new string[0]);
            }
        }

        public void ResetRoleInheritance()
        {
            File.Delete(SecurityFile);
        }
    }

    public class SPRoleAssignmentCollection
    {
        private SPSecurableObject owner;
        private List<SPRoleAssignment> assignments = new List<SPRoleAssignment>();

        internal SPRoleAssignmentCollection(SPSecurableObject owner)
        {
            this.owner = owner;
            List<string> logins = SPStore.ReadLines(Path.Combine(SPStore.Root, ".spusers"));
            foreach (string line in SPStore.ReadLines(owner.SecuritySource))
            {
                string[] parts = line.Split('=');
                // a user's ID as SPUserCollection gives it, a group's 0
                SPRoleAssignment assignment = new SPRoleAssignment(new SPPrincipal(parts[0]) { ID = logins.IndexOf(parts[0]) + 1 });
                foreach (string role in parts[1].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    assignment.RoleDefinitionBindings.Add(new SPRoleDefinitionCollection()[role]);
                }
                assignment.Collection = this;
                assignments.Add(assignment);
            }
        }

        public int Count
        {
            get { return assignments.Count; }
        }

        public SPRoleAssignment this[int index]
        {
            get { return assignments[index]; }
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            SPRoleAssignment assignment = assignments.Find(delegate(SPRoleAssignment a) { return a.Member.Name == principal.Name; });
            if (assignment == null)
            {
                throw new ArgumentException(principal.Name + " has no role assignment here.");
            }
            return assignment;
        }

        /// <summary>Adds the assignment, or its bindings to the principal's assignment.</summary>
        public void Add(SPRoleAssignment roleAssignment)
        {
            if (roleAssignment.RoleDefinitionBindings.Count == 0)
            {
                throw new SPException("A role assignment must have at least one role definition binding.");
            }
            SPRoleAssignment existing = assignments.Find(delegate(SPRoleAssignment a) { return a.Member.Name == roleAssignment.Member.Name; });
            if (existing == null)
            {
                roleAssignment.Collection = this;
                assignments.Add(roleAssignment);
            }
            else
            {
                foreach (SPRoleDefinition definition in roleAssignment.RoleDefinitionBindings)
                {
                    existing.RoleDefinitionBindings.Add(definition);
                }
            }
            Save();
        }

        public void Remove(int index)
        {
            assignments.RemoveAt(index);
            Save();
        }

        /// <summary>Removes the principal's assignment; nothing happens when it has none.</summary>
        public void Remove(SPPrincipal principal)
        {
            assignments.RemoveAll(delegate(SPRoleAssignment a) { return a.Member.Name == principal.Name; });
            Save();
        }

        /// <summary>Writes the assignments that still have bindings.</summary>
        internal void Save()
        {
            if (!File.Exists(owner.SecurityFile))
            {
                throw new SPException("This operation is not allowed on an object that inherits permissions.");
            }
            List<string> lines = new List<string>();
            foreach (SPRoleAssignment assignment in assignments)
            {
                List<string> roles = new List<string>();
                foreach (SPRoleDefinition definition in assignment.RoleDefinitionBindings)
                {
                    roles.Add(definition.Name);
                }
                if (roles.Count > 0)
                {
                    lines.Add(assignment.Member.Name + "=" + string.Join(";", roles.ToArray()));
                }
            }
            File.WriteAllLines(owner.SecurityFile, lines.ToArray());
        }
    }

    public class SPRoleAssignment
    {
        internal SPRoleAssignmentCollection Collection;

        public SPRoleAssignment(SPPrincipal principal)
        {
            Member = principal;
            RoleDefinitionBindings = new SPRoleDefinitionBindingCollection();
        }

        public SPPrincipal Member { get; private set; }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; private set; }

        /// <summary>Stores changed bindings of an assignment taken from a collection; one left without any is removed.</summary>
        public void Update()
        {
            if (Collection == null)
            {
                throw new SPException("The role assignment does not belong to an object.");
            }
            Collection.Save();
        }
    }

    public class SPRoleDefinitionBindingCollection : IEnumerable
    {
        private List<SPRoleDefinition> definitions = new List<SPRoleDefinition>();

        public int Count
        {
            get { return definitions.Count; }
        }

        public void Add(SPRoleDefinition roleDefinition)
        {
            if (roleDefinition.Name == null)
            {
                throw new SPException("The role definition is not one of this web.");
            }
            Remove(roleDefinition);
            definitions.Add(roleDefinition);
        }

        public void Remove(SPRoleDefinition roleDefinition)
        {
            definitions.RemoveAll(delegate(SPRoleDefinition d) { return d.Name == roleDefinition.Name; });
        }

        public IEnumerator GetEnumerator()
        {
            return definitions.GetEnumerator();
        }
    }

    /// <summary>
    /// This stub has only four of SharePoint's role types. The real SPRoleType also has None and
    /// Guest, among others.
    /// </summary>
    public enum SPRoleType
    {
        Reader,
        Contributor,
        WebDesigner,
        Administrator
    }

    public class SPRoleDefinition
    {
        public SPRoleDefinition()
        {
        }

        internal SPRoleDefinition(string name, SPRoleType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }

        internal SPRoleType Type;
    }

    /// <summary>The four permission levels, the same in every web.</summary>
    public class SPRoleDefinitionCollection
    {
        private static readonly SPRoleDefinition[] definitions = new SPRoleDefinition[]
        {
            new SPRoleDefinition("Full Control", SPRoleType.Administrator),
            new SPRoleDefinition("Design", SPRoleType.WebDesigner),
            new SPRoleDefinition("Contribute", SPRoleType.Contributor),
            new SPRoleDefinition("Read", SPRoleType.Reader)
        };

        public SPRoleDefinition this[string name]
        {
            get
            {
                SPRoleDefinition definition = Array.Find(definitions, delegate(SPRoleDefinition d) { return d.Name == name; });
                if (definition == null)
                {
                    throw new SPException("Permission level " + name + " cannot be found.");
                }
                return definition;
            }
        }

        public SPRoleDefinition GetByType(SPRoleType roleType)
        {
            return Array.Find(definitions, delegate(SPRoleDefinition d) { return d.Type == roleType; });
        }
    }

    public class SPPrincipal
    {
        internal SPPrincipal(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public int ID { get; internal set; }
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(string login, int id) : base(login)
        {
            ID = id;
        }
    }

    public class SPGroup : SPPrincipal
    {
        internal SPGroup(string name) : base(name)
        {
        }
    }

    public class SPUserCollection : IEnumerable
    {
        private List<SPUser> users = new List<SPUser>();

        internal SPUserCollection()
        {
            List<string> logins = SPStore.ReadLines(Path.Combine(SPStore.Root, ".spusers"));
            for (int i = 0; i < logins.Count; i++)
            {
                users.Add(new SPUser(logins[i], i + 1));
            }
        }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = users.Find(delegate(SPUser u) { return string.Equals(u.Name, loginName, StringComparison.OrdinalIgnoreCase); });
                if (user == null)
                {
                    throw new SPException("User cannot be found: " + loginName);
                }
                return user;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return users.GetEnumerator();
        }
    }

    public class SPGroupCollection : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            List<SPGroup> groups = new List<SPGroup>();
            foreach (string name in SPStore.ReadLines(Path.Combine(SPStore.Root, ".spgroups")))
            {
                groups.Add(new SPGroup(name));
            }
            return groups.GetEnumerator();
        }
    }
}
