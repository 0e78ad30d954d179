/*
 * Hosts a form step's child step view models and connects each barcode child that has a linked
 * step to the matching numeric child. The form registers itself as the scan listener of those
 * barcode children when it is built and removes itself on dispose. In a loop form, scanning a
 * different barcode over an existing one asks the loop listener to start the next iteration.
 * Otherwise the linked numeric child is told whether the barcode changed and whether an old one
 * existed. The title shows the current and total iterations for loop forms.
 */
using System.Collections.Generic;
using System.Linq;
using static Cyriro.Mobile.Application.Support.Extensions.GuidExtensions;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.FormStep;
using Cyriro.Mobile.Models.Steps;
using WorkfloPlus.Core.ViewModels.Support;

namespace WorkfloPlus.Core.ViewModels.ProcedureSteps
{
    public class FormStepViewModel : BaseStepViewModel, IBarcodeScannedListener
    {
        private readonly ILinkedBarcodeLoopListener _linkedBarcodeLoopListener;

        public override string AnalyticsStepName => "FormStep";

        public bool IsLoopStep { get; }
        /// <summary>
        /// Both iteration counts stay null until SetCurrentAndTotalLoopIterations is called.
        /// </summary>
        public int ? LoopIteration { get; private set; }
        public int ? TotalIterations { get; private set; }

        public IEnumerable<IBaseStepViewModel> ChildStepViewModels { get; }

        public string TitleText 
        {
            get 
            {
                if (!IsLoopStep) return Title;

                // Iteration 2 of 5 shows as "Title - 2/5"; unset counts leave the numbers empty.
                return $"{Title} - {LoopIteration}/{TotalIterations}";
            }
        }

        public FormStepViewModel(IFormStep formStep, IEnumerable<IBaseStepViewModel> childViewModels, JobInstanceStepModel jobInstanceStepModel, 
            ILinkedBarcodeLoopListener linkedBarcodeLoopListener)
            : base(formStep, jobInstanceStepModel)
        {
            IsLoopStep = formStep.IsLoopStep;
            // ChildStepViewModels must be set before the two calls below, which search it for
            // linked barcode children.
            ChildStepViewModels = childViewModels;
            _linkedBarcodeLoopListener = linkedBarcodeLoopListener;
            AddBarcodeScannedListenerForLinkedSteps();
            SetBarcodeEditableFalse();
        }

        public void SetNewBarcodeOnNewLoop(string barcode)
        {
            // Only the first barcode child receives the barcode.
            var barcodeViewModel =
                this.ChildStepViewModels.FirstOrDefault(x => x is IBarcodeStepViewModel) as IBarcodeStepViewModel;

            barcodeViewModel?.HandleBarcodeScanned(barcode);
        }

        public void BarcodeScanned(IBarcodeStepViewModel barcodeStepViewModel, string barcode, string oldBarcode)
        {
            var barcodeHasChanged = !barcode.Equals(oldBarcode);
            var oldBarcodeExists = !string.IsNullOrEmpty(oldBarcode);

            // In a loop form, a changed barcode that replaces an existing one starts a new
            // iteration, and the linked numeric child is not updated.
            if (IsLoopStep && barcodeHasChanged && oldBarcodeExists)
            {
                _linkedBarcodeLoopListener.GoToNextLoop(barcode);
                return;
            }

            // SingleOrDefault throws when more than one child has the linked step id; a child that
            // is not a numeric step view model gives null, and nothing is updated.
            var matchingChildStepViewModel = ChildStepViewModels.SingleOrDefault(x => x.Step.StepId == barcodeStepViewModel.LinkedStepId) as IBaseNumericStepViewModel;

            matchingChildStepViewModel?.HandleLinkedBarcodeStepScannedBarcode(barcodeHasChanged, oldBarcodeExists);
        }

        public void SetCurrentAndTotalLoopIterations(int? loopIteration, int? totalIterations)
        {
            LoopIteration = loopIteration;
            TotalIterations = totalIterations;
        }

        public void ClearForm()
        {
            foreach (var childStepViewModel in ChildStepViewModels)
            {
                // Each child clears its own values; the form's own values are not touched.
                childStepViewModel.ClearValues();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Clears the scan listener on the linked barcode children so they stop calling
                // back into this form.
                RemoveBarcodeScannedListenerForLinkedSteps();
            }
        }

        private List<BarcodeStepViewModel> GetBarcodeStepViewModelsWithLinkedSteps()
        {
           // Only BarcodeStepViewModel instances with a non-empty linked step id are returned; a
           // null child list gives an empty list.
           return ChildStepViewModels?.Where(x => x is BarcodeStepViewModel barcodeStepViewModel && !barcodeStepViewModel.LinkedStepId.IsEmpty())
                   .Select(x => x as BarcodeStepViewModel).ToList() ?? new List<BarcodeStepViewModel>();
        }

        private void AddBarcodeScannedListenerForLinkedSteps()
        {
            GetBarcodeStepViewModelsWithLinkedSteps().ForEach(x => x.BarcodeScannedListener = this);
        }

        private void RemoveBarcodeScannedListenerForLinkedSteps()
        {
            GetBarcodeStepViewModelsWithLinkedSteps().ForEach(x => x.BarcodeScannedListener = null);
        }

        private void SetBarcodeEditableFalse()
        {
            // Linked barcodes can't be edited by hand in loop forms; in other forms they keep
            // their editable setting.
            if(IsLoopStep)
                GetBarcodeStepViewModelsWithLinkedSteps().ForEach(x => x.BarcodeEditable = false);
        }
    }
}
