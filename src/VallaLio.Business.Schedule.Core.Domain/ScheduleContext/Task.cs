/*
 * Holds JobId and TimeTableId beside the objects they key; ScheduleMapping uses TimeTableId to
 * pick the time table DTO. StartedOn set with FinishedOn null marks a run in progress.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System;

    /// <summary>The next execution of one time table.</summary>
    public class Task
    {
        public int Id { get; set; }

        public int JobId { get; set; }

        public Job Job { get; set; }

        public int TimeTableId { get; set; }

        public TimeTable TimeTable { get; set; }

        public DateTimeOffset ExecuteOn { get; set; }

        public DateTimeOffset? StartedOn { get; set; }

        public DateTimeOffset? FinishedOn { get; set; }

        public bool Active { get; set; }

        public string Note { get; set; }
    }
}
