/*
 * Task contract and its TaskDto: one scheduled execution of a job's time table, as callers see it.
 * StartedOn and FinishedOn both null means the task is waiting; StartedOn set with FinishedOn null
 * means it is running or was stranded by a stopped run. UpdateTask and SetForceNextExecution
 * accept a TaskDto filled in only with Id and the fields they change.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System;

    public interface ITask
    {
        int Id { get; set; }

        int JobId { get; set; }

        IJob Job { get; set; }

        ITimeTable TimeTable { get; set; }

        DateTimeOffset ExecuteOn { get; set; }

        DateTimeOffset? StartedOn { get; set; }

        DateTimeOffset? FinishedOn { get; set; }

        bool Active { get; set; }

        string Note { get; set; }
    }

    public class TaskDto : ITask
    {
        public int Id { get; set; }

        public int JobId { get; set; }

        public IJob Job { get; set; }

        public ITimeTable TimeTable { get; set; }

        public DateTimeOffset ExecuteOn { get; set; }

        public DateTimeOffset? StartedOn { get; set; }

        public DateTimeOffset? FinishedOn { get; set; }

        public bool Active { get; set; }

        public string Note { get; set; }
    }
}
