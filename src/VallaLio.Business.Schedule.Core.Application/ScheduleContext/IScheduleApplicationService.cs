/*
 * Contract that the host and the tests use to drive scheduling. It covers adding, disabling and
 * reactivating jobs, finding due or stranded tasks, logging a task's start, its step results and
 * its end as events, and moving a task to its next execution. RunSchedule takes a failure
 * callback, a thread count and a sleep time in seconds.
 */
namespace VallaLio.Business.Schedule.Service.ScheduleContext {
  using System;
  using System.Collections.Generic;
  using VallaLio.Business.Schedule.Domain.ScheduleContext;
  public interface IScheduleApplicationService
  {
    IJob AddJob(IJob job);
    ICollection<ITask> GetExecutableTasks();
    ICollection<ITask> GetValidTasksStartedNotFinished();
    ICollection<ITask> GetInvalidTasksStartedNotFinished();
    ITask GetNextExecutableTasks();
    ITask TaskExecuted(int taskId);
    ITask StepExecuted(int stepId, int taskId);
    ITask DeactivateTask(int taskId, string note);
    ITask CancelateTask(int taskId, string note);
    ITask TaskStarted(int taskId);
    ITask StepFailed(int stepId, int taskId, string data);
    /// <summary>
    /// Uses the given date as it is; only the Id of the task argument is needed.
    /// </summary>
    ITask SetForceNextExecution(ITask task, DateTimeOffset nextExecution, bool serviceCrashed = false);
    ITask SetNextExecution(ITask task, bool serviceCrashed = false);
    void AddTaskEvent(int taskId, int? stepId, string eventTypeCode, string data = null);
    IStep GetStep(int stepId);
    IJob GetJob(int jobId);
    IJob DisableJob(int jobId);
    IJob ReactivateJob(IJob jobDto);
    DateTimeOffset? EstimateNextExecution(DateTimeOffset fromDate, ITimeTable prog);
    ITask UpdateTask(ITask task);
    void RunSchedule(Action<string, Exception> failNotification, int totalThreads, int sleepThreadSeconds);
    void CreateTaskEvent(ITask task, IStep step, string eventTypeCode, string data = null);
  }
}
