/*
 * Bundles what one script run needs: the source, the class name to use, the references, and the
 * output assembly's name and path.
 */
namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public interface ICompilerInstructions
    {
        IAssemblyReferenceCollector AssemblyLocations { get; }

        string Code { get; }

        string ClassName { get; }

        string AssemblyName { get; }

        string AssemblyPath { get; }
    }
}
