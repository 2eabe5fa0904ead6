/*
 * Tests that C# source compiled at run time returns a value, runs a script, is cached, and fails
 * loudly when it is broken. Every test builds its input through one helper.
 */
namespace VallaLio.Business.Schedule.Tests {
  using System;
  using VallaLio.Business.Schedule.Service.ScriptCompiler;
  using Xunit;
  public class ScriptCompilerTests
  {
    static CompilerInstructions Instructions(string code)
    {
      var references = new AssemblyReferenceCollector();
      references.CollectMetadataReferences(typeof(IScript).Assembly);
      // The using prefix lets each snippet name IScript and IResultProducer without qualification,
      // and ClassName "Script" matches the class each snippet declares.
      return new CompilerInstructions { Code = "using VallaLio.Business.Schedule.Service.ScriptCompiler;\n" + code, ClassName = "Script", AssemblyLocations = references };
    }

    [Fact]
    public void RunResultProducer_ReturnsTheScriptsResult() =>
      Assert.Equal(42, new RoslynCompiler().RunResultProducer(Instructions("public class Script : IResultProducer { public object Run() => 42; }")));

    [Fact]
    public void RunScript_RunsTheScript()
    {
      // The script returns nothing, so it records its run in AppDomain data for the assertion to
      // read.
      new RoslynCompiler().RunScript(Instructions("public class Script : IScript { public void Run() => System.AppDomain.CurrentDomain.SetData(\"ran\", true); }"));
      Assert.Equal(true, AppDomain.CurrentDomain.GetData("ran"));
    }

    [Fact]
    public void CachedCompiler_GivesBackTheSameAssemblyForTheSameCode()
    {
      var compiler = new CachedCompiler(new RoslynCompiler());
      CompilerInstructions instructions = Instructions("public class Script { }");
      // Assert.Same checks reference identity, so equal code compiled twice must give back the one
      // cached assembly.
      Assert.Same(compiler.Compile(instructions.Code, instructions.AssemblyLocations, null, null), compiler.Compile(instructions.Code, instructions.AssemblyLocations, null, null));
    }

    [Fact]
    public void CodeThatDoesNotCompile_ThrowsRoslynCompilationException() =>
      Assert.Throws<RoslynCompilationException>(() => new RoslynCompiler().RunScript(Instructions("public class Script {")));
  }
}
