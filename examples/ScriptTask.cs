/*
 * Plugs script steps into the scheduler under the code "Script": each run collects references from
 * the assembly that defines IResultProducer and hands the step's Params to RunResultProducer as
 * the source of a class named Script.
 */
namespace VallaLio.Business.Schedule.Examples
{
    using VallaLio.Business.Schedule.Service.ScriptCompiler;
    using VallaLio.Business.Schedule.Service.Task;

    /// <summary>Runs its step's Params: C# code of a class Script implementing IResultProducer.</summary>
    public class ScriptTask : ITaskProcess
    {
        /// <summary>
        /// Static, so every ScriptTask instance and every run shares this one compiler.
        /// </summary>
        private static readonly ICompiler Compiler = new CachedCompiler(new RoslynCompiler());

        public string UniqueCode => "Script";

        public object Run(string parameters, object data)
        {
            var references = new AssemblyReferenceCollector();
            references.CollectMetadataReferences(typeof(IResultProducer).Assembly);
            return Compiler.RunResultProducer(new CompilerInstructions { Code = parameters, ClassName = "Script", AssemblyLocations = references });
        }
    }
}
