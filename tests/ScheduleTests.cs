/*
 * xUnit tests of the scheduler over a JSON store. Each test gets a fresh temp file holding an
 * empty object and a ScheduleApplicationService built on it. The helpers add a job with one Script
 * step and an hourly time table, and they read tasks and event codes back through a new
 * JsonDataContext, so the assertions see what was saved. The tests cover Program's start-up with
 * one RunSchedule pass, AddJob, EstimateNextExecution, a task's run cycle, and disabling,
 * deactivating and cancelling.
 */
namespace VallaLio.Business.Schedule.Tests {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using VallaLio.Business.Schedule.Domain.ScheduleContext;
  using VallaLio.Business.Schedule.Service.ScheduleContext;
  using VallaLio.Business.Schedule.Service.Task;
  using VallaLio.Seed.NLayer.Data;
  using Xunit;
  public class ScheduleTests
  {
    readonly string storeFile = Path.GetTempFileName();
    readonly DateTimeOffset now = DateTimeOffset.Now;
    readonly ScheduleApplicationService schedule;

    public ScheduleTests()
    {
      File.WriteAllText(storeFile, "{}");
      schedule = new ScheduleApplicationService { ScheduleCtx = new JsonDataContext(storeFile) };
    }

    IJob AddJob(DateTimeOffset startOn) => schedule.AddJob(new JobDto
    {
      Name = "job",
      Steps = new IStep[] { new StepDto { Command = "Script" } },
      TimeTables = new ITimeTable[] { new TimeTableDto { StartOn = startOn, IntervalMinutes = 60 } },
    });

    Task[] StoredTasks() => new JsonDataContext(storeFile).Set<Task>().ToArray();

    string[] StoredEvents(int taskId) => new JsonDataContext(storeFile).Set<TaskEvent>().Where(e => e.TaskId == taskId).Select(e => e.EventTypeCode).ToArray();

    [Fact]
    public void Program_RunsDueTasksThroughPlugIns_AndMovesThemOn()
    {
      // Job 1 runs a Script step whose code returns 1, and job 2's step names a Command that no
      // plug-in has. Task 3 was left started by a crashed run and belongs to a run-once time table
      // whose start has passed.
      File.WriteAllText(storeFile, """
        { "Job": [ { "Id": 1, "Name": "Script", "Active": true }, { "Id": 2, "Name": "Missing", "Active": true } ],
          "Step": [ { "Id": 1, "JobId": 1, "Command": "Script", "Params": "public class Script : VallaLio.Business.Schedule.Service.ScriptCompiler.IResultProducer { public object Run() => 1; }" },
                    { "Id": 2, "JobId": 2, "Command": "Missing" } ],
          "TimeTable": [ { "Id": 1, "JobId": 1, "StartOn": "2026-01-01T00:00:00Z", "IntervalMinutes": 1 },
                         { "Id": 2, "JobId": 2, "StartOn": "2026-01-01T00:00:00Z", "IntervalMinutes": 1 },
                         { "Id": 3, "JobId": 1, "StartOn": "2026-01-01T00:00:00Z", "IntervalMinutes": 0 } ],
          "Task": [ { "Id": 1, "JobId": 1, "TimeTableId": 1, "ExecuteOn": "2026-01-01T00:00:00Z", "Active": true },
                    { "Id": 2, "JobId": 2, "TimeTableId": 2, "ExecuteOn": "2026-01-01T00:00:00Z", "Active": true },
                    { "Id": 3, "JobId": 1, "TimeTableId": 3, "ExecuteOn": "2026-01-01T00:00:00Z", "StartedOn": "2026-01-01T00:00:00Z", "Active": true } ] }
        """);
      var failures = new List<string>();
      // Start repairs task 3 first, and RunSchedule returns here, so the assertions see a single
      // pass.
      Program.Start(storeFile).RunSchedule((message, ex) => failures.Add(message), 1, 0);

      Assert.Equal(new[] { "TaskStarted", "InStepExecution", "StepExecuted", "TaskExecuted" }, StoredEvents(1));
      // A failing step logs StepFailed and no TaskExecuted, and the failure is also reported once
      // through the callback.
      Assert.Equal(new[] { "TaskStarted", "InStepExecution", "StepFailed" }, StoredEvents(2));
      Assert.Contains("failed on create", failures.Single());
      // Both due tasks were moved on to a time after now, including the one whose step failed.
      Assert.All(StoredTasks().Take(2), t => Assert.True(t.Active && t.StartedOn == null && t.ExecuteOn > now));
      // the crashed run's once-only task has no next execution
      Assert.Equal(new[] { "ServiceCrashed" }, StoredEvents(3));
      Assert.False(StoredTasks()[2].Active || StoredTasks()[2].StartedOn != null);
    }

