/*
 * Base class for the command-line tests. Each instance creates its own temporary folder, runs a
 * built program there under Mono with that folder as its home, and deletes the folder on Dispose.
 * It also builds binary MARC 21 records byte by byte, so tests can compare the program's output
 * with bytes the engine did not produce.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

// A folder of its own for each test, and the built programs run in it under Mono.
public class Cli : IDisposable
{
    /// <summary>
    /// Walks up from the test binaries to the folder that holds Directory.Build.props, under which
    /// the bin folder of built programs lies.
    /// </summary>
    public static readonly string Root = FindRoot();
    public readonly string Dir = Directory.CreateTempSubdirectory("cmarcedit").FullName;

    // Two MARC-8 records: an acute (E2) before e, AE (A5), an umlaut (E8) and a $ in data.
    public static readonly byte[] One = Record(' ', "001rec1", "1001 \u001FaTwain, Mark,\u001Fd1835-1910.", "24510\u001FaCaf\u00E2e costs $5\u001Fb\u00A5sop.");
    public static readonly byte[] Two = Record(' ', "001rec2", "24500\u001FaSecond \u00E8uber");
    public static readonly byte[] Both = One.Concat(Two).ToArray();

    /// <summary>
    /// This is the expected -break output of Both. In One's leader, the length 00122 is the base
    /// address 24 + 36 + 1 = 61, plus a 60-byte body, plus the record terminator.
    /// </summary>
    public const string BothText = "=LDR  00122nam\\\\2200061\\\\\\4500\n=001  rec1\n=100  1\\$aTwain, Mark,$d1835-1910.\n"
        + "=245  10$aCaf{acute}e costs {dollar}5$b{AElig}sop.\n\n=LDR  00072nam\\\\2200049\\\\\\4500\n=001  rec2\n=245  00$aSecond {uml}uber\n\n";

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (File.Exists(System.IO.Path.Combine(dir, "Directory.Build.props")) == false)
            dir = System.IO.Path.GetDirectoryName(dir);
        return dir;
    }

    public static string Exe(string name) => System.IO.Path.Combine(Root, "bin", name, name + ".exe");

    public string Path(string name) => System.IO.Path.Combine(Dir, name);

    public string Write(string name, string text) { File.WriteAllText(Path(name), text); return name; }

    public string Write(string name, byte[] data) { File.WriteAllBytes(Path(name), data); return name; }

    public string Read(string name) => File.ReadAllText(Path(name)).Replace("\r", "");

    public byte[] Bytes(string name) => File.ReadAllBytes(Path(name));

    /// <summary>
    /// Arguments are split on spaces, so none of them can contain one. HOME is set to the given
    /// folder and XDG_CONFIG_HOME is removed, so a run's per-user settings resolve under that
    /// folder.
    /// </summary>
    public static Process Start(string exe, string args, string cwd, string home)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono") { WorkingDirectory = cwd, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.ArgumentList.Add(exe);
        foreach (string arg in args.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            start.ArgumentList.Add(arg);
        start.Environment["HOME"] = home;
        start.Environment.Remove("XDG_CONFIG_HOME");
        return Process.Start(start);
    }

    // Runs cmarcedit.exe (or another build) with the arguments, separated by spaces, and what is typed at its prompts.
    public string Run(string args, string input = "", string exe = null)
    {
        using Process process = Start(exe ?? Exe("cmarcedit"), args, Dir, Dir);
        // Closing stdin after the typed answers makes the program see the end of its input.
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output.Replace("\r", "");
    }

    // A binary MARC 21 record made here, apart from the engine: each field is its tag, then its data.
    public static byte[] Record(char leader09, params string[] fields)
    {
        // A 'a' in leader position 9 marks the record as UTF-8. Otherwise Latin-1 writes each
        // character as the byte of the same value, which is how MARC-8 bytes are given here.
        Encoding encoding = leader09 == 'a' ? Encoding.UTF8 : Encoding.Latin1;
        StringBuilder directory = new StringBuilder();
        List<byte> body = new List<byte>();
        foreach (string field in fields)
        {
            byte[] data = encoding.GetBytes(field.Substring(3) + "\u001E");
            // Each directory entry is 12 characters: the tag, a 4-digit length that counts the
            // field terminator, and a 5-digit offset from the base address.
            directory.Append(field[..3]).Append(data.Length.ToString("D4")).Append(body.Count.ToString("D5"));
            body.AddRange(data);
        }
        int baseAddress = 24 + directory.Length + 1;
        // The record length adds one for the 0x1D record terminator after the body, and the "22"
        // holds the indicator count and the subfield code length.
        string leader = $"{baseAddress + body.Count + 1:D5}nam {leader09}22{baseAddress:D5}   4500";
        return Encoding.Latin1.GetBytes(leader + directory + "\u001E").Concat(body).Append((byte)0x1D).ToArray();
    }

    public virtual void Dispose() => Directory.Delete(Dir, true);
}
