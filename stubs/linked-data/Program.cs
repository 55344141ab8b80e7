// Stand-in for the linked-data services that -buildlinks asks, which can't be reached from here:
// id.loc.gov's known-label service, VIAF's SRU search and OCLC Classify. It answers their three requests
// on 127.0.0.1 from headings.tsv beside it, whose rows are: idloc, vocabulary, label, URI;
// viaf, source index, label, VIAF id; classify, OCLC number, owi. Labels match with case and closing
// punctuation aside. Usage: mono linked-data.exe PORT
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Loads headings.tsv into one lookup keyed by trimmed, lower-cased fields, then answers requests
/// one at a time: a known label with a 303 redirect carrying X-Uri, and a VIAF or Classify query
/// with small XML. Unlike VIAF, which can return many full cluster records, this stub returns at
/// most one record holding only its viafID.
/// </summary>
static class Program
{
    static readonly Dictionary<string, string> Known = new Dictionary<string, string>();

    static string Key(IEnumerable<string> parts)
    {
        return string.Join("\t", parts.Select(p => p.Trim().TrimEnd('.', ',', ';', ':', '/', ' ').ToLowerInvariant()));
    }

    static void Main(string[] args)
    {
        foreach (string line in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "headings.tsv")))
        {
            string[] row = line.Split('\t');
            Known[Key(row.Take(row.Length - 1))] = row.Last();
            if (row[0] == "viaf")
                Known[Key(new[] { "viaf", "", row[2] })] = row.Last();
        }
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
        while (true)
            Answer(listener.GetContext());
    }

    static void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath, value = null, body = null;
        HttpListenerResponse response = context.Response;
        int label = path.IndexOf("/label/");
        if (label > 0)
        {
            if (Known.TryGetValue(Key(new[] { "idloc", path.Substring(1, label - 1), Uri.UnescapeDataString(path.Substring(label + 7)) }), out value))
            {
                response.StatusCode = 303;
                response.Headers["X-Uri"] = value;
                response.RedirectLocation = value;
            }
            else
                response.StatusCode = 404;
        }
        else if (path == "/viaf/search")
        {
            Match query = Regex.Match(context.Request.QueryString["query"] ?? "", "local\\.names all \"([^\"]*)\"(?: and local\\.sources any \"([^\"]*)\")?");
            bool found = query.Success && Known.TryGetValue(Key(new[] { "viaf", query.Groups[2].Value, query.Groups[1].Value }), out value);
            body = "<searchRetrieveResponse xmlns=\"http://www.loc.gov/zing/srw/\"><numberOfRecords>" + (found ? 1 : 0) + "</numberOfRecords>"
                + (found ? "<records><record><recordData><VIAFCluster xmlns=\"http://viaf.org/viaf/terms#\"><viafID>" + value
                + "</viafID></VIAFCluster></recordData></record></records>" : "") + "</searchRetrieveResponse>";
        }
        else if (path == "/classify2/Classify")
        {
            bool found = Known.TryGetValue(Key(new[] { "classify", context.Request.QueryString["oclc"] ?? "" }), out value);
            body = "<classify xmlns=\"http://classify.oclc.org\"><response code=\"" + (found ? "0\"/><work owi=\"" + value + "\"/>" : "102\"/>") + "</classify>";
        }
        else
            response.StatusCode = 404;
        if (body != null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.ContentType = "application/xml";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        response.Close();
    }
}
