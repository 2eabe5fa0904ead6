/*
 * Job contract shared with callers, with JobDto as its plain settable implementation.
 * ScheduleMapping copies between these and the Job entity, and ScheduleService.AddJob refuses a
 * job without a name or without steps.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System.Collections.Generic;

    public interface IJob
    {
        int Id { get; set; }

        string Name { get; set; }

        bool Active { get; set; }

        ICollection<IStep> Steps { get; set; }

        ICollection<ITimeTable> TimeTables { get; set; }
    }

    public class JobDto : IJob
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public ICollection<IStep> Steps { get; set; }

        public ICollection<ITimeTable> TimeTables { get; set; }
    }
}
