/*
 * Finds and caches `ITaskProcess` implementations by their unique code, discovering them by
 * scanning every DLL in the application's base directory. On a cache miss it first inspects each
 * DLL in the reflection-only context to pick out assemblies that export a concrete `ITaskProcess`
 * type. It then loads only those assemblies normally and creates one instance per matching type.
 * All lookups and rebuilds share one static list, guarded by `ThisLock`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VallaLio.Business.Schedule.Service.Task
{
    internal static class TaskProcessFactory
    {
        private static readonly object ThisLock = new object();
        private static List<ITaskProcess> taskInstances = null;

        public static ITaskProcess GetInstance(string code)
        {
            ITaskProcess result = GetTask(code);
            // A code that matches no discovered task reaches here as null, after a full rescan has
            // already happened.
            if (result == null)
            {
                throw new Exception("Unable to return a task instance: " + code);
            }
            return result;
        }

        private static ITaskProcess GetTask(string code)
        {
            lock (ThisLock)
            {
                ITaskProcess taskProcess = taskInstances?.FirstOrDefault(task => task.UniqueCode.Equals(code, StringComparison.InvariantCultureIgnoreCase));
                if (taskProcess != null)
                {
                    return taskProcess;
                }

                // Every miss discards the cached list and rescans the directory, creating fresh
                // instances of all tasks, so an unknown code costs a full scan on each call.
                taskInstances = new List<ITaskProcess>();
                Type taskProcessType = typeof(ITaskProcess);
                string path = AppDomain.CurrentDomain.BaseDirectory;
                List<string> taskProcessDLLPaths = new List<string>();
                string[] fileNames = Directory.GetFiles(path, "*.dll");
                foreach (string fileName in fileNames)
                {
                    try
                    {
                        Assembly assembly = Assembly.ReflectionOnlyLoadFrom(fileName);
                        foreach (AssemblyName name in assembly.GetReferencedAssemblies())
                        {
                            try
                            {
                                Assembly.ReflectionOnlyLoad(name.FullName);
                            }
                            catch
                            {
                                // Falls back to a DLL with the reference's simple name in the same
                                // folder; if that load also throws, the outer catch skips the
                                // whole file.
                                Assembly.ReflectionOnlyLoadFrom(Path.Combine(Path.GetDirectoryName(fileName), name.Name + ".dll"));
                            }
                        }

                        // Reflection-only types live in a separate context, so the interface is
                        // matched by full name rather than by `IsAssignableFrom`.
                        if (assembly.GetExportedTypes().Any(t => !t.IsAbstract && !t.IsInterface && t.GetInterface(taskProcessType.FullName) != null))
                        {
                            taskProcessDLLPaths.Add(fileName);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                foreach (string dllPath in taskProcessDLLPaths)
                {
                    try
                    {
                        Assembly assembly = Assembly.LoadFrom(dllPath);
                        IEnumerable<Type> types = assembly.GetExportedTypes()
                            .Where(t => !t.IsAbstract && !t.IsInterface && taskProcessType.IsAssignableFrom(t));
                        foreach (Type type in types)
                        {
                            // This needs a public parameterless constructor; if one type fails,
                            // the rest of that assembly is skipped, but instances already added
                            // stay.
                            taskInstances.Add((ITaskProcess)Activator.CreateInstance(type));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return taskInstances?.FirstOrDefault(task => task.UniqueCode.Equals(code, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
