/*
 * Console host of the scheduler. Main builds the service with Start and then calls RunSchedule
 * again and again, passing the thread count and sleep seconds from its arguments and writing each
 * reported failure with its exception text to standard error. Start has to run first, because it
 * sets the root container that resolves the service and the step plug-ins. It also repairs the
 * tasks a stopped run left started: valid ones are moved on to their next execution and flagged as
 * crashed, and the others are cancelled.
 */
using System;
using VallaLio.Business.Schedule.Domain.ScheduleContext;
using VallaLio.Business.Schedule.Service.ScheduleContext;
using VallaLio.Seed.Dependency;
using VallaLio.Seed.Helper;
using VallaLio.Seed.NLayer.Data;

namespace VallaLio.Business.Schedule.Service.Task
{
    public static class Program
    {
        /// <summary>Args: the store file (default schedule.json), threads (1) and sleep seconds (10).</summary>
        public static void Main(string[] args)
        {
            IScheduleApplicationService schedule = Start(args.Length > 0 ? args[0] : "schedule.json");
            // int.Parse throws on an argument that is not a number, which ends the program before
            // any run.
            int threads = args.Length > 1 ? int.Parse(args[1]) : 1;
            int sleepSeconds = args.Length > 2 ? int.Parse(args[2]) : 10;
            // The loop has no exit, so the process keeps scheduling until it is stopped from
            // outside or an exception escapes RunSchedule.
            while (true)
            {
                schedule.RunSchedule((message, ex) => Console.Error.WriteLine($"{message}\n{ex.AsText()}"), threads, sleepSeconds);
            }
        }

        /// <summary>Wires the container over the store file, then lets tasks left started by a stopped run go on.</summary>
        public static IScheduleApplicationService Start(string storeFile)
        {
            var store = new JsonDataContext(storeFile);
            DiContainerFactory.RootContainer = new DiContainer()
                .Register<IScheduleApplicationService>(name => new ScheduleApplicationService { ScheduleCtx = store })
                .Register<ITaskProcess>(TaskProcessFactory.GetInstance);
            IScheduleApplicationService schedule = DiContainerFactory.RootContainer.Resolve<IScheduleApplicationService>();
            // The repair runs before the first RunSchedule. A task still marked started would
            // otherwise never be due again, because executable tasks must have StartedOn null.
            foreach (ITask task in schedule.GetValidTasksStartedNotFinished())
            {
                // Passing true records a ServiceCrashed event before the move, as the Program test
                // checks.
                schedule.SetNextExecution(task, true);
            }
            foreach (ITask task in schedule.GetInvalidTasksStartedNotFinished())
            {
                schedule.CancelateTask(task.Id, "Left started by a stopped run.");
            }
            return schedule;
        }
    }
}
