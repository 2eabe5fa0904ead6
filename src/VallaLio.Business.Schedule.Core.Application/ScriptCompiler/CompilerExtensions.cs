using System;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public static class CompilerExtensions
    {
        public static object CompileAndCreateObject(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            var compiledType = compiler.Compile(instructions.Code, instructions.AssemblyLocations, instructions.AssemblyName, instructions.AssemblyPath);
            return Activator.CreateInstance(compiledType.GetType(instructions.ClassName), constructorParameters);
        }

        public static T CompileAndCreateObject<T>(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            var myCreatedObject = compiler.CompileAndCreateObject(instructions, constructorParameters);
            return (T)myCreatedObject;
        }

        public static object RunResultProducer(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            var myCreatedObject = compiler.CompileAndCreateObject<IResultProducer>(instructions, constructorParameters);
            return myCreatedObject.Run();
        }

        public static void RunScript(this ICompiler compiler, ICompilerInstructions instructions, params object[] constructorParameters)
        {
            var script = compiler.CompileAndCreateObject<IScript>(instructions, constructorParameters);
            script.Run();
        }
    }
}
