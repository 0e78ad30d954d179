using System;
using System.Collections.Generic;
using Cyriro.Mobile.Models.DeepLink;

namespace WorkfloPlus.Core.ViewModels.Support
{
    /// <summary>
    /// Reads workfloplus: links (from a browser, another app or a QR code), e.g.
    /// "workfloplus://workflow/{workflowId}?title=Pump%20check" or
    /// "workfloplus://start?workflowId={workflowId}&amp;title=Pump%20check". The workflow id comes
    /// from a workflowId (or id) query value, else from the first path part that is a Guid; the
    /// optional title from the title (or name) query value.
    /// </summary>
    public class DeepLinkParser : IDeepLinkParser
    {
        private const string Scheme = "workfloplus:";

        public (bool success, DeepLinkModel deepLinkModel) ParseDeepLink(string deepLink)
        {
            var link = deepLink?.Trim();
            if (string.IsNullOrEmpty(link) || !link.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase))
                return (false, null);

            var rest = link.Substring(Scheme.Length);
            var fragmentStart = rest.IndexOf('#');
            if (fragmentStart >= 0)
                rest = rest.Substring(0, fragmentStart);

            var queryStart = rest.IndexOf('?');
            var path = queryStart >= 0 ? rest.Substring(0, queryStart) : rest;
            var query = ParseQuery(queryStart >= 0 ? rest.Substring(queryStart + 1) : string.Empty);

            Guid workflowId;
            var found = (query.TryGetValue("workflowid", out var id) || query.TryGetValue("id", out id))
                ? Guid.TryParse(id, out workflowId)
                : TryFindGuid(path, out workflowId);

            if (!found || workflowId == Guid.Empty)
                return (false, null);

            if (!query.TryGetValue("title", out var title))
                query.TryGetValue("name", out title);

            return (true, new DeepLinkModel { WorkflowId = workflowId, Title = title });
        }

        private static bool TryFindGuid(string path, out Guid value)
        {
            foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Guid.TryParse(Uri.UnescapeDataString(part), out value))
                    return true;
            }

            value = Guid.Empty;
            return false;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            // Keys are matched without regard to case; the first of repeated keys wins.
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = pair.IndexOf('=');
                var key = Decode(separator >= 0 ? pair.Substring(0, separator) : pair);
                var value = separator >= 0 ? Decode(pair.Substring(separator + 1)) : string.Empty;
                if (!values.ContainsKey(key))
                    values[key] = value;
            }

            return values;
        }

        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
