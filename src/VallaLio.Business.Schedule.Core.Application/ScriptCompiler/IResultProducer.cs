/*
 * Contract that a compiled script class fulfils to hand back one result.
 */
namespace VallaLio.Business.Schedule.Service.ScriptCompiler
{
    public interface IResultProducer
    {
        object Run();
    }
}
