/*
 * Collects references for compiling a script, starting from a given assembly, and exposes them as
 * a string list.
 */
using System.Collections.Generic;
using System.Reflection;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public interface IAssemblyReferenceCollector
    {
        List<string> ReferenceList { get; }

        void CollectMetadataReferences(Assembly assembly);
    }
}
