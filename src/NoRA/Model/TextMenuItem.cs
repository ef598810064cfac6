/*
 * Models a tree of named menu entries. Each entry has an optional action, a back link to its
 * parent and an index path giving its position. BuildMenu attaches entries to a parent, so the
 * tree must be built from the root downward. Equality and hashing rest only on the path.
 */
using System;
using System.Collections.Generic;
using Plugin.TextToSpeech.Abstractions;
using Xamarin.Forms;

namespace NoRA.Model
{
    public class TextMenuItem
    {
        private string name;
        private Action<TextMenuItem> command;
        private TextMenuItem parent;
        private List<TextMenuItem> subitems = new List<TextMenuItem>();
        /// <summary>
        /// The root keeps an empty path; BuildMenu gives each child a copy of its parent's path
        /// with its own index appended.
        /// </summary>
        private List<int> path = new List<int>();
        private object tag;

        public TextMenuItem()
            : this("", null, null)
        { }

        public TextMenuItem(string name)
            : this(name, null, null)
        { }


        public TextMenuItem(string name, Action<TextMenuItem> command)
            : this(name, command, null)
        { }

        public TextMenuItem(string name, Action<TextMenuItem> command, object tag)
        {
            this.name = name;
            this.command = command;
            this.tag = tag;
            ShowNumber = true;
        }


        public List<TextMenuItem> Subitems
        {
            get { return subitems; }
            set { subitems = value; }
        }


        public List<int> Path
        {
            get { return path; }
            set { path = value; }
        }


        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public bool ShowNumber { get; set; }


        public Action<TextMenuItem> Command
        {
            get { return command; }
            set { command = value; }
        }


        public TextMenuItem Parent
        {
            get { return parent; }
            set { parent = value; }
        }


        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }


        /// <summary>
        /// Linear search that returns the first direct child with that name. It throws
        /// ArgumentException when no child matches.
        /// </summary>
        public TextMenuItem SubItem(string name)
        {
            foreach (TextMenuItem item in subitems)
            {
                if (item.name == name)
                {
                    return item;
                }
            }
            throw new ArgumentException("Item not found: " + name);
        }


        /// <summary>
        /// Items without a command, such as those from the string overload of BuildMenu, do nothing
        /// here.
        /// </summary>
        public void ExecuteAction()
        {
            if (command != null)
                command(this);
        }


        /// <summary>
        /// Compares only paths, so names, commands and tags don't matter, and same-position items
        /// in different trees are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            TextMenuItem other = obj as TextMenuItem;
            if (null == other)
            {
                return false;
            }
            return PathIsEqual(this.path, other.path);
        }

        /// <summary>
        /// Folds each path index into the hash with unchecked arithmetic, so long paths wrap
        /// instead of throwing. Equal paths always give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            foreach (int index in path)
            {
                hash = unchecked(hash * 31 + index);
            }
            return hash;
        }


        private bool PathIsEqual(List<int> path1, List<int> path2)
        {
            if (path1.Count != path2.Count)
            {
                return false;
            }
            for (int i = 0; i < path1.Count; i++)
            {
                if (path1[i] != path2[i])
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Each item's index is the parent's child count at the moment it is added. Example: a
        /// parent with path [1] and two children gives the next item [1, 2]. The path is copied at
        /// this point, so later changes to the parent's path don't reach its children.
        /// </summary>
        public static void BuildMenu(TextMenuItem parent, params TextMenuItem[] items)
        {
            foreach (TextMenuItem item in items)
            {
                item.path = new List<int>(parent.path);
                item.path.Add(parent.subitems.Count);
                item.parent = parent;
                parent.Subitems.Add(item);
            }
        }


        /// <summary>
        /// The created items have no command or tag and show their number, since they use the
        /// parameterless constructor.
        /// </summary>
        public static void BuildMenu(TextMenuItem parent, params string[] names)
        {
            TextMenuItem[] items = new TextMenuItem[names.Length];
            for (int i = 0; i< names.Length; ++i)
            {
                TextMenuItem item = new TextMenuItem();
                item.name = names[i];
                items[i] = item;
            }
            BuildMenu(parent, items);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
