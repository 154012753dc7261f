/*
 * Hooks the start of every request and, when the redirect table has an entry for the URL, answers
 * with a permanent redirect to the target.
 */
namespace Quasaren.Tools.Altitude2.UrlRedirection {
    using System;
    using System.Web;
    using Quasaren.Tools.Altitude2.UrlRedirection.Logic;

    public class UrlRedirectionHttpModule : IHttpModule
    {
        public void Dispose()
        {
            
        }

        public void Init(HttpApplication context)
        {
            context.BeginRequest += context_BeginRequest;
        }

        private void context_BeginRequest(object sender, EventArgs e)
        {
            var context = HttpContext.Current;
            var redirectionUrl = string.Empty;

            // With no match, the request continues through the pipeline untouched.
            if (RedirectionManager.TryGetRedirection(context.Request.Url, out redirectionUrl))
            {
                context.Response.Status = "301 Moved Permanently";
                context.Response.AddHeader("Location", redirectionUrl);
                // Ending the response stops the rest of the request's processing, so only the
                // redirect reaches the client.
                context.Response.End();
            }
        }
        
    }
}
