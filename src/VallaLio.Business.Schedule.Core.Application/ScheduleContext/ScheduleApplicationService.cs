/*
 * Exposes scheduling operations by creating a new ScheduleService over ScheduleCtx for each call
 * and mapping its domain results to DTOs. RunSchedule starts totalThreads parallel workers. Each
 * worker resolves its own service from a fresh DI scope, claims the next executable task under a
 * static lock, and runs that job's steps in order, passing each step's output to the next. It then
 * records the step and task outcomes and schedules the next run. A shared busy-worker counter
 * keeps idle workers polling while any worker is still processing, and all logging is serialized
 * through one static lock.
 */
namespace VallaLio.Business.Schedule.Service.ScheduleContext {
  using VallaLio.Seed.Dependency;
  using VallaLio.Seed.Logging;
  using VallaLio.Seed.Helper;
  using VallaLio.Seed.NLayer.Data;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;
  using VallaLio.Business.Schedule.Domain.ScheduleContext;
  using VallaLio.Business.Schedule.Service.Task;
  public class ScheduleApplicationService : IScheduleApplicationService
  {
    /// <summary>
    /// Guards threadsWorking, which IncThreads and DecThreads change from several workers at once.
    /// </summary>
    readonly object threadsWorkingLock = new();
    #region --- constructors ---
    #endregion
    #region --- props ---
    /// <summary>
    /// Each wrapper method passes this context to a newly created ScheduleService, so no service
    /// instance is kept between calls.
    /// </summary>
    public IDataContext ScheduleCtx { get; set; }
    #endregion

    /// <exception cref="ScheduleServiceException"/>
    public IJob AddJob(IJob job) => new ScheduleService(ScheduleCtx).AddJob(job).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ICollection<ITask> GetExecutableTasks() => new ScheduleService(ScheduleCtx).GetExecutableTasks().Select(t => t.MapToDto()).ToList();

    /// <exception cref="ScheduleServiceException"/>
    public ICollection<ITask> GetValidTasksStartedNotFinished() => new ScheduleService(ScheduleCtx).GetValidTasksStartedNotFinished().Select(t => t.MapToDto()).ToList();

    public ICollection<ITask> GetInvalidTasksStartedNotFinished() => new ScheduleService(ScheduleCtx).GetInvalidTasksStartedNotFinished().Select(t => t.MapToDto()).ToList();

    /// <exception cref="ScheduleServiceException"/>
    public ITask GetNextExecutableTasks() => new ScheduleService(ScheduleCtx).GetNextExecutableTasks()?.MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ITask TaskExecuted(int taskId) => new ScheduleService(ScheduleCtx).TaskExecuted(taskId).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ITask StepExecuted(int stepId, int taskId) => new ScheduleService(ScheduleCtx).StepExecuted(stepId, taskId).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ITask DeactivateTask(int taskId, string note) => new ScheduleService(ScheduleCtx).DeactivateTask(taskId, note).MapToDto();

    public ITask CancelateTask(int taskId, string note) => new ScheduleService(ScheduleCtx).CancelateTask(taskId, note).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ITask TaskStarted(int taskId) => new ScheduleService(ScheduleCtx).TaskStarted(taskId).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ITask StepFailed(int stepId, int taskId, string data) => new ScheduleService(ScheduleCtx).StepFailed(stepId, taskId, data).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ITask SetForceNextExecution(ITask task, DateTimeOffset nextExecution, bool serviceCrashed = false) => new ScheduleService(ScheduleCtx).SetForceNextExecution(task, nextExecution, serviceCrashed).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public ITask SetNextExecution(ITask task, bool serviceCrashed = false) => new ScheduleService(ScheduleCtx).SetNextExecution(task, serviceCrashed).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public void AddTaskEvent(int taskId, int? stepId, string eventTypeCode, string data = null) => new ScheduleService(ScheduleCtx).AddTaskEvent(taskId, stepId, eventTypeCode, data);

