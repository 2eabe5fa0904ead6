/*
 * Compiles C# source with the collected references into an assembly of the given name and path.
 */
using System.Reflection;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public interface ICompiler
    {
        Assembly Compile(string code, IAssemblyReferenceCollector referenceCollection, string assemblyName, string assemblyPath);
    }
}
