// Stand-in for MarcEdit.exe, the suite's desktop program that runs saved tasks: a host program that
// isn't rebuilt here. Given /task TASKFILE SOURCE DEST LOGFILE, it copies SOURCE to DEST and writes to
// LOGFILE the task file it was given, how many lines it holds and how many bytes it copied.
using System;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 5 || args[0] != "/task")
        {
            Console.Error.WriteLine("Usage: MarcEdit.exe /task TASKFILE SOURCE DEST LOGFILE");
            return 1;
        }
        File.Copy(args[2], args[3], true);
        File.WriteAllText(args[4], "Task file: " + args[1] + Environment.NewLine
            + "Task lines: " + File.ReadAllLines(args[1]).Length + Environment.NewLine
            + "Bytes copied: " + new FileInfo(args[3]).Length + Environment.NewLine);
        return 0;
    }
}
