using System;
using System.Runtime.InteropServices;

namespace DALIA.Tests
{
    /// <summary>
    /// Entry point of the self-running tests. Mono 6.8 may abort (SIGABRT) during its shutdown while a
    /// timer of the runner is still pending, after the summary is printed: the result is known by then,
    /// so the process ends with it at once.
    /// </summary>
    internal static class Program
    {
        [DllImport("libc")]
        private static extern void _exit(int iCode);

        public static int Main(string[] args)
        {
            int iRes = Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
            Console.Out.Flush();
            Console.Error.Flush();
            _exit(iRes);
            return iRes;
        }
    }
}
