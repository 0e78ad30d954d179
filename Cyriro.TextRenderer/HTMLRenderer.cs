/*
 * Converts Markdown text to HTML with Markdig's advanced extensions. It also holds the Handlebars
 * template that the collection helpers use to draw result rows as HTML tables.
 */
using Markdig;

namespace Cyriro.TextRenderer
{
    public static class HTMLRenderer
    {
        public static string RenderAsHtml(this string stringToRender)
        {
            if (string.IsNullOrEmpty(stringToRender))
            {
                return stringToRender;
            }
            else
            {
                var pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

                return Markdown.ToHtml(stringToRender, pipeline);
            }
        }

        /// <summary>
        /// Header cells come from the keys of the first row only, so every row is expected to share
        /// those keys.
        /// </summary>
        public static string TableTemplate = "<table><thead><tr>{{#each array.[0]}}<th>{{@key}}</th>{{/each}}</tr></thead><tbody>{{#each array}}<tr>{{#each this}}<td>{{this}}</td>{{/each}}</tr>{{/each}}</tbody></table>";
    }
}
