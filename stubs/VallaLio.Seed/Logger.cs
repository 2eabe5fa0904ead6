// Stand-in for the maker's VallaLio.Seed.Logging: writes each line to the console with a timestamp.
namespace VallaLio.Seed.Logging
{
    using System;
    using VallaLio.Seed.Helper;

    public static class LoggerFactory
    {
        public static Logger MainLogger { get; set; } = new Logger();
    }

    public class LogProcess
    {
        public string Name { get; set; }

        public DateTimeOffset Start { get; set; }
    }

    public class Logger
    {
        public void Info(string message) => Write(message);

        public void Error(string message) => Write("ERROR " + message);

        public void Error(Exception exception) => Write("ERROR " + exception.AsText());

        public LogProcess BeginProcess(string name)
        {
            Write("BEGIN " + name);
            return new LogProcess { Name = name, Start = DateTimeOffset.Now };
        }

        public void EndProcess(LogProcess process) => Write($"END {process.Name} in {(DateTimeOffset.Now - process.Start).TotalMilliseconds} ms");

        private static void Write(string message) => Console.WriteLine($"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
    }
}
