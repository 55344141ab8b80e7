using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// -task hands the task to MarcEdit.exe beside cmarcedit.exe (the stand-in here), from any folder, and prints its log.
public class TaskTests : Cli
{
    [Fact]
    public void TaskRunsThroughMarcEditAndPrintsItsLog()
    {
        Write("in.mrc", Both);
        Write("task.txt", "first step\nsecond step\n");
        string output = Run("-s in.mrc -d out.mrc -task task.txt");
        // "Bytes copied" must equal the source's length.
        Assert.Contains("Task file: task.txt\nTask lines: 2\nBytes copied: " + Both.Length, output);
        // The log path is the quoted text ending a line. It must end in .tmp and be gone after the
        // run.
        string log = Regex.Match(output, "\"([^\"]*)\"\n").Groups[1].Value;
        Assert.EndsWith(".tmp", log);
        Assert.False(File.Exists(log));
        Assert.Equal(Both, Bytes("out.mrc"));
    }
}
