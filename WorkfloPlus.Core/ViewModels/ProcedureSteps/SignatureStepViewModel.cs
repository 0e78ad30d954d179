/*
 * Saves a drawn signature as a PNG resource and records its id as the step's single value. The
 * file name comes from the stored id when one exists, and otherwise from a GUID generated per
 * instance, so GetSignatureFilepath points at the saved signature. Saving clears any earlier value
 * and draws a fresh GUID before writing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Signature;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.Controllers;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class SignatureStepViewModel : BaseStepViewModel
    {
        public const int UnableToSaveSignatureAlertId = 1;

        private readonly IResourceController _resourceController;
        private Guid _resourceId = Guid.NewGuid();

        public override string AnalyticsStepName => "SignatureInputStep";

        public SignatureStepViewModel(ISignatureInputStep signatureInputStep, IResourceController resourceController, JobInstanceStepModel jobInstanceStepModel)
            : base(signatureInputStep, jobInstanceStepModel)
        {
            _resourceController = resourceController;
        }

        /// <summary>
        /// Clears the stored value and draws a new GUID, so the next save writes under a different
        /// file name.
        /// </summary>
        public void DeleteImageValueResourceId()
        {
            ValueResourceIds = new string[0];
            _resourceId = Guid.NewGuid();
        }

        /// <summary>
        /// On a successful write the new id is stored; otherwise the unable-to-save alert is raised
        /// and the value stays empty.
        /// </summary>
        public async Task SaveSignatureImageAsync(Stream imageStream, CancellationToken cancellationToken)
        {
            if (ValueResourceIds?.Length > 0)
                DeleteImageValueResourceId();

            var saved = await _resourceController.SaveResourceStreamAsync(GetSignatureFilename(), imageStream, cancellationToken);

            if (saved)
                ValueResourceIds = new[] { $"{_resourceId}" };
            else
                InvokeShowAlert(UnableToSaveSignatureAlertId);
        }

        public string GetSignatureFilepath()
        {
            return Path.Combine(_resourceController.GetResourcesFolderPath(), GetSignatureFilename());
        }

        /// <summary>
        /// Takes the first stored id when present and keeps it in _resourceId, so the name follows
        /// the saved value: a stored id X gives "X.png".
        /// </summary>
        private string GetSignatureFilename()
        {
            if (ValueResourceIds?.Length > 0)
            {
                Guid.TryParse(ValueResourceIds[0], out var resourceId);
                _resourceId = resourceId;
            }

            return $"{_resourceId}.png";
        }
    }
}
