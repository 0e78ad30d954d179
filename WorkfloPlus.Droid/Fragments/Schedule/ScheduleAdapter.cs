/*
 * Maps one flat RecyclerView position range onto three data lists plus header, sync, loading and
 * no-jobs rows. ItemCount sizes the range, GetItemViewType classifies each position,
 * OnCreateViewHolder inflates a layout for that class, and OnBindViewHolder turns the position
 * back into an index in the matching list. All three must use the same offsets, or a row is bound
 * to the wrong item or indexes past a list. Data and sync state change only through the four
 * Update methods, and each one rebinds everything.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Autofac;
using Cyriro.Mobile.Models.WorkSummary;
using WorkfloPlus.Core;
using WorkfloPlus.Core.LocalizationStrings.Schedule;
using WorkfloPlus.Core.ViewModels;
using WorkfloPlus.Core.ViewUtilities;

namespace WorkfloPlus.Droid.Fragments.Schedule
{
    /// <summary>
    /// Lays out one flat list: an optional sync row, then suggestions, scheduled jobs and existing
    /// jobs, each non-empty section under its own header. With no data it shows loading rows, or a
    /// single no-jobs row with an optional sync row.
    /// </summary>
    public class ScheduleAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Used both to inflate every row layout and to hand to the two holders that take a
        /// context.
        /// </summary>
        private readonly Context _context;
        private readonly ScheduleViewModel _viewModel;
        private readonly IDateTimeFormatter _dateTimeFormatter;
        /// <summary>
        /// The lists start empty rather than null because ItemCount and GetItemViewType call Count
        /// and Any on all three before any data arrives.
        /// </summary>
        private IList<WorkSummaryModel> _workSummaries = new List<WorkSummaryModel>();
        private IList<WorkflowSuggestionModel> _workSuggestions = new List<WorkflowSuggestionModel>();
        private IList<WorkSummaryScheduledJobModel> _workScheduledJobs = new List<WorkSummaryScheduledJobModel>();
        /// <summary>
        /// Text and flag for the sync row, kept until the next UpdateSyncStatus call and read only
        /// when that row is bound.
        /// </summary>
        private string _syncText = string.Empty;
        /// <summary>
        /// While this is Loading, GetItemViewType returns Loader for every position; each Update
        /// method sets it to Loaded.
        /// </summary>
        private State _state;
        private bool _shouldShowSyncRow;
        private bool _isSyncing;
        /// <summary>
        /// Counts of header rows before a section: one, two or three sections.
        /// </summary>
        private readonly int _singleHeaderCount = 1;
        /// <summary>
        /// Also reused in ItemCount as the row count for a sync row plus the no-jobs row.
        /// </summary>
        private readonly int _twoSectionHeaderCount = 2;
        /// <summary>
        /// Used only for existing jobs, which follow all three headers when every section has
        /// items.
        /// </summary>
        private readonly int _fullHeaderCount = 3;
        /// <summary>
        /// Placeholder rows shown while nothing has loaded yet.
        /// </summary>
        private readonly int _loadingRowCount = 5;

        /// <summary>
        /// The view model is passed on to each row holder that takes one; the date formatter comes
        /// from the app container and is shared by the two job row types.
        /// </summary>
        public ScheduleAdapter(Context context, ScheduleViewModel viewModel)
        {
            _context = context;
            _viewModel = viewModel;
            _dateTimeFormatter = App.Container.Resolve<IDateTimeFormatter>();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view;
            RecyclerView.ViewHolder viewHolder;

            // viewType is the int returned by GetItemViewType, so the ItemType values here must
            // match the ones returned there.
            switch ((ItemType)viewType)
            {
                case ItemType.Header:
                    // The parent is passed so the row's layout params resolve against it, but
                    // attachToRoot is false because the RecyclerView adds the row itself.
                    view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.row_schedule_header, parent, false);
                    viewHolder = new HeaderItemViewHolder(view);
                    break;
                case ItemType.NoJobs:
                    view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.row_schedule_none, parent, false);
                    viewHolder = new NoJobsItemViewHolder(_viewModel, view);
                    break;
                case ItemType.Loader:
                    view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.row_schedule_loading, parent, false);
                    viewHolder = new LoadingItemViewHolder(view);
                    break;
                case ItemType.Suggestion:
                    view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.row_schedule_suggestion, parent,
                        false);
                    viewHolder = new SuggestionItemViewHolder(_viewModel, view);
                    break;
                case ItemType.ScheduledJob:
                    view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.row_schedule_scheduled_job, parent,
                        false);
                    viewHolder = new ScheduledJobViewHolder(_viewModel, view, _context, _dateTimeFormatter);
                    break;
                case ItemType.SyncStatus:
                    view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.row_schedule_syncing, parent, false);
                    viewHolder = new SyncingItemViewHolder(view);
                    break;
                // Workflow, and any other value not listed above, falls through to the
                // existing-job row.
                default:
                    view = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.row_schedule, parent, false);
                    viewHolder = new ScheduleItemViewHolder(_viewModel, view, _context, _dateTimeFormatter);
                    break;
            }

            return viewHolder;
        }

        /// <summary>
        /// Items plus one header for each non-empty section, plus the sync row. Example: 2
        /// summaries, 3 suggestions, no scheduled jobs and a sync row gives 2+3+1+2 = 8.
        /// </summary>
        public override int ItemCount
        {
            get
            {
                var itemCount = _workSummaries.Count + _workSuggestions.Count + _workScheduledJobs.Count;

                // The sync row adds one whether or not any list has items.
                itemCount += _shouldShowSyncRow ? 1 : 0;

                // One header for each non-empty list; this sum also tells the empty case below
                // apart.
                var headerCounter = _workSummaries.Any() ? 1 : 0;
                headerCounter += _workSuggestions.Any() ? 1 : 0;
                headerCounter += _workScheduledJobs.Any() ? 1 : 0;

                itemCount += headerCounter;

                // Empty lists still need rows: loading placeholders, or sync row plus no-jobs row
                // (2), or the no-jobs row alone (1). No section header means every list is empty.
                if (headerCounter == 0)
                {
                    // Loading placeholders replace the no-jobs row only when there is no data at
                    // all.
                    if (_state == State.Loading)
                    {
                        itemCount = _loadingRowCount;
                    }
                    else if (_shouldShowSyncRow)
                    {
                        itemCount = _twoSectionHeaderCount;
                    }
                    else
                    {
                        itemCount = _singleHeaderCount;
                    }
                }

                return itemCount;
            }
        }

        /// <summary>
        /// Must match ItemCount and OnBindViewHolder offsets for every mix of sections. The sync
        /// row always comes first and shifts all later positions by one.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var syncRowOffset = 0;
            // Checked before any section, so loading rows cover every position whatever the lists
            // hold.
            if (_state == State.Loading) // loading
                return (int)ItemType.Loader;

            // Each branch handles the sync row for its own mix of sections, so syncRowOffset ends
            // as 0 or 1 before any header test.
            if (_workSummaries.Any())
            {
                if (_shouldShowSyncRow)
                {
                    if (position == syncRowOffset)
                        return (int) ItemType.SyncStatus;
                    // From here every header and item position moves down by one.
                    syncRowOffset = 1;
                }

                if (_workSuggestions.Any())
                {
                    if (_workScheduledJobs.Any())
                    {
                        // Headers sit at offset, after the suggestions, and after the scheduled
                        // jobs. Example with no sync row, 3 suggestions and 2 jobs: headers at 0,
                        // 4 and 7.
                        if (position == syncRowOffset ||
                            position == syncRowOffset +
                            _workSuggestions.Count +
                            _singleHeaderCount ||
                            position == syncRowOffset +
                            _workSuggestions.Count +
                            _workScheduledJobs.Count +
                            _twoSectionHeaderCount)
                            return (int)ItemType.Header;
                        // Anything before the second header that is not the first header is a
                        // suggestion.
                        if (position < syncRowOffset + _workSuggestions.Count + _singleHeaderCount)
                            return (int)ItemType.Suggestion;
                        if (position < syncRowOffset + _workSuggestions.Count + _workScheduledJobs.Count + _twoSectionHeaderCount)
                            return (int)ItemType.ScheduledJob;
                        // Positions after the third header are existing jobs.
                        return (int)ItemType.Workflow;
                    }

                    if (position == syncRowOffset ||
                        position == syncRowOffset + _workSuggestions.Count + _singleHeaderCount)
                        return (int)ItemType.Header;
                    if (position < syncRowOffset + _workSuggestions.Count + _singleHeaderCount)
                        return (int)ItemType.Suggestion;
                    return (int)ItemType.Workflow;
                }

                if (_workScheduledJobs.Any())
                {
                    // Example with a sync row and 2 scheduled jobs: sync 0, header 1, jobs 2 and
                    // 3, header 4, existing jobs from 5.
                    if (position == syncRowOffset || position == syncRowOffset + _workScheduledJobs.Count + _singleHeaderCount)
                        return (int)ItemType.Header;
                    if (position < syncRowOffset + _workScheduledJobs.Count + _singleHeaderCount)
                        return (int)ItemType.ScheduledJob;
                    return (int)ItemType.Workflow;
                }

                // Only existing jobs: one header after the optional sync row, then jobs to the
                // end.
                if (position == syncRowOffset)
                    return (int)ItemType.Header;
                return (int)ItemType.Workflow;
            }

            // With no existing jobs there is no existing-jobs header, so the last section runs to
            // the end of the list.
            if (_workSuggestions.Any())
            {
                if (_shouldShowSyncRow)
                {
                    if (position == syncRowOffset)
                        return (int)ItemType.SyncStatus;
                    syncRowOffset = 1;
                }

                if (_workScheduledJobs.Any())
                {
                    if (position == syncRowOffset || position == syncRowOffset + _workSuggestions.Count + _singleHeaderCount)
                        return (int)ItemType.Header;
                    if (position < syncRowOffset + _workSuggestions.Count + _singleHeaderCount)
                        return (int)ItemType.Suggestion;
                    // Everything after the second header is a scheduled job.
                    return (int)ItemType.ScheduledJob;
                }

                if (position == syncRowOffset)
                    return (int)ItemType.Header;
                return (int)ItemType.Suggestion;
            }

            // Only scheduled jobs: header after the optional sync row, then jobs.
            if (_workScheduledJobs.Any())
            {
                if (_shouldShowSyncRow)
                {
                    if (position == syncRowOffset)
                        return (int)ItemType.SyncStatus;
                    syncRowOffset = 1;
                }

                if (position == syncRowOffset)
                    return (int)ItemType.Header;
                return (int)ItemType.ScheduledJob;
            }

            // All lists are empty and not loading: the optional sync row, then a single no-jobs
            // row, matching the count of 1 or 2 in ItemCount.
            if (_shouldShowSyncRow)
            {
                if (position == syncRowOffset)
                    return (int)ItemType.SyncStatus;
                syncRowOffset = 1;
            }
            if (position == syncRowOffset)
                return (int)ItemType.NoJobs;
            return (int)ItemType.Workflow;


        }

        /// <summary>
        /// Turns an adapter position into an index within its section by removing the sync row, the
        /// headers before it and the earlier sections.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The offset is fixed up front here, since the holder type already tells which section
            // the position is in.
            var syncRowOffset = _shouldShowSyncRow ? 1 : 0;
            // The holder type comes from OnCreateViewHolder, which chose it from GetItemViewType
            // for the same position.
            if (holder is ScheduleItemViewHolder itemHolder)
            {
                var workflowPosition = position;

                if (_workSuggestions.Any())
                {
                    if (_workScheduledJobs.Any())
                    {
                        // With all three sections, existing jobs start after three headers plus
                        // both earlier sections.
                        workflowPosition -= syncRowOffset +
                                            _fullHeaderCount +
                                            _workSuggestions.Count +
                                            _workScheduledJobs.Count;
                    }
                    else
                    {
                        // Example with no sync row and 3 suggestions: headers at 0 and 4, first
                        // existing job at 5, and 5 - (0 + 2 + 3) = 0.
                        workflowPosition -= syncRowOffset +
                                            _twoSectionHeaderCount +
                                            _workSuggestions.Count;
                    }
                }
                else if (_workScheduledJobs.Any())
                {
                    // Same shape as the suggestions case, with scheduled jobs as the earlier
                    // section.
                    workflowPosition -= syncRowOffset +
                                        _twoSectionHeaderCount +
                                        _workScheduledJobs.Count;
                }

                // Only existing jobs: one header plus the optional sync row come before them.
                if (!_workSuggestions.Any() && !_workScheduledJobs.Any())
                {
                    workflowPosition--;
                    workflowPosition -= syncRowOffset;
                }

                // The index within the existing-jobs list is passed on with the item.
                itemHolder.Setup(_workSummaries[workflowPosition], workflowPosition);
            }
            else if (holder is HeaderItemViewHolder headerHolder)
            {
                // The first header comes right after the sync row; it names the first section
                // that has items.
                if (position == syncRowOffset && _workSuggestions.Any())
                {
                    // Suggestions are always the first section, so a header at the first slot
                    // names them when there are any.
                    headerHolder.Setup(ScheduleStrings.SuggestedJobs);
                }
                else if (_workScheduledJobs.Any() &&
                         position == syncRowOffset + _workSuggestions.Count + (_workSuggestions.Any() ? _singleHeaderCount : 0))
                {
                    headerHolder.Setup(ScheduleStrings.ScheduledJobs);
                }
                else
                {
                    // Any other header must be the existing-jobs header, the only remaining
                    // section.
                    headerHolder.Setup(ScheduleStrings.ExistingJobs);
                }
            }
            else if (holder is NoJobsItemViewHolder noJobsHolder)
            {
                // The no-jobs and loading rows take no item data.
                noJobsHolder.Setup();
            }
            else if (holder is LoadingItemViewHolder loadingHolder)
            {
                loadingHolder.Setup();
            }
            else if (holder is SuggestionItemViewHolder suggestionHolder)
            {
                // Suggestions always come first, after the sync row and one header.
                var suggestionPosition = position - _singleHeaderCount - syncRowOffset;
                // Example with a sync row: first suggestion at position 2 gives 2 - 1 - 1 = 0.
                suggestionHolder.Setup(_workSuggestions[suggestionPosition]);
            }
            else if (holder is ScheduledJobViewHolder scheduledJobHolder)
            {
                var scheduledJobPosition = position;

                if (_workSuggestions.Any())
                {
                    // Example with no sync row and 3 suggestions: first scheduled job at 5, and 5
                    // - (0 + 2 + 3) = 0.
                    scheduledJobPosition -= syncRowOffset +
                                            _twoSectionHeaderCount +
                                            _workSuggestions.Count;
                }
                else
                {
                    // Without suggestions only one header and the optional sync row come before
                    // the scheduled jobs.
                    scheduledJobPosition -= _singleHeaderCount;
                    scheduledJobPosition -= syncRowOffset;
                }

                scheduledJobHolder.Setup(_workScheduledJobs[scheduledJobPosition], scheduledJobPosition);
            }
            else if (holder is SyncingItemViewHolder syncHolder)
            {
                // Shows the text and syncing flag stored by the last UpdateSyncStatus call.
                syncHolder.Setup(_syncText, _isSyncing);
            }
        }

        /// <summary>
        /// Each update method marks the adapter loaded and redraws it fully, so loading
        /// placeholders disappear after the first call.
        /// </summary>
        public void UpdateSyncStatus(bool shouldShow, string syncText, bool isSyncing)
        {
            _shouldShowSyncRow = shouldShow;
            _syncText = syncText;
            _isSyncing = isSyncing;
            _state = State.Loaded;
            // Any change to sync visibility or to a list's size moves the positions of every later
            // row, so the whole list is rebound rather than single items.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// The list is stored as passed in, so later changes to it by the caller show up on the
        /// next redraw.
        /// </summary>
        public void UpdateWorkSummaries(IList<WorkSummaryModel> workSummaries)
        {
            // The list must not be null, since ItemCount and GetItemViewType read Count and Any on
            // it; an empty list gives the no-jobs row, not loading rows.
            _workSummaries = workSummaries;
            _state = State.Loaded;
            NotifyDataSetChanged();
        }

        public void UpdateWorkSuggestions(IList<WorkflowSuggestionModel> workSuggestions)
        {
            // Same rules as the work summaries: not null, and it changes which headers and offsets
            // apply.
            _workSuggestions = workSuggestions;
            _state = State.Loaded;
            NotifyDataSetChanged();
        }

        public void UpdateWorkScheduledJobs(IList<WorkSummaryScheduledJobModel> scheduledJobs)
        {
            // Setting this also moves existing-job positions, since scheduled jobs and their
            // header sit before them.
            _workScheduledJobs = scheduledJobs;
            _state = State.Loaded;
            NotifyDataSetChanged();
        }
    }
}
