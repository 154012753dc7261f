/*
 * Loads a table of request paths and their redirect targets once, from a semicolon-separated file
 * under the site's _config folder, when the class is first used, then answers lookups against it.
 * A lookup first tries the path with its query, then the path alone.
 */
namespace Quasaren.Tools.Altitude2.UrlRedirection.Logic {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web;
    using System.Web.Hosting;
    public static class RedirectionManager
    {
        /// <summary>
        /// Keys are request paths, optionally with a query; values are target URLs. Only the static
        /// constructor fills the table.
        /// </summary>
        private static Dictionary<string, string> _dicRedirection;
           
        static RedirectionManager()
        {
            _dicRedirection = new Dictionary<string, string>();
            InitializeRedirectionCache();
        }
        private static void InitializeRedirectionCache()
        {
            var filePath = HostingEnvironment.MapPath("~/_config/redirections.csv");

            // If the file is missing, the table stays empty and every lookup returns false.
            if (File.Exists (filePath))
            {
                var lines = File.ReadAllLines (filePath);

                foreach (var line in lines) {
                    if (!string.IsNullOrEmpty (line)) {
                        // Empty fields are dropped, so "/a;;/b" still gives key "/a" and target
                        // "/b"; fields after the second are ignored.
                        var data = line.Split (new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        // Lines with a single field are skipped, and for a repeated key the first
                        // line wins.
                        if (data.Length > 1 && !_dicRedirection.ContainsKey (data [0])) {
                            _dicRedirection.Add (data [0], data [1]);
                        }
                    }
                }
            }
        }
 
        public static bool TryGetRedirection(Uri url, out string redirectionUrl)
        {
            redirectionUrl = string.Empty;


            // An exact match on path and query returns the target unchanged; key matching is
            // case-sensitive.
            if (_dicRedirection.TryGetValue (url.PathAndQuery, out redirectionUrl))
                return true;

            if (_dicRedirection.TryGetValue (url.LocalPath, out redirectionUrl)) {
                // A path-only match keeps the request's query, e.g. "/old?a=1" with entry
                // "/old;/new" gives "/new?a=1"; a target with its own query joins it with "&".
                redirectionUrl += redirectionUrl.Contains ("?") && url.Query.Length > 1
                    ? "&" + url.Query.Substring (1) : url.Query;
                return true;            
            }

            return false;
        }
    }
}
