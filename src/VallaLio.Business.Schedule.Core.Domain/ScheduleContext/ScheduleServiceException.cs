/*
 * Thrown by ScheduleService for a missing row, an invalid job, or a task that cannot start.
 */
namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    using System;

    public class ScheduleServiceException : Exception
    {
        public ScheduleServiceException(string message) : base(message)
        {
        }
    }
}
