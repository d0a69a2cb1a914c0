/*
 * Lets views queue script tags during rendering and emit them together later. AddScriptBlock and
 * AddScriptReference each build a script tag with TagBuilder and add its markup to the ScriptList
 * store. Scripts joins the queued tags, one per line, into a single HtmlString.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using ElbeVel.Web.Extensions.Storage;
using System;
using System.Text;
using Endev.Base;

namespace ElbeVel.Web.Extensions.UI
{
    public static class ResourceExtensions
    {
        private static readonly RequestListStore<string> ScriptList = new RequestListStore<string>("ScriptList");

        public static void AddScriptBlock(this HtmlHelper html, string script)
        {
            TagBuilder builder = new TagBuilder("script");
            builder.MergeAttributes(new RouteValueDictionary {
                { "type", "text/javascript" }
            });
            // The newlines put the script body on its own lines inside the tag. InnerHtml is not
            // encoded, so the script text is emitted exactly as given.
            builder.InnerHtml = Environment.NewLine + script + Environment.NewLine;
            ScriptList.Add(builder.ToString());
        }

        public static void AddScriptReference(this HtmlHelper html, string scriptUrl)
        {
            TagBuilder builder = new TagBuilder("script");
            builder.MergeAttributes(new RouteValueDictionary {
                { "type", "text/javascript" },
                { "src", scriptUrl }
            });
            ScriptList.Add(builder.ToString());
        }

        public static HtmlString Scripts(this HtmlHelper html)
        {
            var sb = new StringBuilder();
            // Only tags added before this call appear in the output, so every Add call must run
            // before Scripts is rendered.
            ScriptList.GetList().ForEach(s => sb.AppendLine(s));
            return new HtmlString(sb.ToString());
        }
    }
}
