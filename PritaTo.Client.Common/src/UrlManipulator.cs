/*
 * Rebuilds a URL with query parameters set through SetQueryParameter. The base URL must not
 * already contain '?'. Every read of URL, PathAndQuery, Query or ToString recomputes the result
 * from the stored base and the parameter list.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.Generic;

namespace PritaTo.Client.Common
{
    public class UrlManipulator
    {
        private string _originalUrl;
        private List<Tuple<string, string>> _queryParams;

        public UrlManipulator(string url)
        {
            _originalUrl = url;
            _queryParams = new List<Tuple<string, string>>();
        }

        /// <summary>
        /// Drops any earlier entry with the same key, compared case-sensitively, and appends the
        /// new one, so re-setting a key moves it last. A null value is stored as empty, and the
        /// method returns this for chaining.
        /// </summary>
        public UrlManipulator SetQueryParameter(string key, string value)
        {
            _queryParams.RemoveAll(kv => kv.Item1 == key);
            _queryParams.Add(new Tuple<string, string>(key, value ?? ""));
            return this;
        }

        public string URL
        {
            get
            {
                return Compute();
            }
        }

        public string PathAndQuery
        {
            get
            {
                string computed = Compute();
                if (computed.StartsWith("/"))
                {
                    return computed;
                }
                Uri uri;
                if (!Uri.TryCreate(computed, UriKind.Absolute, out uri))
                {
                    throw new InvalidOperationException("Can only get root-relative URL for absolute URLs.");
                }
                return uri.PathAndQuery;
            }
        }

        public string Query
        {
            get
            {
                string computed = Compute();
                // A root-relative URL gives its query part, the same as an absolute one. With no
                // '?', IndexOf gives -1, so the whole URL is returned.
                return computed.Substring(computed.IndexOf('?') + 1);
            }
        }

        public override string ToString()
        {
            return URL;
        }

        public static string GetPathAndQuery(string url)
        {
            return new UrlManipulator(url).PathAndQuery;
        }

        /// <summary>
        /// Percent-encodes with EscapeDataString, then turns encoded spaces into '+', so 'a
        /// b&amp;c' gives 'a+b%26c'.
        /// </summary>
        public static string QueryStringEncode(string value)
        {
            return Uri.EscapeDataString(value).Replace("%20", "+");
        }

        private string Compute()
        {
            // NameValueCollection compares keys case-insensitively, so keys that differ only in
            // case merge into one entry holding the later value.
            var qsValues = new NameValueCollection();
            if (_originalUrl.Contains('?'))
            {
                throw new NotSupportedException("URL format not supported.");
            }
            foreach (var kv in _queryParams)
            {
                qsValues[kv.Item1] = kv.Item2 ?? "";
            }
            string qs = "";
            foreach (string key in qsValues.AllKeys)
            {
                if (qs.Length > 0)
                {
                    qs += "&";
                }
                string value = qsValues[key] ?? "";
                // A null key is written as its encoded value alone, without '='.
                if (key == null)
                {
                    qs += QueryStringEncode(value);
                }
                else
                {
                    qs += QueryStringEncode(key) + "=" + QueryStringEncode(value);
                }
            }
            string computed;
            if (!String.IsNullOrEmpty(qs))
            {
                int sep = _originalUrl.IndexOf('?');
                if (sep == -1)
                {
                    sep = _originalUrl.Length;
                }
                computed = _originalUrl.Substring(0, sep) + "?" + qs;
            }
            else
            {
                computed = _originalUrl;
            }
            return computed;
        }
    }
}
