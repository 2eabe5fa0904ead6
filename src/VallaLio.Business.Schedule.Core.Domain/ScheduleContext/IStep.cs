/*
 * Step contract and its plain StepDto: the Order, the Command that names the plug-in by its
 * UniqueCode, and the Params string handed to that plug-in.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    public interface IStep
    {
        int Id { get; set; }

        int Order { get; set; }

        string Command { get; set; }

        string Params { get; set; }
    }

    public class StepDto : IStep
    {
        public int Id { get; set; }

        public int Order { get; set; }

        public string Command { get; set; }

        public string Params { get; set; }
    }
}