    [Fact]
    public void AddJob_StoresTheJobAndItsFirstTask_AndRefusesAJobWithoutNameOrStep()
    {
      IJob job = AddJob(now.AddMinutes(-90));

      Assert.True(schedule.GetJob(job.Id).Active);
      Assert.Equal("Script", schedule.GetStep(job.Steps.Single().Id).Command);
      // StartOn is 90 minutes before now with a 60-minute interval. A moment later the gap is just
      // over 90 minutes, which rounds up to 2 intervals, so the task lands at exactly now + 30
      // despite the small delay.
      Assert.Equal(now.AddMinutes(30), StoredTasks().Single().ExecuteOn);
      // A missing name or missing steps is refused, and GetJob with an unknown Id throws instead
      // of returning null.
      Assert.Throws<ScheduleServiceException>(() => schedule.AddJob(new JobDto { Steps = job.Steps }));
      Assert.Throws<ScheduleServiceException>(() => schedule.AddJob(new JobDto { Name = "job" }));
      Assert.Throws<ScheduleServiceException>(() => schedule.GetJob(99));
    }

    [Fact]
    public void EstimateNextExecution_GivesTheFirstOccurrenceNotBeforeTheDate_WithinItsEnd()
    {
      var start = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
      DateTimeOffset? Estimate(int minutes, int interval, DateTimeOffset? endOn = null) =>
        schedule.EstimateNextExecution(start.AddMinutes(minutes), new TimeTableDto { StartOn = start, IntervalMinutes = interval, EndOn = endOn });

      // From a start of 00:00 with interval 10: at minute -5 the start itself, at 11 rounded up to
      // 20, and at 20 it stays 20. An interval of 0 after the start gives null, and so does 20
      // past an EndOn of 15.
      Assert.Equal(start, Estimate(-5, 10));
      Assert.Equal(start.AddMinutes(20), Estimate(11, 10));
      Assert.Equal(start.AddMinutes(20), Estimate(20, 10));
      Assert.Null(Estimate(1, 0));
      Assert.Null(Estimate(11, 10, start.AddMinutes(15)));
    }

    [Fact]
    public void ATask_StartsOnce_RecordsItsEvents_AndMovesToItsNextExecution()
    {
      IJob job = AddJob(now.AddMinutes(-90));
      // Forces task 1 to a minute ago so that it is due now.
      ITask task = schedule.SetForceNextExecution(new TaskDto { Id = 1 }, now.AddMinutes(-1));

      Assert.Equal(task.Id, schedule.GetNextExecutableTasks().Id);
      task = schedule.TaskStarted(task.Id);
      // A started task is no longer executable but counts as valid, started and not finished.
      Assert.Throws<ScheduleServiceException>(() => schedule.TaskStarted(task.Id));
      Assert.Empty(schedule.GetExecutableTasks());
      Assert.Single(schedule.GetValidTasksStartedNotFinished());
      // A custom event code shows in the event list in the order it was added.
      schedule.CreateTaskEvent(task, job.Steps.Single(), "Note");
      schedule.StepExecuted(job.Steps.Single().Id, task.Id);
      schedule.TaskExecuted(task.Id);
      // FinishedOn is now set, so the task leaves this list even though StartedOn stays until
      // SetNextExecution.
      Assert.Empty(schedule.GetValidTasksStartedNotFinished());
      task = schedule.SetNextExecution(task);
      // The next execution is estimated from now, not from the forced past date: now + 30.
      Assert.Equal(now.AddMinutes(30), task.ExecuteOn);
      Assert.Null(task.StartedOn);
      Assert.Equal(new[] { "TaskStarted", "Note", "StepExecuted", "TaskExecuted" }, StoredEvents(task.Id));
    }

    [Fact]
    public void DisabledJobsAndDeactivatedTasks_DoNotRun_AndCancelDropsTheCurrentExecution()
    {
      IJob job = AddJob(now.AddMinutes(-90));
      schedule.UpdateTask(new TaskDto { Id = 1, ExecuteOn = now, Active = true, Note = "due" });
      Assert.Equal("due", schedule.GetNextExecutableTasks().Note);
      schedule.DisableJob(job.Id);
      // The task stays active; only the job check hides it.
      Assert.Null(schedule.GetNextExecutableTasks());
      schedule.ReactivateJob(job);

      schedule.TaskStarted(1);
      schedule.DeactivateTask(1, "off");
      Assert.Empty(schedule.GetValidTasksStartedNotFinished());
      // Deactivating a started task moves it from the valid started list to the invalid one.
      Assert.Single(schedule.GetInvalidTasksStartedNotFinished());
      ITask task = schedule.CancelateTask(1, "cancelled");
      // Cancelling clears StartedOn and moves ExecuteOn to now + 30 even though the task stays
      // inactive.
      Assert.Equal(now.AddMinutes(30), task.ExecuteOn);
      Assert.Equal("cancelled", task.Note);
      Assert.Empty(schedule.GetInvalidTasksStartedNotFinished());
      Assert.Equal(new[] { "TaskStarted", "DeactivateTask", "CancelateTask" }, StoredEvents(1));
    }
  }
}
