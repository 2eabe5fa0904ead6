/*
 * Stored job entity. Its steps and time tables are concrete lists, unlike the interface
 * collections of IJob.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System.Collections.Generic;

    public class Job
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool Active { get; set; }

        public List<Step> Steps { get; set; }

        public List<TimeTable> TimeTables { get; set; }
    }
}
