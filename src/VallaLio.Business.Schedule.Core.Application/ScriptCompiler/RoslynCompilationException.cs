/*
 * Exception raised when Roslyn emit fails, carrying the emit result so callers can read its
 * diagnostics.
 */
using System;
using Microsoft.CodeAnalysis.Emit;

namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public class RoslynCompilationException : Exception
    {
        public RoslynCompilationException(string message, EmitResult result) : base(message)
        {
            this.Result = result;
        }

        public EmitResult Result { get; private set; }
    }
}
