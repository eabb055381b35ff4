/*
 * Loads assemblies for a custom load context from one base directory. Names starting with
 * "Microsoft.Build" are never looked up there. For any other name it tries "<name>.dll" and then
 * "<name>.exe" in that directory. When neither file exists, Load returns null, so the runtime
 * falls back to its default resolution.
 */
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace JetBrains.ReSharper.Roslyn.Worker.TaskEntryPoint.Core
{
    internal class BaseDirPreferringAssemblyLoadContext : AssemblyLoadContext
    {
        private readonly string myBaseDir;

        public BaseDirPreferringAssemblyLoadContext(string baseDir)
        {
            myBaseDir = baseDir;
        }

        /// <summary>
        /// The version of every name starting with "Microsoft.CodeAnalysis" is overwritten before
        /// any lookup, including names that are found nowhere.
        /// </summary>
        protected override Assembly Load(AssemblyName name)
        {
            if (name.Name.StartsWith("Microsoft.CodeAnalysis"))
            {
                // If we don't set this, we'll FileNotFoundException on Microsoft.CodeAnalysis.resources assemblies
                name.Version = System.Version.Parse("42.42.42.42");
            }

            // MSBuild assemblies are not loaded from the base directory
            if (!name.Name.StartsWith("Microsoft.Build"))
            {
                // The path is built by concatenation, so a base directory "C:\w" and the name
                // "Foo" give "C:\w\Foo.dll".
                var assemblyPath = myBaseDir + Path.DirectorySeparatorChar + name.Name + ".dll";
                if (File.Exists(assemblyPath))
                    return LoadFromAssemblyPath(assemblyPath);

                assemblyPath = myBaseDir + Path.DirectorySeparatorChar + name.Name + ".exe";
                if (File.Exists(assemblyPath))
                    return LoadFromAssemblyPath(assemblyPath);
            }

            return null;
        }
    }
}
