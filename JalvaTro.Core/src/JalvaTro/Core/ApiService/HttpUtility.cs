/*
 * Parses URL query strings into a string dictionary, HTML-decoding the whole query and
 * URL-decoding each name and value. The public overloads check their arguments and strip one
 * leading '?'. The internal overload then fills an HttpQSCollection, whose ToString joins the
 * pairs back as "key=value" separated by '&'.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace JalvaTro.Core.ApiService
{
    /// <summary>
    /// The .net equivalent class has not been implemented fully in xamarin
    /// that is why this class is provided. 
    /// </summary>
    public sealed class HttpUtility
    {
        private sealed class HttpQSCollection : Dictionary<string, string>
        {

            /// <summary>
            /// Keys and values are written as stored, without URL-encoding, so decoded text such as
            /// "x y" comes out with a raw space.
            /// </summary>
            public override string ToString()
            {
                if (Count == 0)
                    return "";
                StringBuilder sb = new StringBuilder();
                var keys = this.Keys;
                foreach (string key in keys)
                {
                    sb.AppendFormat("{0}={1}&", key, this[key]);
                }


                // Drops the '&' appended after the last pair.
                if (sb.Length > 0)
                    sb.Length--;

                return sb.ToString();
            }
        }

        public HttpUtility()
        {
        }

        public static Dictionary<string, string> ParseQueryString(string query)
        {
            return ParseQueryString(query, Encoding.UTF8);
        }
        public static Dictionary<string, string> ParseQueryString(string query, Encoding encoding)
        {
            if (query == null)
                throw new ArgumentNullException("query");
            if (encoding == null)
                throw new ArgumentNullException("encoding");
            // Both "" and "?" yield an empty collection without reaching the parser.
            if (query.Length == 0 || (query.Length == 1 && query[0] == '?'))
                return new HttpQSCollection();
            if (query[0] == '?')
                query = query.Substring(1);

            HttpQSCollection result = new HttpQSCollection();
            ParseQueryString(query, encoding, result);

            return result;
        }
        /// <summary>
        /// The values of a repeated name are joined with commas, so "a=1&amp;a=2" gives "1,2". Nameless
        /// pairs such as "a" in "a&amp;b=1" are skipped, since a Dictionary rejects a null key.
        /// </summary>
        internal static void ParseQueryString(string query, Encoding encoding, Dictionary<string, string> result)
        {
            if (query.Length == 0)
                return;

            // The whole query is HTML-decoded first, so "&amp;" acts as a separator. After that,
            // each name and value is URL-decoded.
            string decoded = WebUtility.HtmlDecode(query);
            int decodedLength = decoded.Length;
            int namePos = 0;
            bool first = true;
            // Because of "<=", a query ending in '&' runs one more pass with no name, which is
            // skipped before the loop ends.
            while (namePos <= decodedLength)
            {
                int valuePos = -1, valueEnd = -1;
                // Only the first '=' of a pair marks the value, so "a=b=c" gives name "a" and
                // value "b=c"; the scan stops at the next '&'.
                for (int q = namePos; q < decodedLength; q++)
                {
                    if (valuePos == -1 && decoded[q] == '=')
                    {
                        valuePos = q + 1;
                    }
                    else if (decoded[q] == '&')
                    {
                        valueEnd = q;
                        break;
                    }
                }

                if (first)
                {
                    first = false;
                    // Only for the first pair, a '?' still present after decoding is skipped as
                    // well.
                    if (decoded[namePos] == '?')
                        namePos++;
                }

                string name;
                if (valuePos == -1)
                {
                    name = null;
                    valuePos = namePos;
                }
                else
                {
                    name = WebUtility.UrlDecode(decoded.Substring(namePos, valuePos - namePos - 1));
                }
                if (valueEnd < 0)
                {
                    // With no further '&', this pair runs to the end of the string, and namePos -1
                    // ends the loop below.
                    namePos = -1;
                    valueEnd = decoded.Length;
                }
                else
                {
                    namePos = valueEnd + 1;
                }
                // For "a=1&b=x%20y", the first pass sets valuePos 2 and valueEnd 3, giving a=1 and
                // namePos 4. The second pass finds '=' at 5 and no '&', so its value runs to the
                // end and decodes to "x y".
                string value = WebUtility.UrlDecode(decoded.Substring(valuePos, valueEnd - valuePos));

                if (name != null)
                    result[name] = result.TryGetValue(name, out var earlier) ? earlier + "," + value : value;
                if (namePos == -1)
                    break;
            }
        }
    }
}
