/*
 * Runs cmarcedit.exe on Cli's records and mnemonic text and checks exact output files and console
 * messages. The operations covered are break, make, character conversion, split and join.
 */
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Break, make, character conversion, split and join (mengine60).
public class EngineTests : Cli
{
    [Fact]
    public void HelpListsTheArguments()
    {
        string output = Run("-help");
        Assert.Contains("MarcEdit 6.2 Console Application", output);
        Assert.Contains("-buildlinks:", output);
    }

    [Fact]
    public void NoArgumentsAsksAndAsksAgainForTheOperation()
    {
        Write("in.mrc", Both);
        // The typed lines answer the prompts for source, destination and operation; "convert" is
        // refused and asked for again before "break" is accepted.
        string output = Run("", "in.mrc\nout.mrk\nconvert\nbreak\n");
        Assert.Contains("You must enter \"make\" or \"break\"", output);
        Assert.Equal(BothText, Read("out.mrk"));
    }

    [Fact]
    public void BreakWritesMnemonicText()
    {
        Write("in.mrc", Both);
        Assert.Contains("2 records have been processed", Run("-s in.mrc -d out.mrk -break"));
        Assert.Equal(BothText, Read("out.mrk"));
    }

    [Fact]
    public void MakeGivesBackTheBrokenBytes()
    {
        Write("in.mrk", BothText);
        Run("-s in.mrk -d out.mrc -make");
        // Making the broken text must give back Both byte for byte, including the leader lengths
        // and the directory.
        Assert.Equal(Both, Bytes("out.mrc"));
    }

    [Fact]
    public void BreakConvertsBetweenMarc8AndUtf8()
    {
        Write("in.mrc", Both);
        Run("-s in.mrc -d utf8.mrk -break -utf8");
        // -utf8 sets leader position 9 to 'a' and writes é and Æ as Unicode, while the $ in data
        // stays {dollar}.
        Assert.Contains("=LDR  00122nam\\a2200061", Read("utf8.mrk"));
        Assert.Contains("$aCafé costs {dollar}5$bÆsop.", Read("utf8.mrk"));
        Write("utf8.mrc", Record('a', "24510\u001FaCafé über"));
        Run("-s utf8.mrc -d marc8.mrk -break -marc8");
        Assert.Contains("=245  10$aCaf{acute}e {uml}uber", Read("marc8.mrk"));
        // Bytes F9, FA and FB are a breve below and the two halves of a double tilde. The breve
        // joins h as U+1E2B, while the two halves follow n and g.
        Write("marks.mrc", Record(' ', "24510\u001Fa\u00F9h \u00FAn\u00FBg"));
        Run("-s marks.mrc -d marks.mrk -break -utf8");
        Assert.Contains("=245  10$a\u1E2B n\uFE22g\uFE23", Read("marks.mrk"));
    }

    [Fact]
    public void DamagedRecordStopsTheBreakUnlessPanicDump()
    {
        byte[] damaged = (byte[])Two.Clone();
        // Byte 4 is the last digit of Two's record length, so 00072 becomes 00079 and no longer
        // matches the record.
        damaged[4] = (byte)'9';
        Write("in.mrc", One.Concat(damaged).Concat(One).ToArray());
        Assert.Contains("Error Number: 1", Run("-s in.mrc -d out.mrk -break"));
        // With -pd the damaged record is still written, with a 500 note, and the record after it
        // is read too.
        string output = Run("-s in.mrc -d out.mrk -break -pd");
        Assert.Contains("Record 2 is malformed: record length 79 does not match its 72 bytes", output);
        Assert.Contains("3 records have been processed", output);
        Assert.Contains("=500  \\\\$aRecord 2 is malformed", Read("out.mrk"));
        // Split count minus one gives the number of rec1 records, one before the damaged record
        // and one after it.
        Assert.Equal(2, Read("out.mrk").Split("=001  rec1").Length - 1);
    }

    [Fact]
    public void MissingSourceGivesAnErrorNumber()
    {
        Assert.Contains("Error Number: 1", Run("-s none.mrc -d out.mrk -break"));
    }

    [Fact]
    public void MakeConvertsAndWritesWhatMarc8LacksAsEntities()
    {
        Write("in.mrk", BothText);
        Run("-s in.mrk -d utf8.mrc -make -utf8");
        Assert.Equal((byte)'a', Bytes("utf8.mrc")[9]);
        Assert.Contains("Café costs $5", Encoding.UTF8.GetString(Bytes("utf8.mrc")));
        Write("utf8.mrk", "=LDR  00000nam\\a2200000\\\\\\4500\n=245  10$aVi\u1ED9t \u03B1\n");
        Run("-s utf8.mrk -d marc8.mrc -make -marc8");
        // ộ has no MARC-8 letter, so it becomes F2 and E3 before o; α has no byte at all and is
        // written as an entity.
        Assert.Contains("Vi\u00F2\u00E3ot &#x03B1;", Encoding.Latin1.GetString(Bytes("marc8.mrc")));
    }

    [Fact]
    public void CharacterConvertsMarcAndMnemonicFiles()
    {
        Write("in.mrc", Both);
        Write("in.mrk", BothText);
        Assert.Contains("Records have been processed.", Run("-s in.mrc -d fromMarc.mrc -character -utf8"));
        Run("-s in.mrk -d fromText.mrc -character -utf8");
        Assert.Contains("Second über", Encoding.UTF8.GetString(Bytes("fromMarc.mrc")));
        // -character must give the same bytes whether it starts from binary MARC or from mnemonic
        // text.
        Assert.Equal(Bytes("fromMarc.mrc"), Bytes("fromText.mrc"));
    }

    [Fact]
    public void SplitAndJoin()
    {
        Write("in.mrc", Both);
        Assert.Contains("2 files have been generated", Run("-s in.mrc -d parts -split -records 1"));
        string[] parts = Directory.GetFiles(Path("parts")).OrderBy(f => f).ToArray();
        Assert.Equal(One, File.ReadAllBytes(parts[0]));
        // Join writes the files in the order given, so Two comes before One.
        Run($"-s {parts[1]};{parts[0]} -d joined.mrc -join");
        Assert.Equal(Two.Concat(One), Bytes("joined.mrc"));
    }
}
