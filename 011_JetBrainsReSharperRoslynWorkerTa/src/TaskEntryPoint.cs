/*
 * Runs an MSBuild task that starts the worker executable inside a separate load context based in
 * this assembly's own directory. Execute loads the worker exe and finds its program type by
 * reflection. It hands the worker a delegate that loads further assemblies through that same
 * context, then calls the worker's static Main with the task's string properties. MSBuild sets
 * these properties before calling Execute.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Build.Framework;

namespace JetBrains.ReSharper.Roslyn.Worker.TaskEntryPoint.Core
{
    public class TaskEntryPoint : ITask
    {
        public string LoggerPath { get; set; }
        public string PortValue { get; set; }
        public string ParentPid { get; set; }
        public string MsBuildPath { get; set; }

        public bool Execute()
        {
            // EscapedCodeBase is an escaped URI, and Uri.LocalPath turns it back into a
            // file-system path; its directory becomes the load context's base.
            var loadContextAssemblyDirPath =
                Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase, UriKind.Absolute).LocalPath);

            var loadContext = new BaseDirPreferringAssemblyLoadContext(loadContextAssemblyDirPath);
            var workerAssemblyPath =
                loadContextAssemblyDirPath + Path.DirectorySeparatorChar + "JetBrains.ReSharper.Roslyn.Worker.exe";
            var assembly = loadContext.LoadFromAssemblyPath(workerAssemblyPath);
            var type = assembly.GetType("JetBrains.ReSharper.Roslyn.Worker.RoslynWorkerProgram");

            // This must be set before Main is invoked, so that assemblies the worker loads by path
            // during Main resolve through this context.
            var field = type.GetField("LoadFromHandler", BindingFlags.Static | BindingFlags.Public);
            field.SetValue(null, new Func<string, Assembly>(s => loadContext.LoadFromAssemblyPath(s)));

            var result = type.GetMethod("Main", BindingFlags.Public | BindingFlags.Static, null,
                new[] {typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool)},
                new ParameterModifier[0]).Invoke(null,
                new object[] {LoggerPath, MsBuildPath, PortValue, ParentPid, false});

            // Main's boxed return value is unboxed to int, so the task reports success only for an
            // exit code of 0.
            return (int) result == 0;
        }

        public IBuildEngine BuildEngine { get; set; }
        public ITaskHost HostObject { get; set; }
    }
}
