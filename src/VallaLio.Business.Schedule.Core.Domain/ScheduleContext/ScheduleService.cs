/*
 * Domain rules for jobs and their tasks over an IDataContext. AddJob stores a job with its steps
 * and time tables, plus one task for each time table that still has an execution ahead. A task is
 * due when it and its job are active, it is not started and ExecuteOn has passed. TaskStarted sets
 * StartedOn, steps are logged as TaskEvent rows, and TaskExecuted sets FinishedOn.
 * SetNextExecution or CancelateTask then clears both, moves ExecuteOn to the next occurrence and
 * deactivates the task when none is left. Each method that changes data calls SaveChanges before
 * it returns.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using VallaLio.Seed.NLayer.Data;

    public class ScheduleService
    {
        private readonly IDataContext context;

        public ScheduleService(IDataContext context)
        {
            this.context = context;
        }

        /// <exception cref="ScheduleServiceException"/>
        public Job AddJob(IJob jobDto)
        {
            // A null Steps is refused too, because the lifted comparison of null with 0 is false.
            // A job with no time tables is accepted and simply gets no task.
            if (string.IsNullOrEmpty(jobDto.Name) || !(jobDto.Steps?.Count > 0))
            {
                throw new ScheduleServiceException("A job needs a name and at least one step.");
            }
            Job job = jobDto.MapToNewDomainEntity();
            // A new job always starts active, whatever the DTO says.
            job.Active = true;
            this.context.Add(job);
            // Children copy job.Id only after the job is added, and each task copies the table's
            // Id only after the table is added, so these adds must keep this order.
            foreach (Step step in job.Steps)
            {
                step.JobId = job.Id;
                this.context.Add(step);
            }
            foreach (TimeTable timeTable in job.TimeTables)
            {
                timeTable.JobId = job.Id;
                this.context.Add(timeTable);
                // The estimate is taken from now. With StartOn 90 minutes ago and a 60-minute
                // interval, the first task is due in 30 minutes. A table with nothing ahead gets
                // no task.
                DateTimeOffset? next = this.EstimateNextExecution(DateTimeOffset.Now, timeTable);
                if (next != null)
                {
                    this.context.Add(new Task { JobId = job.Id, Job = job, TimeTableId = timeTable.Id, TimeTable = timeTable, ExecuteOn = next.Value, Active = true });
                }
            }
            this.context.SaveChanges();
            return job;
        }

        /// <summary>The first StartOn + k * IntervalMinutes not before fromDate and not after EndOn.</summary>
        public DateTimeOffset? EstimateNextExecution(DateTimeOffset fromDate, TimeTable timeTable)
        {
            DateTimeOffset next = timeTable.StartOn;
            // A StartOn that is later than or equal to fromDate is the answer itself, whatever the
            // interval.
            if (next < fromDate)
            {
                // Only reached once StartOn has passed: an interval of 0 or less has no later
                // occurrence.
                if (timeTable.IntervalMinutes <= 0)
                {
                    return null;
                }
                long interval = TimeSpan.FromMinutes(timeTable.IntervalMinutes).Ticks;
                // Rounds the gap up to whole intervals. With StartOn 00:00, interval 10 and
                // fromDate 00:11, the gap is 11 minutes, (11 + 10 - 1) / 10 = 2 intervals, giving
                // 00:20. From 00:20 the result is also exactly 2 intervals, so 00:20 is kept.
                next = next.AddTicks((((fromDate - next).Ticks + interval - 1) / interval) * interval);
            }
            // A null EndOn makes the comparison false, so there is no end. The 00:20 occurrence
            // against an EndOn of 00:15 gives null.
            return next > timeTable.EndOn ? null : next;
        }

        /// <summary>
        /// Due tasks, earliest first. A disabled job or a started task keeps the task out until the
        /// job is reactivated or the task is moved on.
        /// </summary>
        public List<Task> GetExecutableTasks() => this.context.Set<Task>()
            .Where(t => t.Active && t.Job.Active && t.StartedOn == null && t.ExecuteOn <= DateTimeOffset.Now)
            .OrderBy(t => t.ExecuteOn).ToList();

        /// <summary>
        /// The earliest due task, or null when none is due.
        /// </summary>
        public Task GetNextExecutableTasks() => this.GetExecutableTasks().FirstOrDefault();

        /// <summary>
        /// Started, unfinished tasks, split by whether both the task and its job are active.
        /// Program.Start moves the valid ones on and cancels the rest.
        /// </summary>
        public List<Task> GetValidTasksStartedNotFinished() => this.StartedNotFinished(true);

        public List<Task> GetInvalidTasksStartedNotFinished() => this.StartedNotFinished(false);

        /// <exception cref="ScheduleServiceException"/>
        public Task TaskStarted(int taskId)
        {
            Task task = this.GetTask(taskId);
            // A second TaskStarted without a move in between throws, as the tests check.
            if (!task.Active || task.StartedOn != null)
            {
                throw new ScheduleServiceException($"Task {taskId} is inactive or already started.");
            }
            task.StartedOn = DateTimeOffset.Now;
            // Clears an older finish, so the new run counts as started and not finished.
            task.FinishedOn = null;
            return this.AddTaskEvent(task, null, nameof(this.TaskStarted));
        }

        /// <summary>
        /// These only log an event; the task itself is not changed.
        /// </summary>
        public Task StepExecuted(int stepId, int taskId) => this.AddTaskEvent(this.GetTask(taskId), stepId, nameof(this.StepExecuted));

        public Task StepFailed(int stepId, int taskId, string data) => this.AddTaskEvent(this.GetTask(taskId), stepId, nameof(this.StepFailed), data);

        public Task TaskExecuted(int taskId)
        {
            Task task = this.GetTask(taskId);
            // StartedOn stays set, so the task is not due again until SetNextExecution or
            // CancelateTask clears it.
            task.FinishedOn = DateTimeOffset.Now;
            return this.AddTaskEvent(task, null, nameof(this.TaskExecuted));
        }

        public Task DeactivateTask(int taskId, string note)
        {
            Task task = this.GetTask(taskId);
            // An inactive task leaves the due list and, if it was started, moves to the invalid
            // started list.
            task.Active = false;
            task.Note = note;
            return this.AddTaskEvent(task, null, nameof(this.DeactivateTask));
        }

        /// <summary>Drops the current execution, as SetNextExecution does.</summary>
        public Task CancelateTask(int taskId, string note)
        {
            Task task = this.GetTask(taskId);
            task.Note = note;
            // Always returns the task, even when no occurrence is left and MoveTask makes it
            // inactive. An inactive task stays inactive, because MoveTask can only clear Active.
            this.MoveTask(task, this.EstimateNextExecution(DateTimeOffset.Now, task.TimeTable), false);
            return this.AddTaskEvent(task, null, nameof(this.CancelateTask));
        }

        public Task SetNextExecution(ITask taskDto, bool serviceCrashed = false)
        {
            Task task = this.GetTask(taskDto.Id);
            // Only the DTO's Id is read; the stored task and its time table decide the next date.
            return this.MoveTask(task, this.EstimateNextExecution(DateTimeOffset.Now, task.TimeTable), serviceCrashed);
        }

        /// <summary>
        /// A past date makes the task due at once.
        /// </summary>
        public Task SetForceNextExecution(ITask taskDto, DateTimeOffset nextExecution, bool serviceCrashed = false) =>
            this.MoveTask(this.GetTask(taskDto.Id), nextExecution, serviceCrashed);

        public void AddTaskEvent(int taskId, int? stepId, string eventTypeCode, string data = null) =>
            this.AddTaskEvent(this.GetTask(taskId), stepId, eventTypeCode, data);

        /// <summary>
        /// Looks the task up again by Id, so a task that is not in the store throws even when it is
        /// passed in as an object.
        /// </summary>
        public void NewTaskEvent(ITask task, IStep step, string eventTypeCode, string data = null) =>
            this.AddTaskEvent(task.Id, step?.Id, eventTypeCode, data);

        /// <summary>
        /// Copies only ExecuteOn, Active and Note; StartedOn, FinishedOn and the time table stay as
        /// stored.
        /// </summary>
        public Task UpdateTask(ITask taskDto)
        {
            Task task = this.GetTask(taskDto.Id);
            task.ExecuteOn = taskDto.ExecuteOn;
            task.Active = taskDto.Active;
            task.Note = taskDto.Note;
            this.context.SaveChanges();
            return task;
        }

        /// <exception cref="ScheduleServiceException"/>
        public Step GetStep(int stepId) => Found(this.context.Set<Step>().FirstOrDefault(s => s.Id == stepId), stepId);

        /// <exception cref="ScheduleServiceException"/>
        public Job GetJob(int jobId) => Found(this.context.Set<Job>().FirstOrDefault(j => j.Id == jobId), jobId);

        public Job DisableJob(int jobId) => this.SetJobActive(jobId, false);

        public Job ReactivateJob(IJob jobDto) => this.SetJobActive(jobDto.Id, true);

        /// <summary>
        /// Tasks keep their own Active flag; a disabled job hides them only through the job checks
        /// in the queries.
        /// </summary>
        private Job SetJobActive(int jobId, bool active)
        {
            Job job = this.GetJob(jobId);
            job.Active = active;
            this.context.SaveChanges();
            return job;
        }

        private Task GetTask(int taskId) => Found(this.context.Set<Task>().FirstOrDefault(t => t.Id == taskId), taskId);

        /// <summary>
        /// Turns a missing row into a ScheduleServiceException that names the type and Id, for
        /// example "Job 99 not found."
        /// </summary>
        private static T Found<T>(T entity, int id) where T : class => entity ?? throw new ScheduleServiceException($"{typeof(T).Name} {id} not found.");

        private List<Task> StartedNotFinished(bool valid) => this.context.Set<Task>()
            .Where(t => t.StartedOn != null && t.FinishedOn == null && (t.Active && t.Job.Active) == valid).ToList();

        /// <summary>Moves the task to its next execution; without one it goes inactive and null is returned.</summary>
        private Task MoveTask(Task task, DateTimeOffset? nextExecution, bool serviceCrashed)
        {
            // The crash event is saved before the move, so it is recorded even when no next
            // execution exists.
            if (serviceCrashed)
            {
                this.AddTaskEvent(task, null, "ServiceCrashed");
            }
            task.StartedOn = null;
            task.FinishedOn = null;
            // The &= can only clear Active: a task with no next execution goes inactive, and an
            // inactive task is never reactivated here.
            task.Active &= nextExecution != null;
            // Without a next execution, the old ExecuteOn is kept.
            task.ExecuteOn = nextExecution ?? task.ExecuteOn;
            this.context.SaveChanges();
            return nextExecution == null ? null : task;
        }

        private Task AddTaskEvent(Task task, int? stepId, string eventTypeCode, string data = null)
        {
            // Each call stores one event and saves it at once.
            this.context.Add(new TaskEvent { TaskId = task.Id, StepId = stepId, EventTypeCode = eventTypeCode, Data = data, Date = DateTimeOffset.Now });
            this.context.SaveChanges();
            return task;
        }
    }
}
