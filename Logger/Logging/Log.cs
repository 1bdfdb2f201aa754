using System;

namespace Logger.Logging
{
    public enum LogLevel { DEBUG, INFO, WARN, ERROR }

    /// <summary>
    /// Writes a timestamped line for each message; LogTextBox and other listeners take the lines
    /// from Written, so logging works where no window exists.
    /// </summary>
    public static class Log
    {
        public static event Action<string> Written;

        public static void Write(LogLevel level, string message)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}", DateTime.Now, level, message);
            Written?.Invoke(line);
        }
    }
}
