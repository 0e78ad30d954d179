/*
 * Compiles Handlebars templates against a HandlebarJobModel and, through RenderHandlebarsAsHtml,
 * turns the result into HTML with the Markdown renderer. Before each compile it registers a fixed
 * set of helpers on the library's global Handlebars environment: date formatting, regex
 * extraction, comparison and emptiness blocks, step lookup by tag, and collection-query helpers
 * that capture the ICollectionDataQuery passed to that call. Because those registrations are
 * global and are replaced on every render, registration, compile and execution run together under
 * one static lock. Collection queries are asynchronous but helpers write synchronously, so
 * WaitForQuery blocks on them, and query results are drawn through HTMLRenderer.TableTemplate.
 */
using HandlebarsDotNet;
using Cyriro.TextRenderer.Data;
using Cyriro.TextRenderer.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Cyriro.TextRenderer
{
    public class HandlebarHandler
    {
        /// <summary>
        /// Metadata key whose value StepContainsTag searches for a tag.
        /// </summary>
        private const string _metadataTagsKey = "tags";
        /// <summary>
        /// Runtime type name Handlebars.Net gives a value whose path did not resolve; helpers
        /// compare GetType().Name against it to report undefined arguments.
        /// </summary>
        private const string _undefinedBindingResult = "UndefinedBindingResult";
        /// <summary>
        /// Cap on the rows the table-producing CollectionQuery helper renders.
        /// </summary>
        private const int _maxRows = 50;
        /// <summary>
        /// The message states the number 50 as text, so it must change together with _maxRows.
        /// </summary>
        private const string _maxRowsMessage = "<br/> Showing max of first 50 rows";
        /// <summary>
        /// Upper bound on a single matchRegex evaluation, so a costly pattern ends in an error
        /// message instead of stalling the render.
        /// </summary>
        private static readonly TimeSpan _regexMatchTimeout = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Static, so it serializes renders across all instances, which all share the global
        /// Handlebars helper registrations.
        /// </summary>
        private static readonly object _renderLock = new object();

        /// <summary>
        /// Runs the Handlebars pass first and then converts its output as Markdown, so helper
        /// output such as the HTML tables also passes through Markdig. Null or empty input is
        /// returned unchanged without either pass.
        /// </summary>
        public string RenderHandlebarsAsHtml(string stringToRender, HandlebarJobModel state = null, ICollectionDataQuery collectionDataQuery = null)
        {
            if (string.IsNullOrEmpty(stringToRender))
            {
                return stringToRender;
            }
            else
            {
                var renderedHandlebars = RenderHandlebars(stringToRender, state, collectionDataQuery);

                return HTMLRenderer.RenderAsHtml(renderedHandlebars);
            }
        }

        /// <summary>
        /// Compiles and executes the template with state as its root context; getStepByStepTag
        /// requires that root to be a HandlebarJobModel. Null or empty input is returned as is.
        /// </summary>
        public string RenderHandlebars(string stringToRender, HandlebarJobModel state = null, ICollectionDataQuery collectionDataQuery = null)
        {
            if (string.IsNullOrEmpty(stringToRender))
            {
                return stringToRender;
            }
            else
            {
                // Registration, compile and execution must stay inside the lock: the collection
                // helpers close over this call's collectionDataQuery, and a concurrent render
                // re-registering them would otherwise swap in another caller's query object
                // mid-render.
                lock (_renderLock)
                {
                    RegisterDefaultHandlers();

                    RegisterCollectionQueryHandlers(collectionDataQuery);

                    // Compiled on every call, so each render uses the helpers registered just
                    // above.
                    var template = Handlebars.Compile(stringToRender);

                    return template(state);
                }
            }

        }

        /// <summary>
        /// Registers on the static Handlebars environment, so the helper is visible to every later
        /// compile; re-registering a name, as every render does, replaces the earlier helper.
        /// </summary>
        public void RegisterHandlebarHelper(string name, HandlebarsHelper helper)
        {
            Handlebars.RegisterHelper(name, helper);
        }

        /// <summary>
        /// Block helpers receive options, whose Template and Inverse render the block's main part
        /// and its {{else}} part.
        /// </summary>
        public void RegisterHandlebarBlockHelper(string name, HandlebarsBlockHelper helper)
        {
            Handlebars.RegisterHelper(name, helper);
        }

        /// <summary>
        /// Re-registered on every render along with the collection helpers; none of these read
        /// per-call state.
        /// </summary>
        private void RegisterDefaultHandlers()
        {
            // Writes a date as text. The first argument may be a DateTime or a string
            // DateTime.Parse accepts; anything else, including null, ends in the error message.
            // Only when exactly two arguments are given is the second used as a .NET format
            // string, e.g. "yyyy-MM-dd"; otherwise the current culture's full date/time pattern
            // "F" is used.
            RegisterHandlebarHelper("getDateTime", (writer, context, arguments) =>
            {
                var dateArgument = arguments.Any() ? arguments[0] : null; // Arguments is read-only in Handlebars.Net 2
                if (!arguments.Any())
                {
                    writer.Write("ERROR: Invalid Date Object");
                    return;
                }
                else if (arguments[0] == null || !(arguments[0] is DateTime))
                {
                    // A non-string value fails the cast and null fails the parse; both throw
                    // inside the try and are reported the same way as an unparseable string.
                    try
                    {
                        dateArgument = DateTime.Parse((string)arguments[0]);
                    }
                    catch
                    {
                        writer.Write("ERROR: Invalid Date Object");
                        return;
                    }
                }

                var dateTime = (DateTime)dateArgument;

                if (arguments.Length == 2)
                {
                    var format = (string)arguments[1];
                    writer.Write(dateTime.ToString(format));
                }
                else
                {
                    writer.Write(dateTime.ToString("F"));
                }
            });

            // Writes the first match of the pattern in the second argument against the text in the
            // first; with no match the written value is empty. An optional third argument recases
            // the match.
            RegisterHandlebarHelper("matchRegex", (writer, context, arguments) =>
            {
                if (arguments.Length < 2)
                {
                    writer.Write("ERROR: There must be at least 2 arguments.");
                }
                else if (arguments.Any(x => !(x is string)))
                {
                    writer.Write("ERROR: All arguments must be strings.");
                }
                else
                {
                    Match match;

                    try
                    {
                        match = Regex.Match((string)arguments[0], (string)arguments[1], RegexOptions.None, _regexMatchTimeout);
                    }
                    catch (RegexMatchTimeoutException)
                    {
                        writer.Write("ERROR: Regular expression match timed out.");
                        return;
                    }

                    var value = match.Value;

                    if (arguments.Length == 3)
                    {
                        var matchCase = (string)arguments[2];

                        // Invariant culture with user overrides off, so recasing does not vary
                        // with the machine's locale; e.g. Title turns "hello world" into "Hello
                        // World".
                        var textInfo = new CultureInfo(CultureInfo.InvariantCulture.LCID, false).TextInfo;

                        switch (matchCase)
                        {
                            case "Title":
                                value = textInfo.ToTitleCase(value);
                                break;
                            case "Lower":
                                value = textInfo.ToLower(value);
                                break;
                            case "Upper":
                                value = textInfo.ToUpper(value);
                                break;
                            // An unknown case name writes only the error, not the match.
                            default:
                                writer.Write("ERROR: Case argument must be either 'Title', 'Lower', or 'Upper'.");
                                return;
                        }
                    }

                    writer.Write(value);
                }
            });

            // Block helper comparing args[0] to args[2] with the operator in args[1] (>, <, = or
            // ==, != or <>), rendering the main block when true and the {{else}} block when false.
            // An operator outside that list renders neither.
            RegisterHandlebarBlockHelper("ifCond", (writer, options, context, args) =>
            {
                if (args.Length != 3)
                {
                    writer.Write("ifCond: Wrong number of arguments");
                    return; 
                }
                else if (args[0] == null || args[0].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("ifCond: args[0] undefined");
                    return;
                }
                else if (args[1] == null || args[1].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("ifCond: args[1] undefined");
                    return;
                }
                else if (args[2] == null || args[2].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("ifCond: args[2] undefined");
                    return;
                }

                // The runtime type of args[0] alone picks string or numeric comparison; args[2] is
                // converted to text either way.
                if (args[0].GetType().Name == "String")
                {
                    var val = args[0].ToString();
                    var val2 = args[2].ToString();

                    switch (args[1].ToString())
                    {
                        // For strings, > and < compare lengths, not text order: "abc" > "zz" is
                        // true because 3 > 2.
                        case ">":
                            if (val.Length > val2.Length)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                        case "=":
                        case "==":
                            if (val == val2)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                        case "<":
                            if (val.Length < val2.Length)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                        case "!=":
                        case "<>":
                            if (val != val2)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                    }
                }
                else
                {
                    // Both sides go through ToString and float.Parse under the current culture, so
                    // 10 and "9.5" compare as 10 > 9.5; text that does not parse throws
                    // FormatException out of the helper.
                    var val = float.Parse(args[0].ToString());
                    var val2 = float.Parse(args[2].ToString());

                    switch (args[1].ToString())
                    {
                        case ">":
                            if (val > val2)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                        case "=":
                        case "==":
                            if (val == val2)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                        case "<":
                            if (val < val2)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                        case "!=":
                        case "<>":
                            if (val != val2)
                                options.Template(writer, context);
                            else
                                options.Inverse(writer, context);
                            break;
                    }
                }
            });

            // Renders the block when a single argument is null or empty, or, given a second
            // argument "!", when the first is not. Because the value is read with 'as string', a
            // non-string value such as a number counts as empty. Two arguments with anything but
            // "!" render nothing, and the {{else}} part is never rendered.
            RegisterHandlebarBlockHelper("ifNullOrEmpty", (writer, options, context, arguments) =>
            {
                if (arguments.Length == 2 && (arguments[1] as string) == "!" && !string.IsNullOrEmpty(arguments[0] as string))
                {
                    options.Template(writer, context);
                }
                else if (arguments.Length == 1 && string.IsNullOrEmpty(arguments[0] as string))
                {
                    options.Template(writer, context);
                }
                else if (arguments.Length == 0 || arguments.Length > 2)
                {
                    writer.Write("ERROR: You must specify one or two arguments.");
                }
            });

            // Finds the completed step whose tags include the argument and renders the block with
            // that step's key/value pair as context, so the block reads Key and Value. It works
            // only where the current context is the HandlebarJobModel itself.
            RegisterHandlebarBlockHelper("getStepByStepTag", (writer, options, context, arguments) =>
            {
                if (context.Value == null || !(context.Value is HandlebarJobModel))
                {
                    writer.Write("ERROR: Context must be of type HandlebarJobModel.");
                }
                else if (arguments.Length != 1)
                {
                    writer.Write("ERROR: You must specify one argument - step tag.");
                }
                else
                {
                    var tag = arguments[0]?.ToString();

                    if (string.IsNullOrEmpty(tag))
                    {
                        writer.Write("ERROR: Arguments must not be empty.");
                    }
                    else
                    {
                        var ctx = (HandlebarJobModel)context.Value;

                        // SingleSteps are searched before ReportSteps. SingleOrDefault throws if
                        // more than one step in the same pass carries the tag, so a tag must be
                        // unique within each pass.
                        var step = ctx.CompletedSteps.SingleOrDefault(s => StepContainsTag(s.Value?.SingleStep, tag));

                        // A miss yields the default pair, whose null Key is how it is detected.
                        if (step.Key == null)
                        {
                            step = ctx.CompletedSteps.SingleOrDefault(s => StepContainsTag(s.Value?.ReportStep, tag));
                        }

                        if (step.Key == null)
                        {
                            writer.Write($"ERROR: Unable to locate step with tag {tag}.");
                        }
                        else
                        {
                            options.Template(writer, step);
                        }
                    }
                }
            });

            // Renders the block when any step in the dictionary has a non-empty Note, or, with a
            // second argument "!", when none has. The argument's runtime type must be exactly
            // Dictionary<string, HandlebarStepModel>, so a subclass or another map is rejected.
            // There is no {{else}} path.
            RegisterHandlebarBlockHelper("ifStepArrayHasNotes", (writer, options, context, arguments) =>
            {
                if (arguments.Length == 0)
                {
                    writer.Write("ERROR: You must specify at least one argument.");
                }
                else if (arguments[0].GetType() != typeof(Dictionary<string, HandlebarStepModel>))
                {
                    writer.Write("ERROR: The first argument must be a Dictionary<string, HandlebarStepModel>.");
                }
                else
                {
                    var found = false;

                    foreach (var step in (Dictionary<string, HandlebarStepModel>)arguments[0])
                    {
                        // Each entry uses SingleStep when it is set and ReportStep otherwise.
                        var actualStep = step.Value.SingleStep == null ? (BaseStep)step.Value.ReportStep : step.Value.SingleStep;

                        if (!string.IsNullOrEmpty(actualStep.Note))
                        {
                            found = true;
                        }
                    }

                    if (arguments.Length == 2 && (arguments[1] as string) == "!" && !found)
                    {
                        options.Template(writer, context);
                    }
                    else if (arguments.Length == 1 && found)
                    {
                        options.Template(writer, context);
                    }
                }
            });
        }

        /// <summary>
        /// These helpers close over collectionDataQuery, so they are registered again on every
        /// render to bind that render's query object.
        /// </summary>
        private void RegisterCollectionQueryHandlers(ICollectionDataQuery collectionDataQuery)
        {
            // Renders collection rows as an HTML table. One argument returns the whole collection;
            // three (collection id, column name, search value) return the matching rows. At most
            // _maxRows rows are shown.
            RegisterHandlebarHelper("CollectionQuery", (writer, context, args) =>
            {
                if (args.Length != 1 && args.Length != 3)
                {
                    writer.Write("CollectionQuery: Wrong number of arguments");
                    return;
                }

                if (args[0] == null || args[0].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQuery: args[0] 'CollectionId' undefined");
                    return;
                }

                // Checks run in order and stop at the first failure, which writes its own message
                // in place of output.
                if (args.Length > 1 && (args[1] == null || args[1].GetType().Name == _undefinedBindingResult))
                {
                    writer.Write("CollectionQuery: args[1] 'Column Name' undefined");
                    return;
                }

                // Reached with more than one argument only when there are exactly three, since
                // other lengths were rejected above, so args[2] exists.
                if (args.Length > 1 && (args[2] == null || args[2].GetType().Name == _undefinedBindingResult))
                {
                    writer.Write("CollectionQuery: args[2] 'Search Value' undefined");
                    return;
                }

                if (args.Length == 1)
                {
                    string collectionId = args[0].ToString();

                    var results = WaitForQuery(() => collectionDataQuery.GetCollectionDataAsync(collectionId));

                    if (results == null || !results.Any())
                    {
                        writer.Write("CollectionQuery: collection returned no results for query");
                        return;
                    }

                    var tableTemplate = Handlebars.Compile(HTMLRenderer.TableTemplate);

                    // Take caps the rows handed to TableTemplate, whose header row comes from the
                    // keys of the first row.
                    var returnString = tableTemplate(new { array = results.Take(_maxRows) });

                    // The notice is added when the count is 50 or more, so a result of exactly 50
                    // rows, all of them shown, still carries it.
                    if (!(results.Count < _maxRows))
                    {
                        returnString += _maxRowsMessage;
                    }

                    // WriteSafeString writes the HTML without Handlebars escaping it; a plain
                    // Write would escape the tags.
                    writer.WriteSafeString(returnString);
                }

                if (args.Length == 3)
                {
                    string collectionId = args[0].ToString();
                    string columnName = args[1].ToString();
                    string searchValue = args[2].ToString();

                    var results = WaitForQuery(() => collectionDataQuery.GetCollectionDataRowsAsync(collectionId, columnName, searchValue));

                    if (results == null || !results.Any())
                    {
                        writer.Write("CollectionQuery: collection returned no results for query");
                        return;
                    }

                    var tableTemplate = Handlebars.Compile(HTMLRenderer.TableTemplate);

                    var returnString = tableTemplate(new { array = results.Take(_maxRows) });

                    if (!(results.Count < _maxRows))
                    {
                        returnString += _maxRowsMessage;
                    }

                    writer.WriteSafeString(returnString);
                }
            });

            // Block form of CollectionQuery with the same arguments and checks. The full, uncapped
            // result is passed as the block's context, so the template decides the markup.
            RegisterHandlebarBlockHelper("CollectionQueryRaw", (writer, options, context, args) =>
            {
                if (args.Length != 1 && args.Length != 3)
                {
                    writer.Write("CollectionQueryRaw: Wrong number of arguments");
                    return;
                }

                if (args[0] == null || args[0].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQueryRaw: args[0] 'CollectionId' undefined");
                    return;
                }

                if (args.Length > 1 && (args[1] == null || args[1].GetType().Name == _undefinedBindingResult))
                {
                    writer.Write("CollectionQueryRaw: args[1] 'Column Name' undefined");
                    return;
                }

                if (args.Length > 1 && (args[2] == null || args[2].GetType().Name == _undefinedBindingResult))
                {
                    writer.Write("CollectionQueryRaw: args[2] 'Search Value' undefined");
                    return;
                }

                if (args.Length == 1)
                {
                    string collectionId = args[0].ToString();

                    var results = WaitForQuery(() => collectionDataQuery.GetCollectionDataAsync(collectionId));

                    if (results == null || !results.Any())
                    {
                        writer.Write("CollectionQueryRaw: collection returned no results for query");
                        return;
                    }

                    options.Template(writer, results);
                }

                if (args.Length == 3)
                {
                    string collectionId = args[0].ToString();
                    string columnName = args[1].ToString();
                    string searchValue = args[2].ToString();

                    var results = WaitForQuery(() => collectionDataQuery.GetCollectionDataRowsAsync(collectionId, columnName, searchValue));

                    if (results == null || !results.Any())
                    {
                        writer.Write("CollectionQueryRaw: collection returned no results for query");
                        return;
                    }

                    options.Template(writer, results);
                }
            });

            // Looks up one row by column and value and renders it as a one-row table; it needs
            // exactly three arguments.
            RegisterHandlebarHelper("CollectionQuerySingle", (writer, context, args) =>
            {
                if (args.Length != 3)
                {
                    writer.Write("CollectionQuerySingle: Wrong number of arguments");
                    return;
                }

                if (args[0] == null || args[0].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQuerySingle: args[0] 'CollectionId' undefined");
                    return;
                }

                if (args[1] == null || args[1].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQuerySingle: args[1] 'Column Name' undefined");
                    return;
                }

                if (args[2] == null || args[2].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQuerySingle: args[2] 'Search Value' undefined");
                    return;
                }

                if (args.Length == 3)
                {
                    string collectionId = args[0].ToString();
                    string columnName = args[1].ToString();
                    string searchValue = args[2].ToString();

                    var result = WaitForQuery(() => collectionDataQuery.GetCollectionDataRowAsync(collectionId, columnName, searchValue));

                    if (result == null)
                    {
                        writer.Write("CollectionQuerySingle: collection returned no results for query");
                        return;
                    }

                    var tableTemplate = Handlebars.Compile(HTMLRenderer.TableTemplate);

                    // Wrapping the row in a one-element array lets the same TableTemplate build
                    // its headers from that row.
                    writer.WriteSafeString(tableTemplate(new { array = new object[] { result } }));
                }
            });

            // Writes how many rows match the column and value. A count of zero writes the
            // no-results message, not "0".
            RegisterHandlebarHelper("CollectionQueryCount", (writer, context, args) =>
            {
                if (args.Length != 3)
                {
                    writer.Write("CollectionQueryCount: Wrong number of arguments");
                    return;
                }

                if (args[0] == null || args[0].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQueryCount: args[0] 'CollectionId' undefined");
                    return;
                }

                if (args[1] == null || args[1].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQueryCount: args[1] 'Column Name' undefined");
                    return;
                }

                if (args[2] == null || args[2].GetType().Name == _undefinedBindingResult)
                {
                    writer.Write("CollectionQueryCount: args[2] 'Search Value' undefined");
                    return;
                }

                if (args.Length == 3)
                {
                    string collectionId = args[0].ToString();
                    string columnName = args[1].ToString();
                    string searchValue = args[2].ToString();

                    var count = WaitForQuery(() => collectionDataQuery.GetCollectionDataCountAsync(collectionId, columnName, searchValue));

                    if (count == 0)
                    {
                        writer.Write("CollectionQueryCount: collection returned no results for query");
                        return;
                    }

                    writer.Write(count);
                }
            });
        }

        /// <summary>
        /// Helpers write synchronously, so a collection query is waited for here. It runs on the
        /// thread pool, so its continuations never need the thread that renders.
        /// </summary>
        private static T WaitForQuery<T>(Func<Task<T>> query)
        {
            // GetAwaiter().GetResult() rethrows the query's own exception rather than wrapping it
            // in an AggregateException.
            return Task.Run(query).GetAwaiter().GetResult();
        }

        /// <summary>
        /// False for a null step, missing metadata, or a missing or null tags entry; otherwise the
        /// tags entry's own Contains decides the match.
        /// </summary>
        private bool StepContainsTag(BaseStep step, string tag)
        {
            if (step == null)
                return false;

            return step.Metadata != null && step.Metadata.ContainsKey(_metadataTagsKey) && step.Metadata[_metadataTagsKey] != null && step.Metadata[_metadataTagsKey].Contains(tag);
        }
    }
}
