/*
 * Checks -validate on binary MARC and .mrk sources. It covers structural errors, -clean, which
 * splits a file into clean and error copies beside it, and a -rules file of field definitions.
 */
using System.Linq;
using Xunit;

// -validate: structure of MARC and .mrk files, cleaning, and rules (marcvalidator).
public class ValidatorTests : Cli
{
    /// <summary>
    /// Fields are tab-separated: a tag, NR for not repeatable, and a name. The ind1 and ind2 lines
    /// list allowed values or blank, subfield lines follow, and a blank line ends each field.
    /// </summary>
    const string Rules = "001\tNR\tControl number\n\n100\tNR\tMain entry\nind1\t013\tType\nind2\tblank\tUndefined\na\tNR\tName\nd\tNR\tDates\n\n"
        + "245\tNR\tTitle\nind1\t01\tAdded entry\nind2\t0123456789\tNonfiling\na\tNR\tTitle\nb\tNR\tRemainder\n";

    static byte[] Damaged()
    {
        // Byte 13 lies in the five-digit base address, which takes leader positions 12 to 16.
        byte[] damaged = (byte[])Two.Clone();
        damaged[13] = (byte)'x';
        return damaged;
    }

    [Fact]
    public void SoundMarcFileHasNoProblem()
    {
        Write("in.mrc", Both);
        Assert.Contains("2 records read, 0 with errors.", Run("-s in.mrc -validate"));
    }

    [Fact]
    public void DamagedMarcRecordIsReportedAndCleanedOut()
    {
        Write("in.mrc", One.Concat(Damaged()).ToArray());
        Assert.Contains("Record 2: base address is not numeric", Run("-s in.mrc -validate"));
        string output = Run("-validate -clean -s in.mrc");
        Assert.Contains("Cleaned File: in.mrc_clean_rev.mrc", output);
        Assert.Contains("2 records read, 1 with errors.", output);
        Assert.Equal(One, Bytes("in.mrc_clean_rev.mrc"));
        Assert.Equal(Damaged(), Bytes("in.mrc_errors_rev.mrc"));
    }

    [Fact]
    public void BadMnemonicLineIsReportedAndCleanedOut()
    {
        string bad = "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  rec3\n=245  1X$aBad indicator\n\n";
        Write("in.mrk", BothText + bad);
        Assert.Contains("Record 3 (001 rec3): data field does not start with two indicators, $ and a subfield code: =245  1X$aBad", Run("-s in.mrk -validate"));
        Run("-s in.mrk -validate -clean");
        Assert.Equal(BothText, Read("in.mrk_clean_rev.mrk"));
        Assert.Equal(bad, Read("in.mrk_errors_rev.mrk"));
    }

    [Theory]
    [InlineData("in.mrc")]
    [InlineData("in.mrk")]
    public void RulesFileFindsRepeatsIndicatorsAndUndefinedSubfields(string source)
    {
        Write("rules.txt", Rules);
        // Adds three faults for the rules to find: 245 indicator 1 set to 3, an undefined $x in
        // 100, and a third record with 001 twice.
        Write("in.mrk", BothText.Replace("=245  10$a", "=245  30$a").Replace("=100  1\\$a", "=100  1\\$xNo$a") + "=LDR  00000nam\\\\2200000\\\\\\4500\n=001  x\n=001  y\n\n");
        // The same text is made into in.mrc, so both theory cases read identical records.
        Run("-s in.mrk -d in.mrc -make");
        Assert.Contains("Report has been saved to: report.txt", Run($"-s {source} -d report.txt -validate -rules rules.txt"));
        // Faults are reported record by record in order, then the counts. 245 indicator 2 '0' and
        // the blank indicator 2 of 100 both pass.
        Assert.Equal("Record 1 (001 rec1): subfield $x is not defined for 100\nRecord 1 (001 rec1): 245 indicator 1 '3' is not allowed\n"
            + "Record 3 (001 x): field 001 is not repeatable but repeats\n3 records read, 2 with errors.\n", Read("report.txt"));
    }

    [Fact]
    public void MissingRulesFileStopsTheConsole()
    {
        Write("in.mrc", Both);
        Assert.Contains("Rules file cannot be left blank....Stopping.", Run("-s in.mrc -d report.txt -validate -rules none.txt"));
    }
}
