/*
 * Adds $0 URIs to the headings of mnemonic records, and optionally a 758 field carrying an OCLC
 * work URI. A profile XML supplies the lookup URLs in its service elements. Its field elements
 * give, per tag, the label subfields, the vocabulary and an optional source code. BuildLinks reads
 * records through the engine's Records helpers and builds each label with Label. It gets URIs from
 * melinked_data.Services, appends them with AddUri, and writes every record back in mnemonic form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using mengine60;

namespace meedit60
{
    public delegate void ProcessedRecord(object sender, EventArgs e);

    // The record editor's linked-data work: adds $0 URIs to the headings of mnemonic (.mrk) records.
    public class meedit60
    {
        public event ProcessedRecord UpdateStatus;

        // Where the console keeps the profile: the user's marcedit/configs when that folder exists, else shadow/configs beside the program.
        private static string ProfilePath()
        {
            string user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "marcedit");
            string folder = Directory.Exists(user) ? user : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shadow");
            return Path.Combine(folder, "configs", "linked_data_profile.xml");
        }

        // The label of a heading: its profile's subfields, subdivisions ($v $x $y $z) joined by --, closing punctuation dropped.
        private static string Label(string data, string codes, bool marc8)
        {
            char[] closing = { '.', ',', ';', ':', '/', ' ' };
            string label = "";
            // A length above 1 keeps only subfields with text after the code. Example with codes
            // adx: $aSmith, John,$d1900-1980.$xLetters. gives Smith, John, 1900-1980--Letters. The
            // period before $x is trimmed ahead of the --, and the last one by the final TrimEnd.
            foreach (string subfield in data.Split(Records.Subfield).Skip(1).Where(s => s.Length > 1 && codes.IndexOf(s[0]) >= 0))
            {
                if (label.Length > 0)
                    label = "vxyz".IndexOf(subfield[0]) >= 0 ? label.TrimEnd(closing) + "--" : label + " ";
                label += subfield.Substring(1).Trim();
            }
            label = label.TrimEnd(closing);
            return marc8 ? Marc8.ToUnicode(label) : label;
        }

        private static string Subfield(string data, char code)
        {
            // Returns the text of the first subfield with that code, or null when there is none.
            return data.Split(Records.Subfield).Skip(1).Where(s => s.Length > 0 && s[0] == code).Select(s => s.Substring(1)).FirstOrDefault();
        }

        private static void AddUri(string[] field, string uri)
        {
            // Nothing is appended when the lookup gave null or the field already contains a $0
            // with this exact URI.
            if (uri != null && field[1].Contains(Records.Subfield + "0" + uri) == false)
                field[1] += Records.Subfield + "0" + uri;
        }

        public string BuildLinks(string source, string dest, Hashtable options)
        {
            string profilePath = ProfilePath();
            // Returns an empty string when either file is missing, and dest after a completed run.
            if (File.Exists(profilePath) == false || File.Exists(source) == false)
                return "";
            XmlDocument profile = new XmlDocument();
            profile.Load(profilePath);
            Func<string, string> service = name => ((XmlElement)profile.SelectSingleNode("//service[@name='" + name + "']")).GetAttribute("url");
            melinked_data.Services services = new melinked_data.Services(service("idloc"), service("viaf"), service("classify"));
            // Profile field elements keyed by their tag attribute; only fields with one of these
            // tags are linked.
            Dictionary<string, XmlElement> headings = profile.SelectNodes("//field").Cast<XmlElement>().ToDictionary(e => e.GetAttribute("tag"));

            List<List<string>> output = new List<List<string>>();
            foreach (List<string> lines in Records.ReadMnemonicLines(source))
            {
                List<string[]> record = Records.FromMnemonic(lines);
                // Line groups without a first =LDR line are written back as they were.
                if (record == null)
                {
                    output.Add(lines);
                    continue;
                }
                bool marc8 = Records.IsUtf8(record) == false;
                // Fields holding no more than their two indicators are skipped, as is any heading
                // whose label comes out empty.
                foreach (string[] field in record.Skip(1).Where(f => headings.ContainsKey(f[0]) && f[1].Length > 2))
                {
                    XmlElement heading = headings[field[0]];
                    string label = Label(field[1], heading.GetAttribute("subfields"), marc8), vocabulary = heading.GetAttribute("vocabulary");
                    char group = field[0][0], thesaurus = field[1][1];
                    if (label == "")
                        continue;
                    string thesaurusCode = heading.GetAttribute("source");
                    bool name = group == '1' || group == '7';
                    // Name fields (1XX, 7XX) get an IdLoc lookup when LCID is set. Subject fields
                    // (6XX) get one when AUTOSUBJECT is set and either the second indicator is 0
                    // with no profile source, or it is 7 with $2 equal to the profile source. 3XX
                    // fields get one when F3xx is set.
                    if (name && options.ContainsKey("LCID")
                        || group == '6' && options.ContainsKey("AUTOSUBJECT") && (thesaurus == '0' && thesaurusCode == "" || thesaurus == '7' && thesaurusCode != "" && Subfield(field[1], '2') == thesaurusCode)
                        || group == '3' && options.ContainsKey("F3xx"))
                        AddUri(field, services.IdLoc(vocabulary, label));
                    if (name && options.ContainsKey("VIAF"))
                        AddUri(field, services.Viaf(label, (string)options["VIAFINDEX"]));
                }
                if (options.ContainsKey("OCLCWORKID"))
                {
                    string tag = (string)options["OCLCFIELD"];
                    // The first value of the chosen tag that matches is used: the whole control
                    // field, or else $a. Group 3 holds the digits, so (OCoLC)ocm12345 gives 12345.
                    string number = record.Skip(1).Where(f => f[0] == tag).Select(f => Records.IsControl(tag) ? f[1] : Subfield(f[1], 'a') ?? "")
                        .Select(v => Regex.Match(v.Trim(), @"^(\(OCoLC\))?(ocm|ocn)?(\d+)$")).Where(m => m.Success).Select(m => m.Groups[3].Value).FirstOrDefault();
                    string uri = number == null ? null : services.OclcWork(number);
                    if (uri != null && record.Any(f => f[0] == "758" && f[1].Contains(Records.Subfield + "1" + uri)) == false)
                    {
                        // The search starts at 1 to pass the leader. The new 758 goes before the
                        // first tag that sorts ordinally after 758, or at the end, so a record in
                        // tag order stays in order.
                        int at = record.FindIndex(1, f => string.CompareOrdinal(f[0], "758") > 0);
                        record.Insert(at < 0 ? record.Count : at, new[] { "758", "  " + Records.Subfield + "1" + uri });
                    }
                }
                output.Add(Records.ToMnemonic(record, true));
                if (UpdateStatus != null)
                    UpdateStatus(this, EventArgs.Empty);
            }
            // Every record, linked or not, is followed by a blank line, and the file is written as
            // UTF-8 without a byte-order mark.
            File.WriteAllLines(dest, output.SelectMany(r => r.Concat(new[] { "" })), new UTF8Encoding(false));
            return dest;
        }
    }
}
