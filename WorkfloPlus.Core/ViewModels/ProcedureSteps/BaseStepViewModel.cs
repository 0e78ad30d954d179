/*
 * Serves as the abstract base view model for a procedure step. The constructor takes the step
 * definition and the stored job-step record, and pulls values, notes, approval fields and metadata
 * from that record. Change notifications go through SetProperty and RaisePropertyChanged, which
 * stop firing once Dispose(true) has set _disposed. A host registers a capability object, and
 * HasCapability checks its interfaces before InvokeShowAlert calls into it. CreateValidHTML turns
 * the description into a full HTML page, with RenderAsHtml rendering the text outside table
 * blocks, and SetAttachmentButtonOpacity fades the attachment button as the view scrolls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps;
using Cyriro.Mobile.Models.Approval;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.Support;
using Xamarin.Essentials;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;
using IAlert = WorkfloPlus.Core.ViewModels.Support.IAlert;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public abstract class BaseStepViewModel : INotifyPropertyChanged, IBaseViewModel, IDisposable, IBaseStepViewModel
    {
        /// <summary>
        /// string.Format template with doubled braces. {0} is the text colour and {1} the
        /// background. {2} is the font rules, which must begin by closing the body rule. {3} is the
        /// cell border colour, {4} the even-row background, {5} the page content and {6} the
        /// font-size declaration.
        /// </summary>
        private const string HtmlContent = "<html><head><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=1.0, minimum-scale=1.0, user-scalable=no\"><style> body {{ overflow-x: hidden; {6} color: {0}; background: {1}; padding: 0; margin: 0; {2} table {{ border-collapse: collapse; }} td, th {{ border: 1px solid {3}; padding: 10px; }} th {{ text-align: left; }} tr:nth-child(even) {{ background-color: {4}; }} .outer {{ width: 100vw; -webkit-overflow-scrolling: touch; overflow: none; margin-right: -5px; display: block; overflow-x: scroll; white-space: nowrap; }}</style></head><body>{5}</body></html>";
        /// <summary>
        /// Compared against the lowercased device manufacturer; on matching devices no font-size is
        /// written into the page.
        /// </summary>
        private const string RealwearManufacturer = "realwear";
        /// <summary>
        /// These tags serve both as split separators and as regex patterns in RenderAsHtml; they
        /// contain no regex metacharacters, so they match literally.
        /// </summary>
        private const string HtmlTableOpenTag = "<table>";
        private const string HtmlTableCloseTag = "</table>";
        /// <summary>
        /// Once true, RaisePropertyChanged and InvokeShowAlert return without doing anything.
        /// </summary>
        protected bool _disposed;
        /// <summary>
        /// Stays null until RegisterHostCapability runs, and while null HasCapability returns
        /// false.
        /// </summary>
        protected IHostCapability _capabilities;
        private bool _validationFailed;
        private ApprovalStatus? _approvalStatus;
        private bool _isBusy;
        private readonly JobInstanceStepModel _jobInstanceStepModel;
        public bool IsChildStep { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValuesCleared;

        public Guid JobInstanceStepId => _jobInstanceStepModel.JobInstanceStepId;
        public Guid Id => Step.StepId;
        public string Title => Step.Title;
        public string Description => Step.Description ?? string.Empty;
        public string StepType => Step.StepType;
        public bool HasWarningText => !string.IsNullOrEmpty(WarningText);
        public string WarningText => Step.WarningText;

        public string Notes { get; set; }
        public string[] Values { get; set; }
        public string[] ValueResourceIds { get; set; }
        public string[] Assets => Step.Assets;
        public virtual string ValidationInfoText { get; }
        public string WorkflowFolderPath { get; set; }
        public Guid? ApprovalId { get; set; }

        public ApprovalStatus? ApprovalStatus
        {
            get => _approvalStatus;
            set => SetProperty(ref _approvalStatus, value);
        }

        public IDictionary<string, string> Metadata { get; set; } = new Dictionary<string, string>();

        public Guid ChildStepId { get; set; }

        public bool ValidationFailed
        {
            get => _validationFailed;
            set
            {
                if (_validationFailed == value) return;
                SetProperty(ref _validationFailed, value);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            protected set => SetProperty(ref _isBusy, value);
        }

        public float AttachmentButtonOpacity { get; set; }
        public event EventHandler ScrollViewScrolled;
        public event EventHandler ScrollViewScrollToAttachments;

        public IStepBase Step { get; }
        public abstract string AnalyticsStepName { get; }

        /// <summary>
        /// Metadata is set to the record's own dictionary, so writing "tags" puts the entry into
        /// that dictionary and overwrites any earlier "tags" value.
        /// </summary>
        protected BaseStepViewModel(
            IStepBase step,
            JobInstanceStepModel jobInstanceStepModel)
        {
            Step = step;
            _jobInstanceStepModel = jobInstanceStepModel;

            Values = _jobInstanceStepModel.Values;
            ValueResourceIds = _jobInstanceStepModel.ValueResourceIds;
            Notes = _jobInstanceStepModel.Notes;
            ApprovalId = _jobInstanceStepModel.ApprovalId;
            ApprovalStatus = _jobInstanceStepModel.ApprovalStatus;

            Metadata = _jobInstanceStepModel.Metadata;
            Metadata["tags"] = step.Tags;
        }

        public void RegisterHostCapability(IHostCapability capabilities)
        {
            _capabilities = capabilities;
        }

        /// <summary>
        /// Checks every interface implemented by the registered object's runtime type and accepts
        /// only an exact type match.
        /// </summary>
        public bool HasCapability(Type capabilityType)
        {
            return _capabilities != null && _capabilities.GetType().GetInterfaces()
                .Any(i => i.UnderlyingSystemType == capabilityType);
        }

        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        public void OnScroll()
        {
            ScrollViewScrolled?.Invoke(this, null);
        }

        /// <summary>
        /// Builds the page body as follows: render the description, strip anchor tags so link text
        /// stays but links are gone, pick a section around the more-detail marker, wrap tables,
        /// then fill the template. For example, with "Intro|--more-detail--|Extra" and detailSplit
        /// true, detail true yields "Extra" and detail false yields "Intro". With detailSplit
        /// false, both sections are joined and the marker is removed.
        /// </summary>
        public string CreateValidHTML(string backgroundColor, string secondaryColor,
            string textColor, bool detailSplit = false, bool detail = false)
        {
            const string anchorStartTag = "<a[^>]*>";
            const string anchorEnd = "</a>";
            // Description is coalesced to empty and never null, so only the empty case skips
            // rendering. The regex removes opening anchor tags along with their attributes.
            var originalContent = string.IsNullOrEmpty(Description) ? string.Empty : Regex.Replace(RenderAsHtml(Description), anchorStartTag, string.Empty);

            var originalContentSanitized =  originalContent.Replace(anchorEnd, string.Empty);
            // On iOS the font string closes the body rule and adds system text styles for headings
            // and small text; on other platforms it only closes the rule.
            var font = DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS
                ? "font: -apple-system-body; } h1 { font: -apple-system-headline; } h2, h3, h4, h5, h6 { font: -apple-system-subheadline; } em, footer, i { font: -apple-system-footnote; } "
                : "} ";
            var fontSize = DeviceInfo.Manufacturer.ToLowerInvariant().Contains(RealwearManufacturer) ? String.Empty : "font-size: 90%;";

            var details = originalContentSanitized?.Split(new string[] { "|--more-detail--|" }, StringSplitOptions.None);

            // If the marker is absent, details has one element, so a detail request falls back to
            // details[0].
            var descriptionWithoutWrapperTable = !detailSplit ? originalContent.Replace("|--more-detail--|", "") :
                                                      detail && details.Length > 1 ? details[1] : details[0];

            var descriptionWithWrapperTable = descriptionWithoutWrapperTable?.Replace(@"<table", @"<div class=""outer""><table").Replace(@"table>", @"table></div>");

            return string.Format(HtmlContent, textColor, backgroundColor, font, textColor,
                secondaryColor, descriptionWithWrapperTable, fontSize);
        }

        public void ScrollToAttachments()
        {
            ScrollViewScrollToAttachments?.Invoke(this, null);
        }

        /// <summary>
        /// The base class only records the flag; derived classes override this to release their own
        /// resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _disposed = disposing;
        }

        /// <summary>
        /// Handles inputs as follows: null or whitespace-only gives an empty array, exactly ""
        /// gives [""], and "  a " gives ["a"].
        /// </summary>
        public void TrimAndSetSingularValue(string value)
        {
            var trimmedString = value?.Trim();
            Values = string.IsNullOrEmpty(trimmedString) && value != string.Empty ? new string[] { } : new[] { trimmedString };
        }

        /// <summary>
        /// Both arrays are reset, and listeners are told through ValuesCleared rather than
        /// PropertyChanged.
        /// </summary>
        public void ClearValues()
        {
            Values = new string[] { };
            ValueResourceIds = new string[] { };
            ValuesCleared?.Invoke(this, null);
        }

        [ExcludeFromCodeCoverage]
        public void SetAttachmentButtonOpacity(float stepAssetsViewYPosition, float scrollViewYOffset, float applicationFrameHeight, float buttonOffset)
        {
            // Child steps never show the attachment button.
            if (ChildStepId != Guid.Empty)
            {
                AttachmentButtonOpacity = 0;
                return;
            }
            
            // This is the assets view's offset from the top of the visible area, truncated to
            // whole units.
            int currentStepPosition = (int)(stepAssetsViewYPosition - scrollViewYOffset);
            // For example, with a frame height of 900 and a buttonOffset of 60, the threshold is
            // 600 + 60 = 660.
            float minimumOpacityPosition = ((applicationFrameHeight * 2) / 3) + buttonOffset;

            // Continuing the example, a position of 700 gives full opacity.
            if (currentStepPosition >= minimumOpacityPosition)
            {
                AttachmentButtonOpacity = 1;
                return;
            }

            // Continuing the example, positions from 600 up to 660 fall here; 630 gives (630 -
            // 600) / 60 = 0.5.
            if (currentStepPosition >= minimumOpacityPosition - buttonOffset) // start of linear scaling within scroll boundaries
            {
                float calcOpacity = (currentStepPosition - (minimumOpacityPosition - buttonOffset)) / buttonOffset;
                AttachmentButtonOpacity = calcOpacity;
                return;
            }

            //step is at bottom of page || too close to top
            if (currentStepPosition < minimumOpacityPosition)
            {
                // Continuing the example, a position of 590 gives 0.
                AttachmentButtonOpacity = 0;
            }
        }

        /// <summary>
        /// Stores the value and returns true only when it differs from the current one. After
        /// disposal the value is still stored, but no event is raised.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (_disposed)
                return;

            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Throws CapabilityNotRegisteredException when no registered capability implements IAlert.
        /// </summary>
        protected void InvokeShowAlert(int id)
        {
            if (_disposed)
                return;

            if (!HasCapability(typeof(IAlert)))
                throw new CapabilityNotRegisteredException("The host set for this viewmodel does not have the IAlert capability");

            (_capabilities as IAlert)?.ShowAlert(id);
        }

        /// <summary>
        /// Splitting on the table tags puts text outside tables at even indices; those parts go
        /// through HTMLRenderer, while table contents at odd indices stay raw. Between parts the
        /// lost tag is put back: if the output so far has more opening than closing tags, a close
        /// tag is added, otherwise an open tag. For example, "A&lt;table&gt;B&lt;/table&gt;C"
        /// becomes rendered A + "&lt;table&gt;" + B + "&lt;/table&gt;" + rendered C.
        /// </summary>
        private string RenderAsHtml(string description)
        {
            var htmlDescription = string.Empty;
            var splitParts = description.Split(new string[] { HtmlTableOpenTag, HtmlTableCloseTag },
                StringSplitOptions.None);
            for (var partIndex = 0; partIndex < splitParts.Length; partIndex++)
            {
                var part = splitParts[partIndex];
                var isOdd = partIndex % 2 != 0;
                if (!isOdd)
                {
                    part = Cyriro.TextRenderer.HTMLRenderer.RenderAsHtml(part);
                }

                htmlDescription += part;
                if (partIndex < splitParts.Length - 1)
                {
                    var openCount = Regex.Matches(htmlDescription, HtmlTableOpenTag).Count;
                    var closeCount = Regex.Matches(htmlDescription, HtmlTableCloseTag).Count;
                    if (openCount > closeCount)
                    {
                        htmlDescription += HtmlTableCloseTag;
                    }
                    else
                    {
                        htmlDescription += HtmlTableOpenTag;
                    }
                }
            }
            return htmlDescription;
        }
    }
}
