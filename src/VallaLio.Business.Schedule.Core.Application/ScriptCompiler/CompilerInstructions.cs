namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    using System.Reflection;

    /// <summary>
    /// Defines the <see cref="CompilerInstructions" />.
    /// </summary>
    public class CompilerInstructions : ICompilerInstructions
    {
        /// <summary>
        /// Gets or sets the AssemblyLocations.
        /// </summary>
        public IAssemblyReferenceCollector AssemblyLocations { get; set; }

        /// <summary>
        /// Gets or sets the Code.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the ClassName.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Gets or sets the AssemblyName.
        /// </summary>
        public string AssemblyName { get; set; }

        /// <summary>
        /// Gets or sets the AssemblyPath.
        /// </summary>
        public string AssemblyPath { get; set; }
    }
}
