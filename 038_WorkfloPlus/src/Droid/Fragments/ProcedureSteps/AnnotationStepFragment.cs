using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Autofac;
using Cyriro.Mobile.Externals.ProcedureProProxy.Steps.Annotation;
using WorkfloPlus.Core;
using WorkfloPlus.Core.Controllers;
using WorkfloPlus.Core.LocalizationStrings.InJob;
using WorkfloPlus.Core.ViewModels.ProcedureSteps;
using WorkfloPlus.Droid.Activities.Navigation;

namespace WorkfloPlus.Droid.Fragments.ProcedureSteps
{
    /// <summary>
    /// An annotation step: the step's asset, or its annotated copy once saved, and Annotate, which
    /// opens the annotation screen on it. The saved drawing becomes the step's image resource;
    /// saving it reset to the bare asset clears the step.
    /// </summary>
    public class AnnotationStepFragment : BaseStepFragment<BaseStepViewModel>
    {
        private const int AnnotationRequestCode = 1891;
        private const string ExtensionJpeg = ".jpg";

        private readonly IResourceController _resourceController;
        private ImageView _imageAnnotation;
        private Button _buttonAnnotate;

        public AnnotationStepFragment(BaseStepViewModel stepViewModel) : base(stepViewModel)
        {
            _resourceController = App.Container.Resolve<IResourceController>();
        }

        private string AssetPath => Path.Combine(ViewModel.WorkflowFolderPath ?? string.Empty, ((IAnnotationInputStep)ViewModel.Step).AssetToAnnotate ?? string.Empty);

        private string AnnotatedPath => ViewModel.ValueResourceIds?.Length > 0 && Guid.TryParse(ViewModel.ValueResourceIds[0], out var resourceId)
            ? _resourceController.GetResourcePathIfExists(resourceId)
            : null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_annotation_step, container, false);
            _imageAnnotation = view.FindViewById<ImageView>(Resource.Id.imageStepAnnotation);
            _buttonAnnotate = view.FindViewById<Button>(Resource.Id.buttonStepAnnotate);
            _buttonAnnotate.Text = InJob.Annotate;
            ShowImage();
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            _buttonAnnotate.Click += ButtonAnnotate_Click;
        }

        public override void OnStop()
        {
            base.OnStop();
            _buttonAnnotate.Click -= ButtonAnnotate_Click;
        }

        /// <summary>
        /// An edited drawing is kept as a new resource named by the id the screen was given.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != AnnotationRequestCode || resultCode != (int)Result.Ok)
                return;

            var resultPath = data.GetStringExtra("AnnotationImage");
            ViewModel.ValueResourceIds = new string[0];
            if (data.GetBooleanExtra("AnnotationHasEdits", false))
            {
                var resourceId = data.GetStringExtra("AnnotationResource");
                File.Move(resultPath, Path.Combine(_resourceController.GetResourcesFolderPath(), resourceId + ExtensionJpeg));
                ViewModel.ValueResourceIds = new[] { resourceId };
                ViewModel.ValidationFailed = false;
            }
            else
            {
                File.Delete(resultPath);
            }

            ShowImage();
        }

        protected override void SetColors()
        {
        }

        private void ShowImage()
        {
            var path = AnnotatedPath ?? AssetPath;
            _imageAnnotation.SetImageBitmap(File.Exists(path) ? BitmapFactory.DecodeFile(path) : null);
        }

        /// <summary>
        /// An annotated copy opens with the bare asset as its original, so Reset goes back to it.
        /// </summary>
        private void ButtonAnnotate_Click(object sender, EventArgs e)
        {
            InJobActivity.CancelInboundDataSync();
            var annotatedPath = AnnotatedPath;
            StartActivityForResult(
                AnnotationNavigation.CreateNavigationIntent(Activity, annotatedPath ?? AssetPath, annotatedPath == null ? null : AssetPath, Guid.NewGuid(), _resourceController.GetResourcesFolderPath()),
                AnnotationRequestCode);
        }
    }
}
