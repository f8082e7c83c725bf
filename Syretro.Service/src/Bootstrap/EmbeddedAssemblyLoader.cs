/*
 * Loads an assembly kept as a manifest resource of the executing assembly and answers resource
 * lookups from it. The static constructor hooks both resolve events, then loads a synthetic name
 * that the assembly handler recognises by prefix and builds from the resource bytes. The loaded
 * assembly is kept for resource lookups, which it answers only on an exact name match.
 * EnsureLoaded exists only to trigger that constructor.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Bootstrap
{
    class EmbeddedAssemblyLoader
    {
        /// <summary>
        /// Loads resource entries from executing assembly. Subscribes to AppDomain.CurrentDomain.AssemblyResolve event
        /// </summary>
        static EmbeddedAssemblyLoader()
        {
            // Both handlers are hooked before the Load below, so a name the runtime cannot find on
            // its own reaches CurrentDomain_AssemblyResolve.
            AppDomain.CurrentDomain.ResourceResolve += CurrentDomain_ResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            var exeAssembly = Assembly.GetExecutingAssembly();
            var name = GetSimpleName(exeAssembly);
            _resourceHolder = Assembly.Load(name);
        }
        public EmbeddedAssemblyLoader() { }
        /// <summary>
        /// Empty method just to force static ctor to get called
        /// </summary>
        internal static void EnsureLoaded() { }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            var exeAssembly = Assembly.GetExecutingAssembly();
            var name = GetSimpleName(exeAssembly);
            // Any requested name starting with this prefix gets the same embedded bytes.
            if (args.Name.StartsWith(name))
            {
                var stream = exeAssembly.GetManifestResourceStream(name);
                var rawAssembly = EmbeddedStreamReader.ReadBytes(97L, stream);
                return Assembly.Load(rawAssembly);
            }
            return null;
        }

        static string GetSimpleName(Assembly assembly)
        {
            var name = assembly.FullName;
            var firstCommaIdx = name.IndexOf(',');
            if (firstCommaIdx >= 0)
                name = name.Substring(0, firstCommaIdx);
            return name + "&";//resource name suffix
        }
        static readonly Assembly _resourceHolder;


        static Assembly CurrentDomain_ResourceResolve(object sender, ResolveEventArgs args)
        {
            if (_resourceHolder != null)
            {
                foreach (var item in _resourceHolder.GetManifestResourceNames())
                {
                    if (item == args.Name)
                        return _resourceHolder;
                }
                return null;
            }
            return _resourceHolder;
        }
    }
}
