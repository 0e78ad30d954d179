/*
 * Fetches the choices of a selection step from its dynamic URL through the job instance controller
 * and keeps them in Choices, keyed by the server's keys. Without network access Choices is set to
 * null and no request is made. A failed, empty or throwing request is logged and reported through
 * an alert id, and Choices keeps its earlier value. SaveValue stores the chosen value as the step
 * value and, when choices are loaded, writes the chosen key, value and detail to the metadata.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Application.Support.InternalExceptions;
using Cyriro.Mobile.Application.Support.Logging;
using Cyriro.Mobile.Components.NetworkConnectivity;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Selection;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.WebApi.DynamicUrl.DataContracts;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class DynamicSelectionStepViewModel : BaseStepViewModel
    {
        public const int DynamicUrlResultRetrievalError = 1;

        /// <summary>
        /// A new source is created on each fetch, and its token is passed to the controller
        /// request.
        /// </summary>
        private CancellationTokenSource _dynamicUrlRequestCancellationTokenSource;

        private readonly IJobInstanceController _jobInstanceController;
        private readonly ILogger _logger;
        private readonly INetworkConnectivity _networkConnectivity;

        public override string AnalyticsStepName => "DynamicSelectionStep";

        public string DynamicUrl => Step.DynamicUrl;

        /// <summary>
        /// Null when there was no network access at the last fetch.
        /// </summary>
        public Dictionary<string, DynamicUrlChoice> Choices { get; protected set; }

        public DynamicSelectionStepViewModel(ISelectionInputStep selectionStep, JobInstanceStepModel jobInstanceStepModel, IJobInstanceController jobInstanceController, ILogger logger, INetworkConnectivity networkConnectivity)
            : base(selectionStep, jobInstanceStepModel)
        {
            this._jobInstanceController = jobInstanceController;
            this._logger = logger;
            this._networkConnectivity = networkConnectivity;
        }

        public async Task GetDynamicUrlResultsAsync()
        {
            _dynamicUrlRequestCancellationTokenSource = new CancellationTokenSource();

            if (!HasNetworkAccess())
            {
                Choices = null;
                return;
            }

            try
            {
                var result = await this._jobInstanceController.GetDynamicUrlResultsAsync(this.DynamicUrl, _dynamicUrlRequestCancellationTokenSource.Token);

                if (result.WasSuccessful)
                {
                    // A success with a null result and a failure status are both thrown here, so
                    // the catch below logs them and shows the same alert as a thrown request.
                    if (result.Result == null)
                        throw new WorkfloPlusException("Server returned a success status code but result was null");

                    var dynamicUrlResult = result.Result;

                    Choices = dynamicUrlResult.Choices;
                }
                else
                {
                    throw new WorkfloPlusException($"Server returned a failure with status: {result.Status}");
                }
            }
            catch (Exception e)
            {
                this._logger.Error("Unable to retrieve DynamicUrl Result", e);
                InvokeShowAlert(DynamicUrlResultRetrievalError);
            }
        }

        public bool HasNetworkAccess()
        {
            // Any access state other than None counts as online, including limited access.
            return this._networkConnectivity.GetNetworkAccessState() != Xamarin.Essentials.NetworkAccess.None;
        }

        public void SaveValue(DynamicUrlChoice choice)
        {
            // A null choice stores a null value.
            TrimAndSetSingularValue(choice?.Value);

            if (Choices != null)
            {
                // A choice matches only when both Value and Detail are equal; with no match the
                // default pair gives a null Key.
                var selectedKey = Choices.FirstOrDefault(x => x.Value.Value == choice?.Value && x.Value.Detail == choice?.Detail);

                Metadata["Key"] = selectedKey.Key;
                Metadata["Value"] = choice?.Value;
                Metadata["Detail"] = choice?.Detail;
            }
        }
    }
}