    /// <exception cref="ScheduleServiceException"/>
    public IStep GetStep(int stepId) => new ScheduleService(ScheduleCtx).GetStep(stepId).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public IJob GetJob(int jobId) => new ScheduleService(ScheduleCtx).GetJob(jobId).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public IJob DisableJob(int jobId) => new ScheduleService(ScheduleCtx).DisableJob(jobId).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public IJob ReactivateJob(IJob jobDto) => new ScheduleService(ScheduleCtx).ReactivateJob(jobDto).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public DateTimeOffset? EstimateNextExecution(DateTimeOffset fromDate, ITimeTable prog) => new ScheduleService(ScheduleCtx).EstimateNextExecution(fromDate, prog.MapToNewDomainEntity());

    /// <exception cref="ScheduleServiceException"/>
    public ITask UpdateTask(ITask task) => new ScheduleService(ScheduleCtx).UpdateTask(task).MapToDto();

    /// <exception cref="ScheduleServiceException"/>
    public void RunSchedule(Action<string, Exception> failNotification, int totalThreads, int sleepThreadSeconds)
    {
      NotificateInfo("Start Schedule.DoRunSchedule");
      NotificateInfo($"SleepThreadSeconds: {sleepThreadSeconds}");
      NotificateInfo($"Threads: {totalThreads}");
      // Resets the counter before workers start so a value left from an earlier run cannot keep
      // workers looping.
      threadsWorking = 0;
      // Parallel.For blocks until every worker leaves its loop, so RunSchedule returns only when
      // all workers have finished.
      Parallel.For(0, totalThreads, (i) =>
      {
        // Each worker works through a service resolved from its own scope rather than through this
        // instance's ScheduleCtx.
        using var scope = DiContainerFactory.RootContainer.BeginScope();
        var local = scope.Resolve<IScheduleApplicationService>();
        bool first = true;
        // The first pass always runs; after that a worker keeps polling only while some worker is
        // busy. For example, with three workers and no tasks, each sleeps once, sees zero and
        // exits.
        while (first || threadsWorking > 0)
        {
          first = false;
          var t = GetNextExecutableTasksAndStart(local);
          // A task with a null TimeTable or a JobId of zero or less is treated as no work.
          if (t?.TimeTable?.JobId > 0)
          {
            // Incrementing before processing keeps the other workers polling; the finally below
            // decrements even if an exception escapes.
            IncThreads();
            try
            {
              // Keeps claiming and running tasks until none is returned.
              while (t != null && t.TimeTable?.JobId > 0)
              {
                LogProcess mainProcess = NotificateBeginProcess($"TASK-PROCESS JT[{t.JobId}-{t.Id}]");
                try
                {
                  // Id breaks ties in Order, so steps with Order 1 and ids 7 and 3 run as 3 and
                  // then 7.
                  List<IStep> steps = t.TimeTable.Job.Steps.OrderBy(s => s.Order).ThenBy(s => s.Id).ToList();
                  // Carries each step's result into the next step; it starts as null for the first
                  // step of every task.
                  object data = null;
                  foreach (IStep step in steps)
                  {
                    local.AddTaskEvent(t.Id, step.Id, "InStepExecution");
                    ITaskProcess taskProcess = null;
                    try
                    {
                      // The step's Command is used as the named registration key, and a resolution
                      // failure is swallowed and handled as a null process.
                      taskProcess = scope.Resolve<ITaskProcess>(step.Command);
                    }
                    catch
                    {
                      // ignored
                    }
                    // Records the failure, notifies, and throws so that the remaining steps are
                    // skipped. The catch below swallows the exception, so TaskExecuted is not
                    // called but SetNextExecution still runs.
                    if (taskProcess == null)
                    {
                      Exception exCreate = new Exception($"Could not create step command: [{step.Command}], on JTS[{t.JobId}-{t.Id}-{step.Id}].");
                      local.StepFailed(step.Id, t.Id, exCreate.AsText());
                      NotificateException($"JTS[{t.JobId}-{t.Id}-{step.Id}] failed on create.", exCreate, failNotification);
                      throw exCreate;
                    }
                    var processStep = NotificateBeginProcess($"STEP-PROCESS JTS[{t.JobId}-{t.Id}-{step.Id}]");
                    try
                    {
                      try
                      {
                        // The process receives the step's params and the previous step's output.
                        data = taskProcess.Run(step.Params, data);
                      }
                      catch (Exception ex)
                      {
                        // The failure is recorded and reported before the rethrow, which aborts
                        // the remaining steps of this task.
                        local.StepFailed(step.Id, t.Id, ex.AsText());
                        NotificateException($"Task execution fail on {DateTimeOffset.Now}.\nJTS[{t.JobId}-{t.Id}-{step.Id}]\nJob: {t.Job.Name}\nStep Command: {step.Command}\n", ex, failNotification);
                        throw;
                      }
                    }
                    finally
                    {
                      // Closes the step's log process whether Run succeeded or failed.
                      LoggEndProcess(processStep);
                    }
                    // Reached only when Run returned normally.
                    local.StepExecuted(step.Id, t.Id);
                  }
                  // Reached only when every step succeeded.
                  local.TaskExecuted(t.Id);
                }
                catch (Exception)
                {
                }
                finally
                {
                  LoggEndProcess(mainProcess);
                }
                // Runs after both success and failure because the catch above swallows step
                // errors. If this call throws, the drain loop ends, DecThreads runs, and the
                // exception leaves Parallel.For.
                ITask nextExecution = local.SetNextExecution(t);
                if (nextExecution != null)
                {
                  NotificateInfo($"Next execution JT[{t.JobId}/{t.Id}] : {nextExecution.ExecuteOn}");
                }
                t = GetNextExecutableTasksAndStart(local);
              }
            }
            finally
            {
              DecThreads();
            }
          }
          // Sleeps after every pass, including after draining tasks; the value is converted from
          // seconds to milliseconds.
          Thread.Sleep(sleepThreadSeconds * 1000);
          NotificateInfo($"Thread loop. Count: {threadsWorking}");
        }
      });
      NotificateInfo("Finish Schedule.DoRunSchedule");
    }

