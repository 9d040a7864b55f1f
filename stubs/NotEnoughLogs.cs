// Stand-in for the NotEnoughLogs library: a small working logger.
using NotEnoughLogs.Behaviour;

namespace NotEnoughLogs
{
    public enum LogLevel { Critical, Error, Warning, Info, Debug, Trace }

    public class LoggerConfiguration
    {
        public LogLevel MaxLevel;
        public LoggingBehaviour Behaviour;
    }

    public class Logger(LoggerConfiguration configuration) : IDisposable
    {
        public void Log(LogLevel level, Enum category, string message)
        {
            if (level <= configuration.MaxLevel)
                configuration.Behaviour.Log(level, category.ToString(), message);
        }

        public void LogDebug(Enum category, string message) => Log(LogLevel.Debug, category, message);
        public void LogDebug(Enum category, string format, params object[] args) => LogDebug(category, string.Format(format, args));
        public void LogInfo(Enum category, string message) => Log(LogLevel.Info, category, message);
        public void LogWarning(Enum category, string message) => Log(LogLevel.Warning, category, message);
        public void LogError(Enum category, string message) => Log(LogLevel.Error, category, message);
        public void LogCritical(Enum category, string message) => Log(LogLevel.Critical, category, message);

        public void Dispose() => configuration.Behaviour.Dispose();
    }
}

namespace NotEnoughLogs.Behaviour
{
    public abstract class LoggingBehaviour : IDisposable
    {
        public abstract void Log(LogLevel level, string category, string message);
        public virtual void Dispose() { }
    }

    public class DirectLoggingBehaviour : LoggingBehaviour
    {
        public override void Log(LogLevel level, string category, string message) =>
            Console.WriteLine($"[{level}] [{category}] {message}");

        public override void Dispose() => Console.Out.Flush();
    }
}
