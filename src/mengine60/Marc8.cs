/*
 * Converts MARC record text between MARC-8 bytes, Unicode and the braced mnemonics of .mrk text,
 * all from one table of ANSEL rows. The static constructor turns the table into four look-ups
 * (byte to mnemonic and back, byte to Unicode and back) before any method runs. Encode and Decode
 * swap single characters and {name} mnemonics. ToUnicode and FromUnicode convert whole strings and
 * also move combining marks, which MARC-8 writes before their letter and Unicode after it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace mengine60
{
    // MARC-8's Extended Latin (ANSEL) set as the MARC 21 code tables give it: byte, LC mnemonic, Unicode.
    // MARC-8's other script sets are left out. A MARC-8 byte travels as the Latin-1 character of the same value.
    internal static class Marc8
    {
        /// <summary>
        /// Each row is a hex byte, a mnemonic and a hex Unicode value, separated by single spaces.
        /// The three ASCII rows give $, { and } their own mnemonics, so data can hold them without
        /// being read as a subfield delimiter or a mnemonic.
        /// </summary>
        static readonly string[] Table = {
            "24 dollar 0024", "7B lcub 007B", "7D rcub 007D",
            "A1 Lstrok 0141", "A2 Ostrok 00D8", "A3 Dstrok 0110", "A4 THORN 00DE", "A5 AElig 00C6", "A6 OElig 0152",
            "A7 softsign 02B9", "A8 middot 00B7", "A9 flat 266D", "AA reg 00AE", "AB plusmn 00B1", "AC Ohorn 01A0",
            "AD Uhorn 01AF", "AE mlrhring 02BC", "B0 mllhring 02BB", "B1 lstrok 0142", "B2 ostrok 00F8", "B3 dstrok 0111",
            "B4 thorn 00FE", "B5 aelig 00E6", "B6 oelig 0153", "B7 hardsign 02BA", "B8 inodot 0131", "B9 pound 00A3",
            "BA eth 00F0", "BC ohorn 01A1", "BD uhorn 01B0", "C0 deg 00B0", "C1 scriptl 2113", "C2 phono 2117",
            "C3 copy 00A9", "C4 sharp 266F", "C5 iquest 00BF", "C6 iexcl 00A1", "C7 eszett 00DF", "C8 euro 20AC",
            "E0 hooka 0309", "E1 grave 0300", "E2 acute 0301", "E3 circ 0302", "E4 tilde 0303", "E5 macr 0304",
            "E6 breve 0306", "E7 dot 0307", "E8 uml 0308", "E9 caron 030C", "EA ring 030A", "EB llig FE20",
            "EC rlig FE21", "ED rcommaa 0315", "EE dblac 030B", "EF candra 0310", "F0 cedil 0327", "F1 ogon 0328",
            "F2 dotb 0323", "F3 dbldotb 0324", "F4 ringb 0325", "F5 dblunder 0333", "F6 under 0332", "F7 commab 0326",
            "F8 rcedil 031C", "F9 breveb 032E", "FA ldbltil FE22", "FB rdbltil FE23", "FE commaa 0313"
        };

        static readonly Dictionary<char, string> ByteToName = new Dictionary<char, string>();
        static readonly Dictionary<string, char> NameToByte = new Dictionary<string, char>();
        static readonly Dictionary<char, char> ByteToUnicode = new Dictionary<char, char>();
        static readonly Dictionary<char, char> UnicodeToByte = new Dictionary<char, char>();
        /// <summary>
        /// Only letters may stand between the braces, so {acute} is a mnemonic but {} and {x1} stay
        /// plain text.
        /// </summary>
        static readonly Regex Mnemonic = new Regex(@"\{([A-Za-z]+)\}");

        static Marc8()
        {
            foreach (string row in Table)
            {
                string[] p = row.Split(' ');
                char b = (char)Convert.ToInt32(p[0], 16), u = (char)Convert.ToInt32(p[2], 16);
                ByteToName[b] = p[1];
                NameToByte[p[1]] = b;
                ByteToUnicode[b] = u;
                UnicodeToByte[u] = b;
            }
        }

        // $, { and } always; in a MARC-8 record every byte above 0x7F that has a mnemonic.
        public static string Encode(string data, bool marc8)
        {
            StringBuilder sb = new StringBuilder();
            string name;
            foreach (char c in data)
            {
                // When marc8 is false only the three ASCII rows apply, because in a Unicode record
                // U+00E2 is the letter â and not the MARC-8 acute byte E2.
                if ((marc8 || c < 0x80) && ByteToName.TryGetValue(c, out name))
                    sb.Append('{').Append(name).Append('}');
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static string Decode(string text, bool marc8)
        {
            return Mnemonic.Replace(text, m =>
            {
                char b;
                // An unknown name keeps its braces and its text unchanged.
                if (!NameToByte.TryGetValue(m.Groups[1].Value, out b))
                    return m.Value;
                // {acute} becomes byte E2 for a MARC-8 record, or combining U+0301 otherwise.
                return (marc8 ? b : ByteToUnicode[b]).ToString();
            });
        }

        // MARC-8 puts combining marks before their letter, Unicode after it.
        public static string ToUnicode(string s)
        {
            StringBuilder sb = new StringBuilder(), marks = new StringBuilder();
            foreach (char c in s)
            {
                char u;
                if (!ByteToUnicode.TryGetValue(c, out u))
                    u = c;
                // Only mapped bytes from E0 up count as marks. They wait in marks until the next
                // base character, so E2 followed by e gives e and U+0301, which FormC turns into
                // é.
                if (c >= 0xE0 && u != c)
                {
                    marks.Append(u);
                    continue;
                }
                sb.Append(u).Append(marks);
                marks.Clear();
            }
            // Marks with no base character after them are kept at the end.
            return sb.Append(marks).ToString().Normalize(NormalizationForm.FormC);
        }

        // A letter that MARC-8 lacks is taken apart into letter and marks; what still has no byte is written &#xHHHH;.
        public static string FromUnicode(string s)
        {
            StringBuilder sb = new StringBuilder();
            int insert = 0;
            foreach (char c in s.Normalize(NormalizationForm.FormC))
            {
                // A character with no byte of its own is split by FormD, so ộ gives o, U+0323 and
                // U+0302.
                string parts = c < 0x80 || UnicodeToByte.ContainsKey(c) ? c.ToString() : c.ToString().Normalize(NormalizationForm.FormD);
                foreach (char x in parts)
                {
                    char b;
                    if (!UnicodeToByte.TryGetValue(x, out b))
                        b = x < 0x80 ? x : '\0';
                    if (b >= 0xE0)
                    {
                        // insert points just before the last base character written, and adding
                        // one after each mark keeps several marks in their order: ộ becomes bytes
                        // F2, E3, then o.
                        sb.Insert(insert++, b);
                        continue;
                    }
                    insert = sb.Length;
                    sb.Append(b != '\0' ? b.ToString() : "&#x" + ((int)x).ToString("X4") + ";");
                }
            }
            return sb.ToString();
        }
    }
}
