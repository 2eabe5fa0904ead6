namespace VallaLio.Business.Schedule.Service.Task
{
    /// <summary>A step's plug-in, found by its UniqueCode in the DLLs beside the program.</summary>
    public interface ITaskProcess
    {
        /// <summary>
        /// Step.Command names the process to resolve; a failed resolution fails the step.
        /// </summary>
        string UniqueCode { get; }

        /// <summary>Runs one step with its parameters and the previous step's result; returns its own.</summary>
        object Run(string parameters, object data);
    }
}
