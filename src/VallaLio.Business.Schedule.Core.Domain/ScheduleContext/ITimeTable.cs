/*
 * Time table contract and its DTO. Executions fall at StartOn plus whole multiples of
 * IntervalMinutes, and none falls after EndOn when EndOn is set. An interval of zero or less gives
 * StartOn only, and nothing once StartOn has passed.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System;

    public interface ITimeTable
    {
        int Id { get; set; }

        int JobId { get; set; }

        IJob Job { get; set; }

        DateTimeOffset StartOn { get; set; }

        DateTimeOffset? EndOn { get; set; }

        int IntervalMinutes { get; set; }
    }

    public class TimeTableDto : ITimeTable
    {
        public int Id { get; set; }

        public int JobId { get; set; }

        public IJob Job { get; set; }

        public DateTimeOffset StartOn { get; set; }

        public DateTimeOffset? EndOn { get; set; }

        public int IntervalMinutes { get; set; }
    }
}