    private static readonly object NotificateLock = new();
    /// <summary>
    /// Logs the exception, then calls the caller's delegate. An exception from the delegate is
    /// logged and not rethrown, so reporting cannot end a worker, and the lock keeps delegate calls
    /// from overlapping.
    /// </summary>
    private static void NotificateException(string logg, Exception ex, Action<string, Exception> notify)
    {
      lock (NotificateLock)
      {
        try
        {
          LoggerFactory.MainLogger?.Error(ex);
          notify?.Invoke(logg, ex);
        }
        catch (Exception nex)
        {
          LoggerFactory.MainLogger?.Error("ERROR ON NOTIFICATION DELEGATE.\n" + nex.Message);
        }
      }
    }

    private static void NotificateInfo(string logg)
    {
      lock (NotificateLock)
      {
        LoggerFactory.MainLogger?.Info(logg);
      }
    }

    private static LogProcess NotificateBeginProcess(string process)
    {
      lock (NotificateLock)
      {
        // Returns null when no MainLogger is set; LoggEndProcess then receives that null.
        return LoggerFactory.MainLogger?.BeginProcess(process);
      }
    }

    private static void LoggEndProcess(LogProcess logProcess)
    {
      lock (NotificateLock)
      {
        LoggerFactory.MainLogger?.EndProcess(logProcess);
      }
    }
    private static readonly object NextTaskLock = new();
    /// <summary>
    /// Fetching and starting the task under one static lock stops two workers in this process from
    /// claiming the same task. Returns the task as updated by TaskStarted, or null when none is
    /// executable.
    /// </summary>
    private static ITask GetNextExecutableTasksAndStart(IScheduleApplicationService local)
    {
      lock (NextTaskLock)
      {
        ITask t = local.GetNextExecutableTasks();
        if (t != null)
        {
          t = local.TaskStarted(t.Id);
        }
        return t;
      }
    }
    private void DecThreads()
    {
      lock (threadsWorkingLock)
      {
        threadsWorking--;
      }
    }
    private void IncThreads()
    {
      lock (threadsWorkingLock)
      {
        threadsWorking++;
      }
    }

    /// <summary>
    /// Number of workers currently processing tasks; the RunSchedule loop reads it to decide
    /// whether idle workers keep polling.
    /// </summary>
    private int threadsWorking;

    /// <summary>
    /// Unlike AddTaskEvent, it takes the task and step objects instead of ids and calls
    /// NewTaskEvent, and it returns nothing.
    /// </summary>
    public void CreateTaskEvent(ITask task, IStep step, string eventTypeCode, string data = null) => new ScheduleService(ScheduleCtx).NewTaskEvent(task, step, eventTypeCode, data);
  }
}
