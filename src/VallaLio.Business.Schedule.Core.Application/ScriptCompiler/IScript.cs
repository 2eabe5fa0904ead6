/*
 * Contract for a compiled script that runs without returning a result.
 */
namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public interface IScript
    {
        void Run();
    }
}
