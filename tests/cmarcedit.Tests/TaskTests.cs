using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// -task hands the task to MarcEdit.exe in the current folder (the stand-in here) and prints its log.
public class TaskTests : Cli
{
    [Fact]
    public void TaskRunsThroughMarcEditAndPrintsItsLog()
    {
        Directory.CreateDirectory(Path("desktop"));
        File.Copy(Exe("MarcEdit"), Path("desktop/MarcEdit.exe"));
        Write("in.mrc", Both);
        Write("task.txt", "first step\nsecond step\n");
        string output = Run("-s ../in.mrc -d ../out.mrc -task ../task.txt", cwd: Path("desktop"));
        Assert.Contains("Task file: ../task.txt\nTask lines: 2\nBytes copied: " + Both.Length, output);
        string log = Regex.Match(output, "\"([^\"]*)\"\n").Groups[1].Value;
        Assert.EndsWith(".tmp", log);
        Assert.False(File.Exists(log));
        Assert.Equal(Both, Bytes("out.mrc"));
    }
}
