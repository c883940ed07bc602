/*
 * Wraps a single shared HttpClient for the data layer's server calls: GETs and POSTs that return
 * the reply's text and throw on failure, a POST variant that turns any failure into "", and a
 * blocking byte download that reports success through its return value. It also builds the
 * download address of a FileData record, extracts searchable text from plain-text and HTML
 * documents, and flattens an exception chain into one message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Data
{
    public static class Util
    {
        /// <summary>
        /// Every request in this class goes through this one client, so its connections are reused
        /// rather than opened anew for each call.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The reply's text; throws when the server can't be reached or refuses.
        /// </summary>
        public static async Task<string> GetStringAsync(string url)
        {
            using (var resp = await client.GetAsync(url).ConfigureAwait(false))
            {
                // Any non-2xx status throws HttpRequestException here, before the body is read.
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        internal static async Task<string> SendAsync(string url, string body, string contentType)
        {
            // A null body is posted as empty content rather than failing.
            using (var content = new StringContent(body ?? "", Encoding.UTF8, contentType))
            using (var resp = await client.PostAsync(url, content).ConfigureAwait(false))
            {
                resp.EnsureSuccessStatusCode();
                return await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The reply's text, or "" when the post failed.
        /// </summary>
        public static async Task<string> PostAsync(string url, string body, string contentType)
        {
            try
            {
                return await SendAsync(url, body, contentType).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Every failure becomes "", whether it is a network error or a non-success status
                // thrown by SendAsync, so a caller cannot tell an empty reply from a failed post.
                return "";
            }
        }

        public static bool DownloadFromUrl(string url, out byte[] data)
        {
            data = null;
            try
            {
                // This blocks the calling thread on the asynchronous GET. A non-success status
                // leaves data null without throwing.
                using (var resp = client.GetAsync(url).GetAwaiter().GetResult())
                {
                    if (resp.IsSuccessStatusCode)
                        data = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                }
            }
            catch (Exception) { }
            // The result is true only when a body was read; any exception is swallowed and gives
            // false.
            return data != null;
        }

        public static string GetFileUrl(string serverUrl, FileData file)
        {
            return $"{serverUrl}/api/file?id={file.RecordID}&source={(int)file.Source}&data={(file.Data ? "true" : "false")}";
        }

        /// <summary>
        /// The searchable text of a .txt or .htm/.html document (tags dropped); "" for other types.
        /// </summary>
        public static string GetDocumentText(string path, byte[] data)
        {
            if (data == null)
                return "";

            // The whole buffer is decoded as UTF-8, even for extensions that end up returning "".
            string text = Encoding.UTF8.GetString(data);
            // The extension match ignores case. A null path has no extension and falls to the
            // default case.
            switch (Path.GetExtension(path ?? "").ToLowerInvariant())
            {
                case ".txt":
                    return text;
                case ".htm":
                case ".html":
                    // Script and style blocks are removed with their contents first, because the
                    // general tag strip below would leave their code behind as text.
                    text = Regex.Replace(text, @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    // Entities are decoded only after tags are stripped, so an encoded "&lt;"
                    // cannot be mistaken for a tag. For example, "<p>a&amp;b</p>" becomes "
                    // a&amp;b " and then " a&b ".
                    text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
                    // Runs of whitespace collapse to single spaces, and the ends are trimmed, so "
                    // a&b  " gives "a&b".
                    return Regex.Replace(text, @"\s+", " ").Trim();
                default:
                    return "";
            }
        }

        /// <summary>
        /// The messages of the exception and of its inner exceptions, one a line.
        /// </summary>
        public static string GetExceptionMessage(Exception ex)
        {
            var lst = new List<string>();
            // Messages are listed from the outermost exception inward.
            for (var e = ex; e != null; e = e.InnerException)
            {
                lst.Add(e.Message);
            }
            return string.Join("\n", lst);
        }
    }
}
