/*
 * Compiles one C# source string into a library with Roslyn, using the collector's file locations
 * as references. It loads the emitted bytes into the running process and returns that assembly,
 * and when given a path it also writes .dll and .pdb files there.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public class RoslynCompiler : ICompiler
    {
        public Assembly Compile(string code, IAssemblyReferenceCollector referenceCollection, string assemblyName = null, string assemblyPath = null)
        {
            IEnumerable<PortableExecutableReference> references = referenceCollection.ReferenceList.Select(l =>
                MetadataReference.CreateFromFile(l, new MetadataReferenceProperties()));

            // Without a name, one is built from an underscore and a hyphenated GUID, so each such
            // call gets a distinct assembly identity.
            assemblyName = string.IsNullOrEmpty(assemblyName) ? "_" + Guid.NewGuid().ToString("D") : assemblyName;

            CSharpCompilation cSharpCompilation = CSharpCompilation.Create(
                assemblyName,
                new[] { CSharpSyntaxTree.ParseText(code) },
                references,
                this.Options);

            using (var memoryStream = new MemoryStream())
            {
                EmitResult result = cSharpCompilation.Emit(memoryStream);

                if (!string.IsNullOrEmpty(assemblyPath))
                {
                    Directory.CreateDirectory(assemblyPath);
                    // The path and name are joined by plain concatenation, so the path needs a
                    // trailing separator: "out/" with "Job" writes "out/Job.dll".
                    var emitResult = cSharpCompilation.Emit(assemblyPath + assemblyName + ".dll", assemblyPath + assemblyName + ".pdb");
                    if (emitResult.Success == false)
                    {
                        throw new RoslynCompilationException("Assembly could not be created.", result);
                    }
                }

                // Only the in-memory emit decides success here, and its diagnostics go into the
                // exception.
                if (result.Success)
                {
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    return Assembly.Load(memoryStream.ToArray());
                }
                else
                {
                    throw new RoslynCompilationException("Assembly could not be created.", result);
                }
            }
        }

        /// <summary>
        /// ReportDiagnostic.Error treats every warning as an error, so source that only raises
        /// warnings still fails to compile. Release optimization and AnyCpu are fixed for every
        /// compilation.
        /// </summary>
        public CSharpCompilationOptions Options { get; }
            = new CSharpCompilationOptions(
                OutputKind.DynamicallyLinkedLibrary,
                reportSuppressedDiagnostics: true,
                optimizationLevel: OptimizationLevel.Release,
                platform: Platform.AnyCpu,
                generalDiagnosticOption: ReportDiagnostic.Error,
                concurrentBuild: true,
                assemblyIdentityComparer: DesktopAssemblyIdentityComparer.Default);
    }
}
