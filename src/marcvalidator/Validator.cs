/*
 * Checks MARC and mnemonic files for structural problems, and checks records against a
 * tab-separated rules file. Each check collects one message per problem into a list, and
 * WriteReport turns that list into a temporary report file. CheckFile splits and parses binary
 * records through Records, and ValidateMnemonic checks the text lines of each .mrk record.
 * Validate_Tags reads either form into the engine's field lists, and CheckRecord then tests them
 * against the rules that ReadRules built. Every message starts with the prefix from Name, which
 * numbers records from 1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using mengine60;

namespace marcvalidator
{
    // The MARC Validator: structure checks of MARC and mnemonic files, and checks of records against a rules file.
    // Each writes a plain-text report: one line a problem, then how many records were read and how many are bad.
    public class Validator
    {
        /// <summary>
        /// One field's rules: whether the field may repeat, the characters allowed in each
        /// indicator (null leaves that indicator unchecked) and, for each subfield code, whether
        /// that subfield may repeat.
        /// </summary>
        private class Rule
        {
            public bool Repeatable;
            public string[] Indicators = new string[2];
            public Dictionary<char, bool> Subfields = new Dictionary<char, bool>();
        }

        /// <summary>
        /// Appends the summary line to the caller's own list, so this must be the last use of that
        /// list. The lines are written in Windows-1252 to a new temporary file, and its path is
        /// returned.
        /// </summary>
        private static string WriteReport(List<string> problems, int records, int bad)
        {
            string report = Path.GetTempFileName();
            problems.Add(records + " records read, " + bad + " with errors.");
            File.WriteAllLines(report, problems, Encoding.GetEncoding(1252));
            return report;
        }

        /// <summary>
        /// For example, record 3 with 001 ocm123 gives "Record 3 (001 ocm123): ". Without a 001 the
        /// parenthesis is left out.
        /// </summary>
        private static string Name(int number, string control001)
        {
            return "Record " + number + (control001 == null ? "" : " (001 " + control001 + ")") + ": ";
        }

        private static string Name(int number, List<string[]> record)
        {
            // A record that failed to parse can be null, and then only the number is shown. When
            // there are several 001 fields, the first one is used.
            string[] field = record == null ? null : record.FirstOrDefault(f => f[0] == "001");
            return Name(number, field == null ? null : field[1]);
        }

        public string[] CheckFile(string source, bool clean)
        {
            List<string> problems = new List<string>();
            List<byte[]> sound = new List<byte[]>(), bad = new List<byte[]>();
            foreach (byte[] raw in Records.Split(File.ReadAllBytes(source)))
            {
                List<string[]> record;
                // The record number counts all records read so far, sound or bad, plus one. The
                // raw bytes go unchanged into one of the two lists.
                string problem = Records.Parse(raw, out record);
                if (problem != null)
                    problems.Add(Name(sound.Count + bad.Count + 1, record) + problem);
                (problem == null ? sound : bad).Add(raw);
            }
            string report = WriteReport(problems, sound.Count + bad.Count, bad.Count);
            if (clean == false)
                return new[] { report };
            // Both files go beside the source, named after its full name plus a suffix, and each
            // holds raw records in their original order. The array lists the report first, then
            // the error file and the clean file.
            string errorFile = source + "_errors_rev.mrc", cleanFile = source + "_clean_rev.mrc";
            File.WriteAllBytes(errorFile, bad.SelectMany(r => r).ToArray());
            File.WriteAllBytes(cleanFile, sound.SelectMany(r => r).ToArray());
            return new[] { report, errorFile, cleanFile };
        }

        private static bool IsIndicator(char c)
        {
            return char.IsDigit(c) || (c >= 'a' && c <= 'z') || c == '\\';
        }

        private static string CheckLine(string line)
        {
            // The length test runs first so the Substring calls stay inside a short line. A valid
            // line looks like =245  10$aTitle, with the tag at positions 1 to 3 and the data from
            // position 6.
            if (line.Length < 6 || line[0] != '=' || line.Substring(4, 2) != "  ")
                return "not =, a 3-character tag, two spaces and data";
            string data = line.Substring(6);
            if (Records.IsControl(line.Substring(1, 3)))
                return data.Contains("$") ? "control field holds $" : null;
            // A data field needs at least four characters: two indicators, the $ and one code. So
            // both =245  10Title and =245  1$a fail.
            if (data.Length < 4 || IsIndicator(data[0]) == false || IsIndicator(data[1]) == false || data[2] != '$')
                return "data field does not start with two indicators, $ and a subfield code";
            return null;
        }

        public string ValidateMnemonic(string source, bool clean)
        {
            List<string> problems = new List<string>(), sound = new List<string>(), bad = new List<string>();
            List<List<string>> records = Records.ReadMnemonicLines(source);
            int badRecords = 0;
            for (int n = 0; n < records.Count; n++)
            {
                List<string> lines = records[n];
                string control001 = lines.FirstOrDefault(l => l.StartsWith("=001  "));
                string name = Name(n + 1, control001 == null ? null : control001.Substring(6));
                int before = problems.Count;
                // A leader line is 30 characters: the six of "=LDR  " and the 24 of the leader.
                // lines[0] always exists, because ReadMnemonicLines only starts a record with a
                // line in it.
                if (lines[0].StartsWith("=LDR  ") == false || lines[0].Length != 30)
                    problems.Add(name + "no =LDR line of 24 characters");
                foreach (string line in lines.Skip(1))
                {
                    string problem = CheckLine(line);
                    if (problem != null)
                        problems.Add(name + problem + ": " + line);
                }
                // A record is bad when it added any message. Its lines go to the bad list,
                // followed by a blank line that keeps records apart in the written file.
                if (problems.Count > before)
                    badRecords++;
                (problems.Count == before ? sound : bad).AddRange(lines.Concat(new[] { "" }));
            }
            if (clean)
            {
                File.WriteAllLines(source + "_clean_rev.mrk", sound, new UTF8Encoding(false));
                File.WriteAllLines(source + "_errors_rev.mrk", bad, new UTF8Encoding(false));
            }
            return WriteReport(problems, records.Count, badRecords);
        }

        // The rules file: a field line TAG<tab>R|NR<tab>name; under it optional ind1<tab>values<tab>name and
        // ind2<tab>values<tab>name lines (the allowed characters, "blank" for a blank) and subfield lines
        // code<tab>R|NR<tab>name; a blank line ends the field.
        private static Dictionary<string, Rule> ReadRules(string rules)
        {
            Dictionary<string, Rule> fields = new Dictionary<string, Rule>();
            Rule current = null;
            foreach (string line in File.ReadAllLines(rules))
            {
                // A tab is appended so parts[1] exists even on a line without one. There it is
                // empty, and the field or subfield reads as not repeatable.
                string[] parts = (line + "\t").Split('\t');
                // A blank line closes the current field, and the next non-blank line starts a new
                // field; a tag given twice keeps only its last rule. Indicator lines store their
                // allowed characters, with the word blank turned into a space so a blank indicator
                // matches. Any other line is a subfield, keyed by its first character.
                if (line.Trim().Length == 0)
                    current = null;
                else if (current == null)
                    fields[parts[0]] = current = new Rule { Repeatable = parts[1] == "R" };
                else if (parts[0] == "ind1" || parts[0] == "ind2")
                    current.Indicators[parts[0] == "ind1" ? 0 : 1] = parts[1].Replace("blank", " ");
                else
                    current.Subfields[parts[0][0]] = parts[1] == "R";
            }
            return fields;
        }

        private static IEnumerable<string> CheckRecord(List<string[]> record, Dictionary<string, Rule> rules)
        {
            HashSet<string> tags = new HashSet<string>();
            // The leader is skipped. Because this is an iterator, nothing is checked until the
            // caller enumerates it.
            foreach (string[] field in record.Skip(1))
            {
                Rule rule;
                // Two spaces are appended so data[0] and data[1] exist even when a field is
                // shorter than its indicators.
                string tag = field[0], data = field[1] + "  ";
                if (rules.TryGetValue(tag, out rule) == false)
                {
                    yield return "field " + tag + " is not defined";
                    continue;
                }
                // The set holds each tag once, so the second and every later occurrence of a
                // non-repeatable field is reported.
                if (tags.Add(tag) == false && rule.Repeatable == false)
                    yield return "field " + tag + " is not repeatable but repeats";
                if (Records.IsControl(tag))
                    continue;
                for (int i = 0; i < 2; i++)
                {
                    if (rule.Indicators[i] != null && rule.Indicators[i].IndexOf(data[i]) < 0)
                        yield return tag + " indicator " + (i + 1) + " '" + data[i] + "' is not allowed";
                }
                // Codes are tracked per field, so subfield repeatability is judged within one
                // field, not across the record.
                HashSet<char> codes = new HashSet<char>();
                // The part before the first delimiter holds the indicators and is skipped. Empty
                // parts, from two delimiters in a row, are skipped as well.
                foreach (string subfield in field[1].Split(Records.Subfield).Skip(1).Where(s => s.Length > 0))
                {
                    bool repeatable;
                    // An undefined code is reported at every occurrence and is never added to
                    // codes.
                    if (rule.Subfields.TryGetValue(subfield[0], out repeatable) == false)
                        yield return "subfield $" + subfield[0] + " is not defined for " + tag;
                    else if (codes.Add(subfield[0]) == false && repeatable == false)
                        yield return "subfield $" + subfield[0] + " of " + tag + " is not repeatable but repeats";
                }
            }
        }

        public string Validate_Tags(string rules, string source, bool isMarc, out int count)
        {
            Dictionary<string, Rule> fields = ReadRules(rules);
            List<string> problems = new List<string>();
            List<List<string[]>> records = new List<List<string[]>>();
            List<string> readProblems = new List<string>();
            if (isMarc)
            {
                foreach (byte[] raw in Records.Split(File.ReadAllBytes(source)))
                {
                    List<string[]> record;
                    readProblems.Add(Records.Parse(raw, out record));
                    records.Add(record);
                }
            }
            else
            {
                foreach (List<string> lines in Records.ReadMnemonicLines(source))
                {
                    List<string[]> record = Records.FromMnemonic(lines);
                    readProblems.Add(record == null ? "no =LDR line" : null);
                    records.Add(record);
                }
            }
            count = 0;
            for (int n = 0; n < records.Count; n++)
            {
                // A record with a read problem is reported with that problem alone and is not
                // checked against the rules.
                List<string> found = readProblems[n] != null ? new List<string> { readProblems[n] } : CheckRecord(records[n], fields).ToList();
                // AddRange runs the Select at once, so each prefix uses the current n.
                problems.AddRange(found.Select(p => Name(n + 1, records[n]) + p));
                if (found.Count > 0)
                    count++;
            }
            return WriteReport(problems, records.Count, count);
        }
    }
}
