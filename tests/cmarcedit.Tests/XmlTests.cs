/*
 * Covers MARCXML conversion in both directions, the -xslt and -mxslt stylesheet steps, and -batch
 * runs over a folder. The constructor writes one set of inputs for each test: Cli's MARC-8
 * records, two stylesheets and a plain titles document.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// MARCXML, XSLT and batch jobs (mengine60).
public class XmlTests : Cli
{
    /// <summary>
    /// The MARCXML namespace, needed to find record, leader and field elements.
    /// </summary>
    static readonly XNamespace Slim = "http://www.loc.gov/MARC21/slim";

    /// <summary>
    /// Turns MARCXML into a titles document holding the $a of each 245.
    /// </summary>
    const string Titles = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns:m='http://www.loc.gov/MARC21/slim'>"
        + "<xsl:template match='/'><titles><xsl:for-each select='//m:datafield[@tag=245]'><title><xsl:value-of select='m:subfield[@code=\"a\"]'/></title>"
        + "</xsl:for-each></titles></xsl:template></xsl:stylesheet>";

    /// <summary>
    /// The reverse of Titles: each title becomes a MARCXML record with only a 245 00 $a.
    /// </summary>
    const string Back = "<xsl:stylesheet version='1.0' xmlns:xsl='http://www.w3.org/1999/XSL/Transform' xmlns='http://www.loc.gov/MARC21/slim'>"
        + "<xsl:template match='/'><collection><xsl:for-each select='//title'><record><leader>00000nam a2200000   4500</leader>"
        + "<datafield tag='245' ind1='0' ind2='0'><subfield code='a'><xsl:value-of select='.'/></subfield></datafield></record>"
        + "</xsl:for-each></collection></xsl:template></xsl:stylesheet>";

    const string TitlesXml = "<titles><title>Café costs $5</title><title>Second über</title></titles>";

    public XmlTests()
    {
        Write("in.mrc", Both);
        Write("titles.xsl", Titles);
        Write("back.xsl", Back);
        Write("titles.xml", TitlesXml);
    }

    [Fact]
    public void MarcXmlHoldsTheRecordsInUnicode()
    {
        Assert.Contains("2 records have been processed", Run("-s in.mrc -d out.xml -marcxml"));
        XElement[] records = XDocument.Load(Path("out.xml")).Root.Elements(Slim + "record").ToArray();
        Assert.Equal(2, records.Length);
        // The MARC-8 input is converted, so the leader is marked UTF-8 and the subfields read as
        // Unicode text, with $ as a plain character.
        Assert.Equal('a', records[0].Element(Slim + "leader").Value[9]);
        XElement title = records[0].Elements(Slim + "datafield").Single(f => (string)f.Attribute("tag") == "245");
        Assert.Equal("10", (string)title.Attribute("ind1") + (string)title.Attribute("ind2"));
        Assert.Equal(new[] { "Café costs $5", "Æsop." }, title.Elements(Slim + "subfield").Select(s => s.Value));
    }

    [Fact]
    public void MarcXmlAndBackGivesTheSameRecord()
    {
        // A UTF-8 record with umlauts, an accent and a brace in its data must survive MARCXML and
        // back byte for byte.
        byte[] record = Record('a', "001x1", "1001 \u001FaMüller, Jörg", "24510\u001FaÉtudes {\u001Fbfin}");
        Write("utf8.mrc", record);
        Run("-s utf8.mrc -d utf8.xml -marcxml");
        Assert.Contains("1 records have been processed", Run("-s utf8.xml -d back.mrc -xmlmarc"));
        Assert.Equal(record, Bytes("back.mrc"));
    }

    [Fact]
    public void XmlMarcTakesTheMarcXmlXsltFirst()
    {
        // titles.xml is not MARCXML, so -mxslt applies back.xsl first to give -xmlmarc records to
        // read.
        Run("-s titles.xml -d out.mrc -xmlmarc -mxslt back.xsl");
        Run("-s out.mrc -d out.mrk -break");
        Assert.Contains("=245  00$aSecond über", Read("out.mrk"));
    }

    [Fact]
    public void MarcToXmlAndXmlToXmlGoThroughTheXslt()
    {
        Run("-s in.mrc -d titles2.xml -marctoxml -xslt titles.xsl");
        Assert.Equal(new[] { "Café costs $5", "Second über" }, XDocument.Load(Path("titles2.xml")).Root.Elements().Select(e => e.Value));
        Run("-s in.mrc -d in.xml -marcxml");
        // From MARCXML, -xml applies titles.xsl directly and must give the same document as
        // -marctoxml from the binary file.
        Assert.Contains("1 records have been processed", Run("-s in.xml -d titles3.xml -xml -xslt titles.xsl"));
        Assert.Equal(Read("titles2.xml"), Read("titles3.xml"));
    }

    [Fact]
    public void XmlToMarcGoesThroughTheXslt()
    {
        Assert.Contains("2 records have been processed", Run("-s titles.xml -d out.mrc -xmltomarc -xslt back.xsl"));
        // The engine fills in the 00000 lengths and base address, so its output matches records
        // built by Record.
        Assert.Equal(Record('a', "24500\u001FaCafé costs $5").Concat(Record('a', "24500\u001FaSecond über")), Bytes("out.mrc"));
    }

    [Fact]
    public void MissingXsltStopsTheConsole()
    {
        Assert.Contains("none.xsl was unable to be located.  Stopping.", Run("-s in.mrc -d out.xml -marctoxml -xslt none.xsl"));
    }

    [Fact]
    public void XmlThatDoesNotParseGivesAnErrorNumber()
    {
        Write("bad.xml", "<collection>");
        Assert.Contains("Error Number: 2", Run("-s bad.xml -d out.mrc -xmlmarc"));
    }

    [Theory]
    [InlineData("-break", ".mrc", ".mrk")]
    [InlineData("-make", ".mrk", ".mrc")]
    [InlineData("-marcxml", ".mrc", ".xml")]
    [InlineData("-xmlmarc", ".xml", ".mrc")]
    [InlineData("-marctoxml -xslt titles.xsl", ".mrc", ".xml")]
    [InlineData("-xmltomarc -xslt back.xsl", ".xml", ".mrc")]
    public void BatchWritesOneFileAPieceIntoProcessedFiles(string operation, string from, string to)
    {
        Directory.CreateDirectory(Path("batch"));
        Run("-s in.mrc -d in.xml -marcxml");
        // Chooses each source: text for .mrk, in.mrc for .mrc, titles.xml for the back.xsl case,
        // and MARCXML for the other .xml cases.
        foreach (string name in new[] { "one", "two" })
        {
            if (from == ".mrk")
                Write("batch/" + name + from, BothText);
            else
                File.Copy(Path(from == ".mrc" ? "in.mrc" : operation.Contains("back") ? "titles.xml" : "in.xml"), Path("batch/" + name + from));
        }
        // A file without the -ext extension must not be processed.
        Write("batch/skip.txt", "not taken");
        Run("-s batch -batch " + operation + " -ext " + from);
        // Results go to a processed_files subfolder, keeping the source name with the new
        // extension.
        string[] written = Directory.GetFiles(Path("batch/processed_files")).Select(System.IO.Path.GetFileName).OrderBy(f => f).ToArray();
        Assert.Equal(new[] { "one" + to, "two" + to }, written);
        // Both files carry the titles, so the second one must hold "Caf".
        Assert.Contains("Caf", File.ReadAllText(Path("batch/processed_files/two" + to)));
    }
}
