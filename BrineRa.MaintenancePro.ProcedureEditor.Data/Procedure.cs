/*
 * Turns a procedure XML document into linked step objects. LoadProcedure checks the root element
 * and calls ReadSteps. ReadSteps recurses into groups, so every step, nested ones included, lands
 * in _allSteps while each level also gets its own list. LoadProcedure then requires exactly one
 * Start at top level, rejects duplicate ids, and resolves each connection's TargetId to the step
 * object. Connection targets are set only in that last pass, so the steps are complete only once
 * LoadProcedure returns. Malformed input raises InvalidDataException, or FormatException when a
 * bool, Guid, number or date attribute cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    /// <summary>
    /// A procedure read from its XML file (.kpc): a root &lt;Procedure&gt; holding step elements
    /// (Start, Confirm, Decision, Input, Group, Terminate), each with an id and its connections.
    /// </summary>
    public class Procedure
    {
        /// <summary>
        /// Filled depth first in document order. A group comes before its own children because it
        /// is added before ReadSteps recurses into it.
        /// </summary>
        private readonly List<IProcedureStep> _allSteps = new List<IProcedureStep>();

        public IProcedureStep StartStep { get; private set; }

        /// <summary>
        /// Every step, including those inside groups.
        /// </summary>
        public IEnumerable<IProcedureStep> AllSteps => _allSteps;

        /// <summary>
        /// XDocument.Load reads the whole stream but does not close it, so the caller still owns
        /// and disposes the stream.
        /// </summary>
        public static Procedure LoadProcedure(Stream stream)
        {
            var root = XDocument.Load(stream).Root;
            if (root == null || root.Name.LocalName != "Procedure")
            {
                throw new InvalidDataException("The procedure file has no <Procedure> root element.");
            }

            var procedure = new Procedure();
            var topSteps = procedure.ReadSteps(root, null);
            // Only the top-level list is checked here. Each group's children are checked for their
            // own single Start inside ReadSteps.
            procedure.StartStep = SingleStart(topSteps, "procedure");

            // Ids must be unique across the whole procedure, nested groups included, because a
            // connection can target any step by id alone.
            var byId = new Dictionary<Guid, IProcedureStep>();
            foreach (var step in procedure._allSteps)
            {
                if (byId.ContainsKey(step.ID))
                {
                    throw new InvalidDataException($"Step id {step.ID} is used more than once.");
                }
                byId.Add(step.ID, step);
            }

            // Targets are resolved only after every step is read, because a connection may point
            // forward in the document or into another group. A connection with no 'to' attribute
            // keeps a null target and is skipped.
            foreach (var connection in procedure._allSteps.SelectMany(x => ((IConnectionList)x).ConnectionList))
            {
                if (connection.TargetId == null) continue;
                if (!byId.TryGetValue(connection.TargetId.Value, out var target))
                {
                    throw new InvalidDataException($"A connection leads to the unknown step {connection.TargetId}.");
                }
                connection.Target = target;
            }

            return procedure;
        }

        /// <summary>
        /// Returns the one IStartStep in a single level. Having none and having two both fail. For
        /// example, a group with no Start element is reported as "found 0".
        /// </summary>
        private static IProcedureStep SingleStart(IList<IProcedureStep> steps, string where)
        {
            var starts = steps.OfType<IStartStep>().ToList();
            if (starts.Count != 1)
            {
                throw new InvalidDataException($"The {where} must hold exactly one <Start> step, found {starts.Count}.");
            }
            return starts[0];
        }

        /// <summary>
        /// Reads one level of child elements into a list and also appends each step to _allSteps.
        /// Group elements are read recursively, with that group set as the Parent of their
        /// children.
        /// </summary>
        private List<IProcedureStep> ReadSteps(XElement container, GroupStep parent)
        {
            var steps = new List<IProcedureStep>();
            foreach (var element in container.Elements())
            {
                ProcedureStep step;
                switch (element.Name.LocalName)
                {
                    case "Start":
                        step = new StartStep();
                        break;
                    case "Terminate":
                        step = new TerminateGroupStep();
                        break;
                    case "Confirm":
                        step = new ConfirmStep
                        {
                            IsApprovalStep = ReadBool(element, "approval"),
                            ApprovalRecipients = (string)element.Attribute("recipients")
                        };
                        break;
                    case "Decision":
                        step = new DecisionStep();
                        break;
                    case "Input":
                        step = ReadInputStep(element);
                        break;
                    case "Group":
                        step = new GroupStep { IsReport = ReadBool(element, "report"), LoopMode = ReadBool(element, "loop") };
                        break;
                    case "Description":
                    case "Note":
                    case "Asset":
                    case "Connection":
                    case "Parameter":
                        continue; // the container's own data, read with it
                    // An element name that is not a known step aborts the whole load; it is not
                    // ignored.
                    default:
                        throw new InvalidDataException($"Unknown step element <{element.Name.LocalName}>.");
                }

                // A missing attribute casts to null, which Guid.TryParse rejects, so a step
                // without an id fails here too.
                var id = (string)element.Attribute("id");
                if (!Guid.TryParse(id, out var guid))
                {
                    throw new InvalidDataException($"<{element.Name.LocalName}> has a missing or invalid id '{id}'.");
                }
                step.ID = guid;
                step.Title = (string)element.Attribute("title");
                // Description and Note come from child elements, not attributes. A missing element
                // gives null.
                step.Description = (string)element.Element("Description");
                step.Note = (string)element.Element("Note");
                step.Parent = parent;
                // Only the target id is stored here; LoadProcedure fills in Target once all ids
                // are known. An empty or missing 'to' gives a connection with no target, while
                // malformed text throws FormatException from Guid.Parse.
                foreach (var connection in element.Elements("Connection"))
                {
                    var to = (string)connection.Attribute("to");
                    step.ConnectionList.Add(new Connection
                    {
                        ConnectionType = (string)connection.Attribute("type") ?? string.Empty,
                        TargetId = string.IsNullOrEmpty(to) ? (Guid?)null : Guid.Parse(to)
                    });
                }

                // Tag and Assets are read only for steps that derive from BaseStep. Each asset's
                // text is trimmed of surrounding whitespace.
                if (step is BaseStep baseStep)
                {
                    baseStep.Tag = (string)element.Attribute("tag");
                    baseStep.Assets = element.Elements("Asset").Select(x => x.Value.Trim()).ToList();
                }

                _allSteps.Add(step);
                steps.Add(step);

                // The group was added to the lists before this recursion, so it precedes its
                // children in _allSteps. The children must hold exactly one Start of their own.
                if (step is GroupStep groupStep)
                {
                    var children = ReadSteps(element, groupStep);
                    SingleStart(children, $"group {groupStep.ID}");
                    groupStep.ChildSteps = children;
                }
            }

            return steps;
        }

        /// <summary>
        /// The 'type' attribute is matched case-insensitively and chooses both InputType and the
        /// parameter class. For example, type="number" gives InputType.Number with a
        /// RangeParameter.
        /// </summary>
        private static InputStep ReadInputStep(XElement element)
        {
            var inputTypeText = (string)element.Attribute("type");
            if (!Enum.TryParse(inputTypeText, true, out InputType inputType))
            {
                throw new InvalidDataException($"Unknown input type '{inputTypeText}'.");
            }

            // A missing Parameter element is replaced by an empty one. Every attribute read below
            // then falls back to its default instead of failing on null.
            var p = element.Element("Parameter") ?? new XElement("Parameter");
            // The choices are collected for every input kind, but only Selection and Checklist use
            // them.
            var choices = p.Elements("Choice").Select(x => x.Value).ToArray();
            InputParameter parameter;
            switch (inputType)
            {
                case InputType.Text:
                    parameter = new TextParameter
                    {
                        LengthCheck = ReadBool(p, "lengthCheck"),
                        Limit = Enum.TryParse((string)p.Attribute("limit"), true, out TextParameter.LimitType limit) ? limit : TextParameter.LimitType.Characters,
                        MinLength = (int?)p.Attribute("minLength"),
                        MaxLength = (int?)p.Attribute("maxLength")
                    };
                    break;
                case InputType.Number:
                    parameter = new RangeParameter
                    {
                        RangeCheck = ReadBool(p, "rangeCheck"),
                        MinValue = (decimal?)p.Attribute("min"),
                        MaxValue = (decimal?)p.Attribute("max"),
                        QuantityButtons = ReadBool(p, "quantityButtons")
                    };
                    break;
                case InputType.DateTime:
                    parameter = new DateTimeParameter
                    {
                        DisplayDate = ReadBool(p, "displayDate", true),
                        DisplayTime = ReadBool(p, "displayTime"),
                        EnableMin = ReadBool(p, "enableMin"),
                        EnableMax = ReadBool(p, "enableMax"),
                        MinimumDate = ReadDate(p, "min"),
                        MaximumDate = ReadDate(p, "max")
                    };
                    break;
                case InputType.Selection:
                    parameter = new MultiChoiceParameter
                    {
                        Choices = choices,
                        FixedMode = ReadBool(p, "fixed"),
                        MultiSelection = ReadBool(p, "multi"),
                        MinSelection = (int?)p.Attribute("minSelection"),
                        MaxSelection = (int?)p.Attribute("maxSelection")
                    };
                    break;
                case InputType.Checklist:
                    parameter = new ChecklistParameter { Choices = choices };
                    break;
                case InputType.Barcode:
                    parameter = new BarcodeParameter { LinkedStep = (string)p.Attribute("linkedStep") };
                    break;
                case InputType.Annotation:
                    parameter = new AnnotationParameter { AssetName = (string)p.Attribute("asset") };
                    break;
                // File, Photo, Audio, Video and Signature end up here, with a MediaParameter that
                // has no settings.
                default:
                    parameter = new MediaParameter();
                    break;
            }

            return new InputStep
            {
                InputType = inputType,
                IsOptional = ReadBool(element, "optional"),
                InputTypeHint = (string)element.Attribute("hint"),
                DynamicUrl = (string)element.Attribute("dynamicUrl"),
                Parameter = parameter
            };
        }

        /// <summary>
        /// A missing or empty attribute returns the fallback. Any other text must be "true" or
        /// "false", in any letter case, or bool.Parse throws.
        /// </summary>
        private static bool ReadBool(XElement element, string name, bool fallback = false)
        {
            var value = (string)element.Attribute(name);
            return string.IsNullOrEmpty(value) ? fallback : bool.Parse(value);
        }

        /// <summary>
        /// Dates are parsed with the invariant culture and RoundtripKind, so an ISO 8601 value
        /// ending in Z keeps DateTimeKind.Utc. A missing attribute gives null.
        /// </summary>
        private static DateTime? ReadDate(XElement element, string name)
        {
            var value = (string)element.Attribute(name);
            return string.IsNullOrEmpty(value) ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
