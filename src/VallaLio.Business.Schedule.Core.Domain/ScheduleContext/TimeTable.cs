/*
 * Stored time table entity that EstimateNextExecution reads; a null EndOn means the occurrences
 * never end.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System;

    public class TimeTable
    {
        public int Id { get; set; }

        public int JobId { get; set; }

        public DateTimeOffset StartOn { get; set; }

        public DateTimeOffset? EndOn { get; set; }

        /// <summary>0: once, on StartOn.</summary>
        public int IntervalMinutes { get; set; }
    }
}
