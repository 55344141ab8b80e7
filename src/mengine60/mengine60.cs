/*
 * Converts between binary MARC, the mnemonic text form and MARCXML, optionally through an XSLT,
 * and splits and joins MARC files. Each public conversion copies its ref arguments into locals and
 * passes a job to Run. Run turns any exception into a result of 0 plus an error code, and reports
 * the message through Note. Note writes to the console, or to the buffer behind COMOutput when
 * IsCOM is set. Records holds the shared work: reading binary and text records, converting
 * character sets, and rebuilding leader, base address and directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

[assembly: InternalsVisibleTo("marcvalidator")]
[assembly: InternalsVisibleTo("meedit60")]

namespace mengine60
{
    // The MARC engine of the console: MarcBreaker, MarcMaker, character conversion, MARCXML and XSLT, split and join.
    public class mengine60
    {
        public enum BATCH_FUNCTIONS { Break, Make, MARCXML }

        private const string Slim = "http://www.loc.gov/MARC21/slim";
        /// <summary>
        /// Collects Note messages while IsCOM is set. Nothing here clears it, so COMOutput holds
        /// every message since the object was made.
        /// </summary>
        private StringBuilder output = new StringBuilder();

        public bool IsCOM { get; set; }
        public bool PanicDump { get; set; }
        public string COMOutput { get { return output.ToString().TrimEnd(); } }

        private void Note(string message)
        {
            if (IsCOM)
                output.AppendLine(message);
            else
                Console.WriteLine(message);
        }

        // Error numbers: 1 a file that can't be read or a malformed record, 2 XML that doesn't parse, 3 an XSLT that fails.
        private int Run(Func<int> job, out int error)
        {
            // Any exception outside the two XML kinds, such as a missing file or the
            // InvalidDataException from ReadRecords, gives 1. A failed job returns 0 even if it
            // had already written part of its output.
            error = 0;
            try
            {
                return job();
            }
            catch (Exception e)
            {
                error = e is XsltException ? 3 : e is XmlException ? 2 : 1;
                Note(e.Message);
                return 0;
            }
        }

        private List<List<string[]>> ReadRecords(string source)
        {
            List<List<string[]>> records = new List<List<string[]>>();
            foreach (byte[] raw in Records.Split(File.ReadAllBytes(source)))
            {
                List<string[]> record;
                string problem = Records.Parse(raw, out record);
                // Without PanicDump, the first malformed record stops the whole job through Run.
                // With it, the problem is noted and a minimal record carrying the message in 500
                // $a takes its place. That keeps the count and order of records; its blank leader
                // position 9 makes it MARC-8, and Build later replaces its zero lengths.
                if (problem != null)
                {
                    problem = "Record " + (records.Count + 1) + " is malformed: " + problem;
                    if (PanicDump == false)
                        throw new InvalidDataException(problem);
                    Note(problem);
                    record = new List<string[]> { new[] { "LDR", "00000nam  2200000   4500" }, new[] { "500", "  " + Records.Subfield + "a" + problem } };
                }
                records.Add(record);
            }
            return records;
        }

        private static int WriteMnemonic(string dest, IEnumerable<List<string>> records)
        {
            int count = 0;
            // Writes UTF-8 without a byte-order mark, with a blank line after each record. That
            // blank line is what ReadMnemonicLines uses to end a record.
            using (StreamWriter writer = new StreamWriter(dest, false, new UTF8Encoding(false)))
            {
                foreach (List<string> lines in records)
                {
                    lines.ForEach(writer.WriteLine);
                    writer.WriteLine();
                    count++;
                }
            }
            return count;
        }

        private static int WriteMarc(string dest, IEnumerable<List<string[]>> records, int mode)
        {
            int count = 0;
            using (FileStream stream = File.Create(dest))
            {
                foreach (List<string[]> record in records)
                {
                    // Build recomputes length, base address and directory, so leader numbers read
                    // from the source don't carry over.
                    byte[] raw = Records.Build(Records.Convert(record, mode));
                    stream.Write(raw, 0, raw.Length);
                    count++;
                }
            }
            return count;
        }

        // mode: 1 mnemonics, 2 raw, 4 MARC-8 to UTF-8, 3 and 5 UTF-8 to MARC-8.
        public int ReadMarc(ref string source, ref string dest, out int error, int mode)
        {
            string from = source, to = dest;
            // Lambdas can't capture ref parameters, hence the locals. Mode 2 calls Convert with 1,
            // so nothing is converted, and it also turns off mnemonic encoding in ToMnemonic;
            // every other mode goes to Convert as given.
            return Run(() => WriteMnemonic(to, ReadRecords(from).Select(r => Records.ToMnemonic(Records.Convert(r, mode == 2 ? 1 : mode), mode != 2))), out error);
        }

        // mode: 1 as written, 2 and 4 to UTF-8, 3 to MARC-8.
        public int ReadMnemonic(ref string source, ref string dest, out int error, int mode = 1)
        {
            string from = source, to = dest;
            // Line groups that don't start with =LDR are dropped, so the count returned is only
            // the records written.
            return Run(() => WriteMarc(to, Records.ReadMnemonicLines(from).Select(Records.FromMnemonic).Where(r => r != null), mode), out error);
        }

        // MARCXML is UTF-8, so MARC-8 records are converted on the way.
        private static byte[] ToMarcXml(List<List<string[]>> records)
        {
            MemoryStream stream = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("collection", Slim);
                foreach (List<string[]> record in records)
                {
                    writer.WriteStartElement("record", Slim);
                    foreach (string[] field in Records.Convert(record, 4))
                    {
                        if (field[0] == "LDR")
                            writer.WriteElementString("leader", Slim, field[1]);
                        else if (Records.IsControl(field[0]))
                        {
                            writer.WriteStartElement("controlfield", Slim);
                            writer.WriteAttributeString("tag", field[0]);
                            writer.WriteString(field[1]);
                            writer.WriteEndElement();
                        }
                        else
                        {
                            string[] parts = field[1].Split(Records.Subfield);
                            writer.WriteStartElement("datafield", Slim);
                            writer.WriteAttributeString("tag", field[0]);
                            // PadRight(2) makes both indicators exist even for data shorter than
                            // two characters; a missing indicator is written as a blank.
                            writer.WriteAttributeString("ind1", parts[0].PadRight(2).Substring(0, 1));
                            writer.WriteAttributeString("ind2", parts[0].PadRight(2).Substring(1, 1));
                            // Empty parts, from two delimiters in a row, produce no subfield
                            // element.
                            foreach (string subfield in parts.Skip(1).Where(p => p.Length > 0))
                            {
                                writer.WriteStartElement("subfield", Slim);
                                writer.WriteAttributeString("code", subfield.Substring(0, 1));
                                writer.WriteString(subfield.Substring(1));
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                        }
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // ToArray is read after the using block, so the writer has flushed everything into the
            // stream.
            return stream.ToArray();
        }

        private static List<List<string[]>> FromMarcXml(byte[] xml)
        {
            XmlDocument document = new XmlDocument();
            document.Load(new MemoryStream(xml));
            List<List<string[]>> records = new List<List<string[]>>();
            foreach (XmlElement element in document.GetElementsByTagName("record", Slim))
            {
                // Each record starts with an empty leader in slot 0, so a leader element anywhere
                // among the children fills it while fields keep their document order.
                List<string[]> record = new List<string[]> { new[] { "LDR", "" } };
                foreach (XmlElement field in element.ChildNodes.OfType<XmlElement>())
                {
                    if (field.LocalName == "leader")
                        record[0][1] = field.InnerText.PadRight(24).Substring(0, 9) + "a" + field.InnerText.PadRight(24).Substring(10, 14);
                    else if (field.LocalName == "controlfield")
                        record.Add(new[] { field.GetAttribute("tag"), field.InnerText });
                    else if (field.LocalName == "datafield")
                        record.Add(new[] { field.GetAttribute("tag"), (field.GetAttribute("ind1") + " ").Substring(0, 1) + (field.GetAttribute("ind2") + " ").Substring(0, 1)
                            + string.Concat(field.GetElementsByTagName("subfield", Slim).Cast<XmlElement>().Select(s => Records.Subfield + s.GetAttribute("code") + s.InnerText)) });
                }
                records.Add(record);
            }
            return records;
        }

        // Without an XSLT the XML is passed on as it is.
        private static byte[] Transform(byte[] xml, string xslt)
        {
            if (string.IsNullOrEmpty(xslt))
                return xml;
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(xslt);
            MemoryStream result = new MemoryStream();
            using (StreamWriter writer = new StreamWriter(result, new UTF8Encoding(false)))
                transform.Transform(XmlReader.Create(new MemoryStream(xml)), null, writer);
            return result.ToArray();
        }

        public int ReadMARCXML(ref string source, ref string dest, bool b, out int error)
        {
            string from = source, to = dest;
            return Run(() =>
            {
                // All records are read before anything is written, so a malformed record without
                // PanicDump leaves no new output.
                List<List<string[]>> records = ReadRecords(from);
                File.WriteAllBytes(to, ToMarcXml(records));
                return records.Count;
            }, out error);
        }

        // mode: 1 and 2 UTF-8, 3 MARC-8.
        public int ReadMARCXMLtoMARC(ref string source, ref string dest, ref string xslt, bool b, out int error, int mode)
        {
            string from = source, to = dest, stylesheet = xslt;
            // FromMarcXml marks every record as UTF-8, so Convert leaves them alone unless MARC-8
            // is asked for. An XSLT used here must output MARCXML in the slim namespace, or no
            // records are found.
            return Run(() => WriteMarc(to, FromMarcXml(Transform(File.ReadAllBytes(from), stylesheet)), mode), out error);
        }

        public int ReadMARCtoXML(ref string source, ref string dest, ref string xslt, bool b, out int error)
        {
            string from = source, to = dest, stylesheet = xslt;
            return Run(() =>
            {
                List<List<string[]>> records = ReadRecords(from);
                // The MARCXML is built first and then transformed, so the XSLT sees UTF-8 text in
                // the slim namespace.
                File.WriteAllBytes(to, Transform(ToMarcXml(records), stylesheet));
                return records.Count;
            }, out error);
        }

        public int ReadXMLtoMARC(ref string source, ref string dest, ref string xslt, ref string rules, bool b, out int error, int mode)
        {
            return ReadMARCXMLtoMARC(ref source, ref dest, ref xslt, b, out error, mode);
        }

        public int ReadXMLtoXML(ref string source, ref string dest, ref string xslt, out int error)
        {
            string from = source, to = dest, stylesheet = xslt;
            return Run(() =>
            {
                File.WriteAllBytes(to, Transform(File.ReadAllBytes(from), stylesheet));
                // Returns 1 for the one file written; Run turns a failure into 0.
                return 1;
            }, out error);
        }

        // source is a folder, endings the file endings to take (separated by ;, empty for all);
        // each result goes into the folder's processed_files under the same base name.
        private int Batch(string folder, string endings, string extension, Func<string, string, int> job, out int error)
        {
            return Run(() =>
            {
                if (Directory.Exists(folder) == false)
                    throw new DirectoryNotFoundException(folder + " is not a folder.");
                // processed_files is made inside the folder. GetFiles lists only the folder's own
                // files, so earlier results are not picked up again.
                string processed = Directory.CreateDirectory(Path.Combine(folder, "processed_files")).FullName;
                int files = 0;
                foreach (string file in Directory.GetFiles(folder))
                {
                    // An empty endings string splits into one empty ending, which every name ends
                    // with, so all files are taken. With .mrc;.dat only those endings match, in
                    // any letter case.
                    if (endings.Split(';').Any(e => file.ToLower().EndsWith(e.ToLower()))
                        && job(file, Path.Combine(processed, Path.GetFileNameWithoutExtension(file) + extension)) > 0)
                        files++;
                }
                return files;
            }, out error);
        }

        public int BatchProcess(ref string source, ref string dest, BATCH_FUNCTIONS f, out int error, bool b)
        {
            // In this overload dest carries the endings, and per-file error codes go into ignored
            // and are dropped. Break writes .mrk with mode 1, Make writes .mrc, and any other
            // value writes MARCXML.
            int ignored;
            if (f == BATCH_FUNCTIONS.Break)
                return Batch(source, dest, ".mrk", (from, to) => ReadMarc(ref from, ref to, out ignored, 1), out error);
            if (f == BATCH_FUNCTIONS.Make)
                return Batch(source, dest, ".mrc", (from, to) => ReadMnemonic(ref from, ref to, out ignored), out error);
            return Batch(source, dest, ".xml", (from, to) => ReadMARCXML(ref from, ref to, b, out ignored), out error);
        }

        // MARCXML, through the XSLT when one is named, to MARC.
        public int BatchProcess(ref string source, ref string dest, ref string xslt, BATCH_FUNCTIONS f, out int error, bool b)
        {
            int ignored;
            string stylesheet = xslt;
            // Each file is converted with mode 1, through the stylesheet when one is given.
            return Batch(source, dest, ".mrc", (from, to) => ReadMARCXMLtoMARC(ref from, ref to, ref stylesheet, b, out ignored, 1), out error);
        }

        public int Split_MARCFile(ref string source, ref string destFolder, int records)
        {
            if (File.Exists(source) == false)
                return -1;
            // Records are split on the record terminator only, so each chunk holds the source
            // bytes unchanged.
            List<byte[]> all = Records.Split(File.ReadAllBytes(source));
            // the console's -d has made an empty file where the folder should be
            if (File.Exists(destFolder) && new FileInfo(destFolder).Length == 0)
                File.Delete(destFolder);
            Directory.CreateDirectory(destFolder);
            int files = 0;
            // Each chunk holds up to records records and is named after the source with a
            // four-digit counter starting at 0001. Example: 2500 records at 1000 each give files
            // 0001 to 0003, the last holding 500, and the method returns 2.
            for (int i = 0; i < all.Count; i += records)
            {
                string name = Path.GetFileNameWithoutExtension(source) + "_" + (++files).ToString("D4") + ".mrc";
                File.WriteAllBytes(Path.Combine(destFolder, name), all.Skip(i).Take(records).SelectMany(r => r).ToArray());
            }
            return files - 1;
        }

        public void Join_MARCFile(ref string sources, ref string dest)
        {
            // This doesn't go through Run, so an unreadable source throws to the caller after dest
            // has already been created.
            using (FileStream stream = File.Create(dest))
            {
                // Sources are separated by | and each is trimmed. Split drops line breaks between
                // records, so the output is the records back to back.
                foreach (string source in sources.Split('|'))
                {
                    foreach (byte[] raw in Records.Split(File.ReadAllBytes(source.Trim())))
                        stream.Write(raw, 0, raw.Length);
                }
            }
        }
    }

    // The engine's form of a record, shared with the validator and the linked-data editor: {"LDR", leader},
    // then {tag, data} a field; a data field's data is its two indicators and its subfields, each behind \x1F.
    // MARC-8 data is kept as Latin-1 characters (one a byte), UTF-8 data (leader/09 'a') as text.
    internal static class Records
    {
        /// <summary>
        /// The MARC delimiters: subfield 0x1F, field terminator 0x1E, record terminator 0x1D.
        /// </summary>
        public const char Subfield = '\x1F', FieldEnd = '\x1E', RecordEnd = '\x1D';
        /// <summary>
        /// Latin-1 maps each byte to exactly one character and back, so offsets into a string made
        /// with it are byte offsets.
        /// </summary>
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public static bool IsUtf8(List<string[]> record) { return record[0][1][9] == 'a'; }

        public static bool IsControl(string tag) { return tag.StartsWith("00"); }

        // The records of a file, each up to and with its record terminator; line breaks between them are dropped.
        public static List<byte[]> Split(byte[] file)
        {
            List<byte[]> list = new List<byte[]>();
            int start = 0;
            while (start < file.Length)
            {
                // CR and LF bytes before a record are skipped. When IndexOf finds no terminator it
                // returns -1, which becomes 0, and the rest of the file is taken as the last
                // record. Example: bytes A B 0x1D CR LF C D give A B 0x1D, then C D.
                while (start < file.Length && (file[start] == '\r' || file[start] == '\n'))
                    start++;
                int end = Array.IndexOf(file, (byte)RecordEnd, start) + 1;
                if (end == 0)
                    end = file.Length;
                if (end > start)
                {
                    byte[] raw = new byte[end - start];
                    Array.Copy(file, start, raw, 0, raw.Length);
                    list.Add(raw);
                }
                start = end;
            }
            return list;
        }

        /// <summary>
        /// Reads a fixed-width decimal, or returns -1 when the string is too short or any character
        /// is not a digit, so callers test with &lt; 0.
        /// </summary>
        static int Number(string s, int start, int length)
        {
            if (s.Length < start + length)
                return -1;
            for (int i = start; i < start + length; i++)
            {
                if (s[i] < '0' || s[i] > '9')
                    return -1;
            }
            return int.Parse(s.Substring(start, length));
        }

        // Returns the record's first structural problem, or null; the fields are read as far as the directory allows.
        public static string Parse(byte[] raw, out List<string[]> record)
        {
            record = null;
            string s = Latin1.GetString(raw);
            int length = Number(s, 0, 5), baseAddress = Number(s, 12, 5);
            // The tests run in order and the first failure is kept, but reading continues. The
            // base address is the 24 leader characters, 12 per directory entry, and 1 for the
            // terminator: three fields give 24 + 36 + 1 = 61, and (61 - 25) % 12 is 0.
            string problem = length < 0 ? "record length is not numeric"
                : length != s.Length ? "record length " + length + " does not match its " + s.Length + " bytes"
                : baseAddress < 0 ? "base address is not numeric"
                : (baseAddress - 25) % 12 != 0 ? "directory is not whole 12-character entries"
                : s[s.Length - 1] != RecordEnd ? "record does not end with the record terminator" : null;
            // Only here is record left null. Short-circuiting keeps s[baseAddress - 1] in range,
            // and a non-numeric address (-1) also ends up here.
            if (baseAddress < 25 || baseAddress > s.Length || s[baseAddress - 1] != FieldEnd)
                return problem ?? "directory does not end at base address " + baseAddress;
            record = new List<string[]> { new[] { "LDR", s.Substring(0, 24) } };
            Encoding encoding = s[9] == 'a' ? Encoding.UTF8 : Latin1;
            // Entries are read while a full 12 characters fit before the terminator at baseAddress
            // - 1; with base 61 they start at 24, 36 and 48.
            for (int entry = 24; entry + 12 < baseAddress; entry += 12)
            {
                string tag = s.Substring(entry, 3);
                int fieldLength = Number(s, entry + 3, 4), start = Number(s, entry + 7, 5);
                // The field, its terminator included, must end before the record terminator, which
                // is the string's last character.
                if (fieldLength < 1 || start < 0 || baseAddress + start + fieldLength > s.Length - 1)
                    return problem ?? "directory entry of " + tag + " points outside the record";
                if (s[baseAddress + start + fieldLength - 1] != FieldEnd)
                    return problem ?? "field " + tag + " does not end with the field terminator";
                // Tag and offsets come from the Latin-1 string, but the field bytes, minus their
                // terminator, are decoded as UTF-8 when leader position 9 is a.
                record.Add(new[] { tag, encoding.GetString(raw, baseAddress + start, fieldLength - 1) });
            }
            return problem;
        }

        // Computes record length, base address and directory.
        public static byte[] Build(List<string[]> record)
        {
            Encoding encoding = IsUtf8(record) ? Encoding.UTF8 : Latin1;
            StringBuilder directory = new StringBuilder();
            MemoryStream body = new MemoryStream();
            foreach (string[] field in record.Skip(1))
            {
                byte[] data = encoding.GetBytes(field[1] + FieldEnd);
                directory.Append(field[0]).Append(data.Length.ToString("D4")).Append(body.Length.ToString("D5"));
                body.Write(data, 0, data.Length);
            }
            // The base address counts leader, directory and the terminator after it; the record
            // length adds the body and the record terminator. Example: a single 001 holding abc is
            // 4 bytes with its terminator, with a 12-character directory, so base 37 and length
            // 42.
            int baseAddress = 24 + directory.Length + 1;
            string leader = record[0][1];
            // Only leader positions 0-4 and 12-16 are replaced. Position 9 is kept, and it already
            // chose the field encoding above.
            leader = (baseAddress + body.Length + 1).ToString("D5") + leader.Substring(5, 7) + baseAddress.ToString("D5") + leader.Substring(17);
            body.WriteByte((byte)RecordEnd);
            return Latin1.GetBytes(leader + directory + FieldEnd).Concat(body.ToArray()).ToArray();
        }

        // mode: 2 and 4 to UTF-8, 3 and 5 to MARC-8, others as it is.
        public static List<string[]> Convert(List<string[]> record, int mode)
        {
            bool toUtf8 = mode == 2 || mode == 4;
            // When no conversion is asked for, or the record is already in the target set, the
            // same list is returned rather than a copy, so changes to the result reach the input.
            if ((toUtf8 || mode == 3 || mode == 5) == false || IsUtf8(record) == toUtf8)
                return record;
            string leader = record[0][1];
            // Leader position 9 becomes a for UTF-8 or a blank for MARC-8; lengths are left for
            // Build.
            List<string[]> result = new List<string[]> { new[] { "LDR", leader.Substring(0, 9) + (toUtf8 ? 'a' : ' ') + leader.Substring(10) } };
            foreach (string[] field in record.Skip(1))
                result.Add(new[] { field[0], toUtf8 ? Marc8.ToUnicode(field[1]) : Marc8.FromUnicode(field[1]) });
            return result;
        }

        // The mnemonic text form: =TAG  data, blanks of leader, control fields and indicators as \, subfields behind $.
        public static List<string> ToMnemonic(List<string[]> record, bool mnemonics)
        {
            bool marc8 = IsUtf8(record) == false;
            List<string> lines = new List<string>();
            foreach (string[] field in record)
            {
                string data = field[1];
                // In the leader and control fields every blank becomes a backslash. In data fields
                // only the two indicators do, so blanks inside subfields stay.
                if (field[0] == "LDR" || IsControl(field[0]))
                    data = (mnemonics ? Marc8.Encode(data, marc8) : data).Replace(' ', '\\');
                else
                {
                    string indicators = data.Substring(0, Math.Min(2, data.Length));
                    string rest = data.Substring(indicators.Length);
                    // When mnemonics is set, Marc8.Encode runs on the subfield text before the
                    // delimiters become $.
                    data = indicators.Replace(' ', '\\') + (mnemonics ? Marc8.Encode(rest, marc8) : rest).Replace(Subfield, '$');
                }
                lines.Add("=" + field[0] + "  " + data);
            }
            return lines;
        }

        // The inverse of ToMnemonic; null for lines that don't start with =LDR.
        public static List<string[]> FromMnemonic(List<string> lines)
        {
            if (lines[0].StartsWith("=LDR") == false)
                return null;
            // Data starts after =LDR and two spaces. Padding on both sides yields exactly 24
            // characters, even for a short or missing leader.
            string leader = (lines[0] + "      ").Substring(6).Replace('\\', ' ').PadRight(24).Substring(0, 24);
            bool marc8 = leader[9] != 'a';
            List<string[]> record = new List<string[]> { new[] { "LDR", leader } };
            foreach (string line in lines.Skip(1))
            {
                // Lines that are too short or don't start with = are skipped. Data begins at
                // position 6, after the tag and two spaces.
                if (line.Length < 4 || line[0] != '=')
                    continue;
                string tag = line.Substring(1, 3), data = line.Length > 6 ? line.Substring(6) : "";
                if (IsControl(tag))
                    data = Marc8.Decode(data.Replace('\\', ' '), marc8);
                else
                {
                    string indicators = data.Substring(0, Math.Min(2, data.Length));
                    // Indicators are padded to two, so a field written with one indicator reads as
                    // that indicator followed by a blank.
                    data = indicators.Replace('\\', ' ').PadRight(2) + Marc8.Decode(data.Substring(indicators.Length).Replace('$', Subfield), marc8);
                }
                record.Add(new[] { tag, data });
            }
            return record;
        }

        // The lines of each record of a .mrk file: a record starts at =LDR and ends at a blank line.
        public static List<List<string>> ReadMnemonicLines(string source)
        {
            List<List<string>> records = new List<List<string>>();
            List<string> current = null;
            foreach (string line in File.ReadAllLines(source, Encoding.UTF8))
            {
                if (line.Trim().Length == 0)
                {
                    current = null;
                    continue;
                }
                // A record starts after a blank line or at any =LDR line, so two records with no
                // blank line between them still split. Lines after a blank line that don't start
                // with =LDR form a record that FromMnemonic rejects.
                if (current == null || line.StartsWith("=LDR"))
                {
                    current = new List<string>();
                    records.Add(current);
                }
                current.Add(line);
            }
            return records;
        }
    }
}
