/*
 * Converts between stored entities and the DTOs that callers see. MapToDto copies a job with its
 * steps and time tables and points each time table DTO back at the new job DTO. A task gets a job
 * DTO of its own, and its TimeTable is picked from that DTO by TimeTableId. MapToNewDomainEntity
 * builds fresh entities from DTOs without copying Id or JobId, which AddJob and the store fill in.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System.Collections.Generic;
    using System.Linq;

    public static class ScheduleMapping
    {
        public static IJob MapToDto(this Job job)
        {
            if (job == null)
            {
                return null;
            }
            var dto = new JobDto { Id = job.Id, Name = job.Name, Active = job.Active, Steps = job.Steps.Select(MapToDto).ToList() };
            dto.TimeTables = job.TimeTables.Select(t => (ITimeTable)new TimeTableDto
            {
                Id = t.Id, JobId = t.JobId, Job = dto, StartOn = t.StartOn, EndOn = t.EndOn, IntervalMinutes = t.IntervalMinutes,
            }).ToList();
            return dto;
        }

        public static IStep MapToDto(this Step step) =>
            step == null ? null : new StepDto { Id = step.Id, Order = step.Order, Command = step.Command, Params = step.Params };

        /// <summary>The task's TimeTable is the one in its job's DTO.</summary>
        public static ITask MapToDto(this Task task)
        {
            if (task == null)
            {
                return null;
            }
            // The job is mapped afresh for each task, so two tasks of one job get separate job
            // DTOs. A task without a Job gets a null Job and a null TimeTable.
            IJob job = task.Job.MapToDto();
            return new TaskDto
            {
                Id = task.Id, JobId = task.JobId, Job = job, TimeTable = job?.TimeTables.FirstOrDefault(t => t.Id == task.TimeTableId),
                ExecuteOn = task.ExecuteOn, StartedOn = task.StartedOn, FinishedOn = task.FinishedOn, Active = task.Active, Note = task.Note,
            };
        }

        public static Job MapToNewDomainEntity(this IJob job) => new Job
        {
            Name = job.Name,
            Steps = job.Steps?.Select(MapToNewDomainEntity).ToList() ?? new List<Step>(),
            TimeTables = job.TimeTables?.Select(MapToNewDomainEntity).ToList() ?? new List<TimeTable>(),
        };

        public static Step MapToNewDomainEntity(this IStep step) =>
            new Step { Order = step.Order, Command = step.Command, Params = step.Params };

        public static TimeTable MapToNewDomainEntity(this ITimeTable timeTable) =>
            new TimeTable { StartOn = timeTable.StartOn, EndOn = timeTable.EndOn, IntervalMinutes = timeTable.IntervalMinutes };
    }
}
