using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Fidelity.Components
{
    /// <summary>
    /// Finds the public concrete types of the .exe and .dll files of a folder that derive, at any
    /// depth, from a type of the given name.
    /// </summary>
    public class AssemblyLoader : Component
    {
        public string Path { get; set; }
        public string BaseClass { get; set; }

        public IEnumerable<Type> Types
        {
            get
            {
                List<Type> types = new List<Type>();
                foreach (string file in Directory.GetFiles(Path, "*.exe").Concat(Directory.GetFiles(Path, "*.dll")))
                {
                    Type[] found;
                    try
                    {
                        found = Assembly.LoadFrom(file).GetExportedTypes();
                    }
                    catch (Exception)
                    {
                        continue; // not an assembly, or one that does not load here
                    }
                    types.AddRange(found.Where(t => t.IsClass && !t.IsAbstract && DerivesFrom(t)));
                }
                return types;
            }
        }

        private bool DerivesFrom(Type type)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType)
                if (t.Name == BaseClass)
                    return true;
            return false;
        }

        public object CreateInstance(Type type)
        {
            return Activator.CreateInstance(type);
        }
    }
}
