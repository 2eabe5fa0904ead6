namespace VallaLio.Business.Schedule.Domain.ScheduleContext
{
    public class Step
    {
        public int Id { get; set; }

        public int JobId { get; set; }

        /// <summary>
        /// Steps run by ascending Order, ties broken by Id.
        /// </summary>
        public int Order { get; set; }

        /// <summary>The UniqueCode of the ITaskProcess that runs this step.</summary>
        public string Command { get; set; }

        public string Params { get; set; }
    }
}
