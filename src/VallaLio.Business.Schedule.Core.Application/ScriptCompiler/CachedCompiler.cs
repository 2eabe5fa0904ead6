/*
 * Wraps another compiler and keeps each compiled assembly in memory, keyed by the source text plus
 * the reference locations, so a repeat request reuses the earlier assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public class CachedCompiler : ICompiler
    {
        private readonly ICompiler compiler;
        private readonly ConcurrentDictionary<string, Assembly> cache = new ConcurrentDictionary<string, Assembly>();

        public CachedCompiler(ICompiler compiler)
        {
            this.compiler = compiler ?? throw new ArgumentNullException(nameof(compiler));
        }

        public Assembly Compile(string code, IAssemblyReferenceCollector referenceCollection, string assemblyName, string assemblyPath)
        {
            string[] assemblyLocationArray = referenceCollection.ReferenceList.ToArray();
            string cacheKey = this.GetCacheKey(code, assemblyLocationArray);
            // The name and path are not part of the key, so a later call with the same code and
            // references returns the first assembly whatever name or path it asks for.
            return this.cache.GetOrAdd(cacheKey, key => compiler.Compile(code, referenceCollection, assemblyName, assemblyPath));
        }

        private string GetCacheKey(string code, string[] assemblyLocations)
        {
            // For example, code "x" with references ["a.dll","b.dll"] gives the key
            // "x|a.dll|b.dll", so the order of the references changes the key.
            return code + "|" + string.Join("|", assemblyLocations);
        }
    }
}
