// STAND-IN: System.Threading.Mutex, for the single-instance check of frDalia.Main. Mono's named mutexes
// are local to their process, so a second DALIA would not see the first one. Compiled into DALIA.exe on
// non-Windows builds (the source type wins over mscorlib's, warning CS0436): a named mutex here is an
// advisory lock (flock) on a file named after it in the temporary folder, which every process sees.
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Threading
{
    public sealed class Mutex
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string sPath, int iFlags, int iMode);

        [DllImport("libc", SetLastError = true)]
        private static extern int flock(int iFd, int iOperation);

        [DllImport("libc")]
        private static extern int close(int iFd);

        private const int O_RDWR = 2, O_CREAT = 64, LOCK_EX = 2, LOCK_NB = 4;
        private int iFd = -1;

        public Mutex(bool initiallyOwned, string name, out bool createdNew)
        {
            string sFic = Path.Combine(Path.GetTempPath(), Regex.Replace(name, "[^A-Za-z0-9]", "_") + ".lock");
            iFd = open(sFic, O_RDWR | O_CREAT, Convert.ToInt32("666", 8));
            createdNew = iFd >= 0 && flock(iFd, LOCK_EX | LOCK_NB) == 0;
            if (!createdNew || !initiallyOwned)
            {
                ReleaseMutex();
            }
        }

        public void ReleaseMutex()
        {
            if (iFd >= 0)
            {
                close(iFd);
                iFd = -1;
            }
        }
    }
}
