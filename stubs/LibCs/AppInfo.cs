// Stand-in for the maker's VeldaNix.LibCs AppInfo: name of the program and versions of its managed assemblies.
using System.Collections.Generic;
using System.Reflection;

namespace VeldaNix.LibCs
{
    public static class AppInfo
    {
        public class AssemblyInfo
        {
            public string BaseName;
            public string Version;
        }

        public static string Name
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.GetName().Name : "Fuu";
            }
        }

        /// <summary>
        /// The entry assembly first, then (withReferenced) each managed assembly it references that loads.
        /// </summary>
        public static List<AssemblyInfo> GetAssembliesInfo(bool withReferenced)
        {
            List<AssemblyInfo> result = new List<AssemblyInfo>();
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry == null)
                return result;

            result.Add(Describe(entry.GetName()));
            if (withReferenced)
            {
                foreach (AssemblyName name in entry.GetReferencedAssemblies())
                {
                    try
                    {
                        result.Add(Describe(Assembly.Load(name).GetName()));
                    }
                    catch
                    {
                        // Not loadable here: left out of the list.
                    }
                }
            }
            return result;
        }

        private static AssemblyInfo Describe(AssemblyName name)
        {
            AssemblyInfo info = new AssemblyInfo();
            info.BaseName = name.Name;
            info.Version = name.Version != null ? name.Version.ToString() : "";
            return info;
        }
    }
}
