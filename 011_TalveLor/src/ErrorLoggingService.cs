namespace TalveLor
{
    /// <summary>
    /// One process-wide error log; each entry goes to standard error on its own line.
    /// </summary>
    public class ErrorLoggingService
    {
        public static ErrorLoggingService Instance { get; } = new ErrorLoggingService();

        public void LogError(string message)
        {
            System.Console.Error.WriteLine(message);
        }
    }
}

namespace TalveLor.Exceptions
{
    /// <summary>
    /// Thrown when the object handed over is not the host runtime this bridge works with.
    /// </summary>
    public class IncompatibleApplicationRuntimeException : System.Exception
    {
        public IncompatibleApplicationRuntimeException(string message) : base(message) { }
    }
}
