// Stand-in for gadt_viewer.exe, the lesson-plan program "Giáo án điện tử" that GADTUpdate closes and starts again.
// It is not the real program: when started it appends a line saying so to gadt_viewer.log beside itself and exits.
using System;
using System.IO;

namespace gadt_viewer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var logPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gadt_viewer.log");
            File.AppendAllText(logPath, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] gadt_viewer started in {Environment.CurrentDirectory}\n");
        }
    }
}
