using System;
using System.IO;

namespace RespectMoneyPower
{
    /// <summary>
    /// The script's own log, a text file beside its data.
    /// </summary>
    public static class Debug
    {
        private const string LogFilePath = "scripts/RespectMoneyPower/log.txt";

        public static void ClearLog()
        {
            File.WriteAllText(LogFilePath, string.Empty);
        }

        public static void Log(string message)
        {
            File.AppendAllText(LogFilePath, message + Environment.NewLine);
        }
    }
}
