using System;
using System.Net;
using System.Xml;

namespace melinked_data
{
    // The look-ups of the linked-data services, each a plain HTTP GET to a base address that the profile holds.
    // Each returns the URI found, or null when the service knows no match or can't be reached.
    public class Services
    {
        private readonly string idloc, viaf, classify;

        public Services(string idloc, string viaf, string classify)
        {
            // A trailing slash is cut so that joining a path that starts with "/" gives one slash,
            // not two.
            this.idloc = idloc.TrimEnd('/');
            this.viaf = viaf.TrimEnd('/');
            this.classify = classify.TrimEnd('/');
        }

        private static HttpWebResponse Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed because id.loc.gov's label service can answer with a
            // redirect whose Location header is itself the URI; following it would lose that
            // header.
            request.AllowAutoRedirect = false;
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // A status outside 2xx also arrives here. Its response is closed so the connection
                // is freed, and any failure becomes null.
                if (e.Response != null)
                    e.Response.Close();
                return null;
            }
        }

        private static string Find(string url, string xpath)
        {
            using (HttpWebResponse response = Get(url))
            {
                if (response == null)
                    return null;
                XmlDocument document = new XmlDocument();
                document.Load(response.GetResponseStream());
                XmlNode node = document.SelectSingleNode(xpath);
                // For an attribute such as @owi, Value is its text. For an element, Value is null,
                // so InnerText is taken instead.
                return node == null ? null : node.Value ?? node.InnerText;
            }
        }

        // id.loc.gov's known-label service: the URI is in X-Uri, else in the redirect's Location.
        public string IdLoc(string vocabulary, string label)
        {
            using (HttpWebResponse response = Get(idloc + "/" + vocabulary + "/label/" + Uri.EscapeDataString(label)))
                return response == null ? null : response.Headers["X-Uri"] ?? response.Headers["Location"];
        }

        // VIAF's SRU search in one source index, or in all when index is "".
        public string Viaf(string label, string index)
        {
            string query = "local.names all \"" + label + "\"" + (index == "" ? "" : " and local.sources any \"" + index + "\"");
            string id = Find(viaf + "/viaf/search?query=" + Uri.EscapeDataString(query) + "&maximumRecords=1&httpAccept=application/xml",
                "//*[local-name()='viafID']");
            return id == null ? null : "http://viaf.org/viaf/" + id;
        }

        // OCLC Classify: the work of an OCLC number.
        public string OclcWork(string number)
        {
            string owi = Find(classify + "/classify2/Classify?oclc=" + Uri.EscapeDataString(number) + "&summary=true",
                "//*[local-name()='work']/@owi");
            return owi == null ? null : "http://worldcat.org/entity/work/id/" + owi;
        }
    }
}
