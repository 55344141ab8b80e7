/*
 * Each test starts the linked-data service program on a free loopback port and copies the built
 * cmarcedit folder into the test folder. It then points every url in the copy's linked-data
 * profile at that port. The tests run -buildlinks through the copy and compare the records it
 * writes, and Dispose stops the service before the folder is removed.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

// -buildlinks through a copy of the program whose profile points at the linked-data stand-in (meedit60, melinked_data).
public class LinkTests : Cli
{
    readonly Process services;
    readonly string program;

    public LinkTests()
    {
        // Port 0 makes the system pick a free port, and the listener is stopped at once so the
        // service can bind that port.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        services = Start(Exe("linked-data"), port.ToString(), Dir, Dir);
        // Waits for the service's first line of output before any request is sent.
        services.StandardOutput.ReadLine();
        string built = System.IO.Path.GetDirectoryName(Exe("cmarcedit"));
        foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
        {
            // Keeps each file's path below the built folder, so subfolders such as shadow/configs
            // are copied too.
            string copy = Path("prog" + file.Substring(built.Length));
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        program = Path("prog/cmarcedit.exe");
        string profile = Path("prog/shadow/configs/linked_data_profile.xml");
        // Replaces the value of every url attribute, whichever service it names.
        File.WriteAllText(profile, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(profile), "url=\"[^\"]*\"", $"url=\"http://127.0.0.1:{port}\""));
    }

    [Fact]
    public void MnemonicRecordsGetIdLocSubjectContentAndWorkUris()
    {
        Write("in.mrk", "=LDR  00000nam\\a2200000\\\\\\4500\n=001  rec1\n=035  \\\\$a(OCoLC)ocm1234567\n=100  1\\$aTwain, Mark,$d1835-1910.\n"
            + "=336  \\\\$atext$2rdacontent\n=650  \\0$aWorld War, 1939-1945.\n=650  \\0$aNo such heading.\n"
            + "=655  \\7$aDetective and mystery fiction.$2lcgft\n=700  1\\$aNobody, Known.\n\n");
        Assert.Contains("Processing Record #: 1", Run("-s in.mrk -d out.mrk -buildlinks -options lcid,autodetect,3xx,oclcworkid:035", exe: program));
        // Headings the services know get a $0 URI and unmatched ones are left as they were. The
        // OCLC number in 035 yields a 758 field with $1.
        Assert.Equal("=LDR  00000nam\\a2200000\\\\\\4500\n=001  rec1\n=035  \\\\$a(OCoLC)ocm1234567\n"
            + "=100  1\\$aTwain, Mark,$d1835-1910.$0http://id.loc.gov/authorities/names/n79021164\n"
            + "=336  \\\\$atext$2rdacontent$0http://id.loc.gov/vocabulary/contentTypes/txt\n"
            + "=650  \\0$aWorld War, 1939-1945.$0http://id.loc.gov/authorities/subjects/sh85148273\n=650  \\0$aNo such heading.\n"
            + "=655  \\7$aDetective and mystery fiction.$2lcgft$0http://id.loc.gov/authorities/genreForms/gf2014026092\n"
            + "=700  1\\$aNobody, Known.\n=758  \\\\$1http://worldcat.org/entity/work/id/3360915\n\n", Read("out.mrk"));
        // A second pass over its own output must change nothing, so links that are already present
        // are not added again.
        Run("-s out.mrk -d again.mrk -buildlinks -options lcid,autodetect,3xx,oclcworkid:035", exe: program);
        Assert.Equal(Read("out.mrk"), Read("again.mrk"));
    }

    [Fact]
    public void MarcRecordsGetViafUris()
    {
        Write("in.mrc", Both);
        Assert.Contains("Linked Data Process has been completed.", Run("-s in.mrc -d out.mrc -buildlinks -options viaf:lc", exe: program));
        Run("-s out.mrc -d out.mrk -break");
        Assert.Contains("=100  1\\$aTwain, Mark,$d1835-1910.$0http://viaf.org/viaf/50566653\n", Read("out.mrk"));
        // Two has no heading to link, and -break shows its umlaut as ü, so the written record is
        // in Unicode.
        Assert.Contains("=245  00$aSecond über\n", Read("out.mrk"));
    }

    [Fact]
    public void NoOptionsPrintsTheUsage()
    {
        Write("in.mrc", Both);
        Assert.Contains("Usage: cmarcedit.exe -s [source] -d [dest] -buildlinks -options [options]", Run("-s in.mrc -d out.mrc -buildlinks", exe: program));
    }

    public override void Dispose()
    {
        // The service is killed before base.Dispose deletes the folder it runs in.
        services.Kill();
        services.WaitForExit();
        base.Dispose();
    }
}
