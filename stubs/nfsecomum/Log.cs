// Stand-in for the suite's own library nfsecomum: the log, appended to nfse.log in the program's
// folder.
using System;
using System.IO;

namespace nfsecomum
{
    public static class Log
    {
        private static readonly object trava = new object();

        public static void WriteLine(string texto)
        {
            lock (trava)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nfse.log"),
                    DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss ") + texto + Environment.NewLine);
            }
        }
    }
}
