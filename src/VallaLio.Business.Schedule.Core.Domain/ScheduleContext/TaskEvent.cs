/*
 * Log row for a task: its event code, the step when there is one, optional data, and when it was
 * logged.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System;

    public class TaskEvent
    {
        public int Id { get; set; }

        public int TaskId { get; set; }

        public int? StepId { get; set; }

        public string EventTypeCode { get; set; }

        public string Data { get; set; }

        public DateTimeOffset Date { get; set; }
    }
}
