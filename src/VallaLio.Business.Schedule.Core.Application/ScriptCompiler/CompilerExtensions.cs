/*
 * Helpers that compile the code described by an instructions object, create an instance of the
 * named class from the result, and can then run it as a script or a result producer.
 */
using System;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public static class CompilerExtensions
    {
        public static object CompileAndCreateObject(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            var compiledAssembly = compiler.Compile(instructions.Code, instructions.AssemblyLocations, instructions.AssemblyName, instructions.AssemblyPath);
            // ClassName must be the full type name. If the assembly lacks that type, GetType
            // yields null and CreateInstance throws. The constructor is chosen by matching the
            // given arguments.
            return Activator.CreateInstance(compiledAssembly.GetType(instructions.ClassName), constructorParameters);
        }

        public static T CompileAndCreateObject<T>(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            // Throws InvalidCastException if the created class does not implement T.
            return (T)compiler.CompileAndCreateObject(instructions, constructorParameters);
        }

        public static object RunResultProducer(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            var resultProducer = compiler.CompileAndCreateObject<IResultProducer>(instructions, constructorParameters);
            return resultProducer.Run();
        }

        public static void RunScript(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            var script = compiler.CompileAndCreateObject<IScript>(instructions, constructorParameters);
            script.Run();
        }
    }
}
