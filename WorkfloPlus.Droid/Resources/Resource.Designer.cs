// Resource ids as aapt numbers them: R.java of this Resources folder (Debian aapt 10, android-framework-res), in C#.
// control_fragment_step_title and asset_list_assets, ids the step layouts share with the controls library, are that library's.
namespace WorkfloPlus.Droid
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int expand = 0x7f050000;
            public const int rotate = 0x7f050001;
            public const int spin_indefinitely = 0x7f050002;
            public const int syncing_icon_animation = 0x7f050003;
            public const int syncing_icon_rotation = 0x7f050004;
        }

        public partial class Color
        {
            public const int darkblue = 0x7f060000;
            public const int errorAccent = 0x7f060001;
            public const int error_red = 0x7f060002;
            public const int halftone = 0x7f060003;
            public const int lightblue = 0x7f060004;
            public const int mediaColour = 0x7f060005;
            public const int mediaPortionColour = 0x7f060006;
            public const int media_step_loop = 0x7f060007;
            public const int media_step_not_loop = 0x7f060008;
            public const int normalLink = 0x7f060009;
            public const int procedure_step_image_capture_button_delete_background = 0x7f06000a;
            public const int procedure_step_image_capture_button_text = 0x7f06000b;
            public const int procedure_step_loop_image_capture_button_text = 0x7f06000c;
            public const int procedure_step_loop_signature_canvas_border_color = 0x7f06000d;
            public const int tabtextcolor = 0x7f06000e;
            public const int theme_navy = 0x7f06000f;
            public const int theme_orange = 0x7f060010;
            public const int white = 0x7f060011;
            public const int workflo_accent_primary_recommended = 0x7f060012;
            public const int workflo_accent_repeat_step = 0x7f060013;
        }

        public partial class Dimension
        {
            public const int rounded_corner_radius = 0x7f070000;
        }

        public partial class Drawable
        {
            public const int check = 0x7f020000;
            public const int cross_hazard = 0x7f020001;
            public const int custom_selection_warning_background = 0x7f020002;
            public const int dotted_border = 0x7f020003;
            public const int dotted_border_red = 0x7f020004;
            public const int ic_add = 0x7f020005;
            public const int ic_add_photo = 0x7f020006;
            public const int ic_add_video = 0x7f020007;
            public const int ic_circle = 0x7f020008;
            public const int ic_circle_priority = 0x7f020009;
            public const int ic_clear = 0x7f02000a;
            public const int ic_download = 0x7f02000b;
            public const int ic_job_abandoned = 0x7f02000c;
            public const int ic_job_active = 0x7f02000d;
            public const int ic_job_complete = 0x7f02000e;
            public const int ic_job_completed = 0x7f02000f;
            public const int ic_job_inprogress = 0x7f020010;
            public const int ic_job_notavailable = 0x7f020011;
            public const int ic_job_paused = 0x7f020012;
            public const int ic_job_pauseinstance = 0x7f020013;
            public const int ic_job_stop = 0x7f020014;
            public const int ic_nojobs_schedule = 0x7f020015;
            public const int icon_custom_background_repeat_step = 0x7f020016;
            public const int icon_nav_back_material = 0x7f020017;
            public const int media_icon = 0x7f020018;
            public const int notdownloaded = 0x7f020019;
            public const int NotificationIcon = 0x7f02001a;
            public const int procedure_step_image_capture_retake_button_background = 0x7f02001b;
            public const int procedure_step_loop_image_capture_retake_button_background = 0x7f02001c;
            public const int selection_button_background_loop = 0x7f02001d;
            public const int selection_button_background_not_loop = 0x7f02001e;
            public const int selection_button_selected_loop_background = 0x7f02001f;
            public const int selection_button_selected_not_loop_background = 0x7f020020;
            public const int ui_icon_doc_large = 0x7f020021;
            public const int ui_icon_file_large = 0x7f020022;
            public const int ui_icon_video_large = 0x7f020023;
            public const int ui_icon_web_large = 0x7f020024;
        }

        public partial class Id
        {
            public const int Button_BackToTeamName = 0x7f0b0089;
            public const int Button_BackToWelcome = 0x7f0b0085;
            public const int Button_CloudOnlyBackToTeamName = 0x7f0b0093;
            public const int Button_SignIn = 0x7f0b009a;
            public const int Button_SignInAuth0 = 0x7f0b0091;
            public const int Button_SignInGoogle = 0x7f0b008f;
            public const int Button_SignInMicrosoft = 0x7f0b0090;
            public const int CloudOnlySignIn_Auth0_Text = 0x7f0b0099;
            public const int CloudOnlySignIn_Fields = 0x7f0b0092;
            public const int CloudOnlySignIn_Google_Text = 0x7f0b0095;
            public const int CloudOnlySignIn_Microsoft_Text = 0x7f0b0097;
            public const int CloudOnlySignIn_SignInAuth0 = 0x7f0b0098;
            public const int CloudOnlySignIn_SignInGoogle = 0x7f0b0094;
            public const int CloudOnlySignIn_SignInMicrosoft = 0x7f0b0096;
            public const int ContainerLoadingJobs = 0x7f0b0076;
            public const int ContainerNoJobs = 0x7f0b0079;
            public const int ImageJobStatusType = 0x7f0b007c;
            public const int ImageJobType = 0x7f0b007d;
            public const int ImageStepWarningIcon = 0x7f0b00c5;
            public const int ImageViewSyncPendingIcon = 0x7f0b0080;
            public const int ImageViewSyncingIcon = 0x7f0b0081;
            public const int Image_LoginProgress = 0x7f0b009c;
            public const int Image_Logo = 0x7f0b0083;
            public const int Input_Password = 0x7f0b008c;
            public const int Input_ServerUrl = 0x7f0b00c0;
            public const int Input_TeamName = 0x7f0b0087;
            public const int Input_Username = 0x7f0b008b;
            public const int LabelJobName = 0x7f0b007e;
            public const int LabelJobStatus = 0x7f0b007f;
            public const int LabelLoadingJobs = 0x7f0b0078;
            public const int LabelNoJobs = 0x7f0b007a;
            public const int LabelStepDescription = 0x7f0b00c6;
            public const int LabelStepTitle = 0x7f0b00c4;
            public const int LabelTryRefresh = 0x7f0b007b;
            public const int Layout_Fields_SignIn = 0x7f0b0088;
            public const int Layout_Fields_TeamName = 0x7f0b0084;
            public const int Layout_LoginDivider = 0x7f0b008d;
            public const int Layout_OuterLogin = 0x7f0b0082;
            public const int RecyclerView = 0x7f0b0075;
            public const int Reveal_Progress = 0x7f0b009b;
            public const int SwipeRefreshHistory = 0x7f0b0074;
            public const int Text_ExternalLoginOrDivider = 0x7f0b008e;
            public const int Text_TeamNamePrompt = 0x7f0b0086;
            public const int Text_UsernamePasswordPrompt = 0x7f0b008a;
            public const int annotationCanvas = 0x7f0b0001;
            public const int btnSaveNote = 0x7f0b00c2;
            public const int buttonAbandonJob = 0x7f0b003b;
            public const int buttonAnnotationReset = 0x7f0b0002;
            public const int buttonAnnotationSave = 0x7f0b0003;
            public const int buttonAsset = 0x7f0b00aa;
            public const int buttonCancelDownload = 0x7f0b0036;
            public const int buttonCancelDownloadReport = 0x7f0b003a;
            public const int buttonCancelProcessing = 0x7f0b00a6;
            public const int buttonDeleteResource = 0x7f0b00a2;
            public const int buttonInJobAttachments = 0x7f0b000d;
            public const int buttonInJobDeleteLoop = 0x7f0b0009;
            public const int buttonInJobNext = 0x7f0b000e;
            public const int buttonInJobNextLoop = 0x7f0b000a;
            public const int buttonInJobNotes = 0x7f0b000c;
            public const int buttonInJobPrevious = 0x7f0b000b;
            public const int buttonItemSelection = 0x7f0b00a1;
            public const int buttonJobCompleteCancelReport = 0x7f0b0012;
            public const int buttonJobCompleteDashboard = 0x7f0b0015;
            public const int buttonJobCompleteRestartJob = 0x7f0b0014;
            public const int buttonJobCompleteStartNewJob = 0x7f0b0013;
            public const int buttonJobCompleteViewReport = 0x7f0b0011;
            public const int buttonResumeJob = 0x7f0b0038;
            public const int buttonStartDownload = 0x7f0b0035;
            public const int buttonStartDownloadReport = 0x7f0b0039;
            public const int buttonStartJob = 0x7f0b0037;
            public const int buttonStepDate = 0x7f0b004e;
            public const int buttonStepScanBarcode = 0x7f0b004c;
            public const int buttonStepTime = 0x7f0b004f;
            public const int button_capture_photo_video = 0x7f0b009d;
            public const int button_choose_from_gallery = 0x7f0b009e;
            public const int button_no_jobs = 0x7f0b00b6;
            public const int customSelectionList = 0x7f0b00bc;
            public const int decisionList = 0x7f0b0047;
            public const int dialog_potential_companies_listview_companies = 0x7f0b0049;
            public const int editText = 0x7f0b0042;
            public const int editTextJobName = 0x7f0b0043;
            public const int fragment_procedure_step_signature_content_button_clear = 0x7f0b005d;
            public const int fragment_procedure_step_signature_content_signature_view = 0x7f0b005c;
            public const int fragment_settings_button_bluetooth_system_settings = 0x7f0b0069;
            public const int fragment_settings_button_bluetooth_title = 0x7f0b0067;
            public const int fragment_settings_button_bluetooth_value = 0x7f0b006a;
            public const int fragment_settings_button_logout = 0x7f0b0071;
            public const int fragment_settings_button_optimise_media_upload_title = 0x7f0b006b;
            public const int fragment_settings_button_optimise_media_upload_value = 0x7f0b006d;
            public const int fragment_settings_label_intranet_mode = 0x7f0b0066;
            public const int fragment_settings_label_teamname_title = 0x7f0b0064;
            public const int fragment_settings_label_teamname_value = 0x7f0b0065;
            public const int fragment_settings_label_username_title = 0x7f0b0062;
            public const int fragment_settings_label_username_value = 0x7f0b0063;
            public const int fragment_settings_label_version_title = 0x7f0b006f;
            public const int fragment_settings_label_version_value = 0x7f0b0070;
            public const int fragment_settings_layout_build_version = 0x7f0b006e;
            public const int fragment_settings_switch_bluetooth = 0x7f0b0068;
            public const int fragment_settings_switch_optimise_media_upload = 0x7f0b006c;
            public const int frameInJobStep = 0x7f0b0007;
            public const int frameLandingContent = 0x7f0b003f;
            public const int imageJobStatus = 0x7f0b0018;
            public const int imageNewSelection = 0x7f0b00be;
            public const int imageProcessing = 0x7f0b0034;
            public const int imageProgressIndicator = 0x7f0b003d;
            public const int imageThumbnail = 0x7f0b00a0;
            public const int imageViewLoadingJobs = 0x7f0b0077;
            public const int imageViewSyncPendingIcon = 0x7f0b001c;
            public const int imageViewSyncStatusIcon = 0x7f0b001b;
            public const int image_tap_to_add_photo = 0x7f0b0052;
            public const int image_tap_to_add_video = 0x7f0b0056;
            public const int imageview_jobtype = 0x7f0b00ad;
            public const int imageview_no_jobs = 0x7f0b00b3;
            public const int imageview_status = 0x7f0b00ac;
            public const int imgJobIcon = 0x7f0b00a7;
            public const int inputNotes = 0x7f0b00c3;
            public const int inputStepBarcode = 0x7f0b004b;
            public const int inputStepNumber = 0x7f0b005a;
            public const int inputStepText = 0x7f0b0072;
            public const int inputTextCustomSelectionName = 0x7f0b0044;
            public const int jobNameLabel = 0x7f0b00a8;
            public const int labelAuthorTitle = 0x7f0b002b;
            public const int labelAuthorValue = 0x7f0b002c;
            public const int labelCommentsTitle = 0x7f0b0031;
            public const int labelCommentsValue = 0x7f0b0032;
            public const int labelDate = 0x7f0b005f;
            public const int labelDescriptionTitle = 0x7f0b002f;
            public const int labelDescriptionValue = 0x7f0b0030;
            public const int labelInJobStepNumber = 0x7f0b0005;
            public const int labelJobCompleteName = 0x7f0b0010;
            public const int labelOverdueText = 0x7f0b0023;
            public const int labelProcessing = 0x7f0b00a5;
            public const int labelScheduledJobDescriptionTitle = 0x7f0b0024;
            public const int labelScheduledJobDescriptionValue = 0x7f0b0025;
            public const int labelScheduledTitle = 0x7f0b0020;
            public const int labelScheduledValue = 0x7f0b0022;
            public const int labelSizeTitle = 0x7f0b002d;
            public const int labelSizeValue = 0x7f0b002e;
            public const int labelStatus = 0x7f0b0019;
            public const int labelStepBarcodeValidationInfo = 0x7f0b004d;
            public const int labelStepDateTimeValidationInfo = 0x7f0b0050;
            public const int labelStepNotImplemented = 0x7f0b0059;
            public const int labelStepNumberValidationInfo = 0x7f0b005b;
            public const int labelStepTextValidationInfo = 0x7f0b0073;
            public const int labelSyncStatus = 0x7f0b001d;
            public const int labelTapToSelectCustomOption = 0x7f0b00bf;
            public const int labelTemplateTitle = 0x7f0b0029;
            public const int labelTemplateValue = 0x7f0b002a;
            public const int labelTitle = 0x7f0b0017;
            public const int labelUserName = 0x7f0b005e;
            public const int labelVersionTitle = 0x7f0b0027;
            public const int labelVersionValue = 0x7f0b0028;
            public const int labelWorkflowNotAvailable = 0x7f0b001f;
            public const int label_get_started = 0x7f0b00b5;
            public const int label_group_header_text = 0x7f0b00c7;
            public const int label_name = 0x7f0b00ae;
            public const int label_no_jobs = 0x7f0b00b4;
            public const int label_status = 0x7f0b00af;
            public const int label_sync_text = 0x7f0b00b9;
            public const int label_sync_title = 0x7f0b00b8;
            public const int label_tap_to_add_photo = 0x7f0b0053;
            public const int label_tap_to_add_video = 0x7f0b0057;
            public const int label_username = 0x7f0b00c8;
            public const int layoutBottomNavigation = 0x7f0b0033;
            public const int layoutInJobLoop = 0x7f0b0008;
            public const int layoutProcessedItem = 0x7f0b009f;
            public const int layoutProgress = 0x7f0b003c;
            public const int layoutScheduledContent = 0x7f0b0021;
            public const int layoutSyncStatus = 0x7f0b001a;
            public const int layoutTapToSelectOptions = 0x7f0b00bd;
            public const int layoutUnprocessedItem = 0x7f0b00a3;
            public const int layoutWorkflowIsAvailable = 0x7f0b0026;
            public const int layoutWorkflowNotAvailable = 0x7f0b001e;
            public const int layout_tap_to_add_photo = 0x7f0b0051;
            public const int layout_tap_to_add_video = 0x7f0b0055;
            public const int listNewJobs = 0x7f0b0041;
            public const int media_list_photo = 0x7f0b0054;
            public const int media_list_video = 0x7f0b0058;
            public const int menuItemAbandonJob = 0x7f0b00ca;
            public const int menuItemRestartJob = 0x7f0b00cb;
            public const int menuItemTransferJob = 0x7f0b00cc;
            public const int progressProcessing = 0x7f0b00a4;
            public const int recyclerAssets = 0x7f0b004a;
            public const int rvSchedule = 0x7f0b0061;
            public const int scrollInJob = 0x7f0b0006;
            public const int selectionList = 0x7f0b00ba;
            public const int separatorView = 0x7f0b00bb;
            public const int shimmerLayout = 0x7f0b00b2;
            public const int srlSchedule = 0x7f0b0060;
            public const int statusLabel = 0x7f0b00a9;
            public const int syncing_icon = 0x7f0b00b7;
            public const int tabLayoutLanding = 0x7f0b003e;
            public const int textAsset = 0x7f0b00ab;
            public const int textview_spinner_item = 0x7f0b0045;
            public const int toolbar = 0x7f0b00c1;
            public const int toolbarAnnotation = 0x7f0b0000;
            public const int toolbarInJob = 0x7f0b0004;
            public const int toolbarJobComplete = 0x7f0b000f;
            public const int toolbarJobDetail = 0x7f0b0016;
            public const int toolbarNewJob = 0x7f0b0040;
            public const int users_recyclerview = 0x7f0b00c9;
            public const int worksummary_item_sync_icon = 0x7f0b00b0;
            public const int worksummary_item_syncing_icon = 0x7f0b00b1;
        }

        public partial class Layout
        {
            public const int activity_annotation = 0x7f040000;
            public const int activity_in_job = 0x7f040001;
            public const int activity_job_complete = 0x7f040002;
            public const int activity_job_details = 0x7f040003;
            public const int activity_landing = 0x7f040004;
            public const int activity_new_job = 0x7f040005;
            public const int activity_splashscreen = 0x7f040006;
            public const int alert_edit_dialog = 0x7f040007;
            public const int alert_edit_dialog_job_name = 0x7f040008;
            public const int custom_selection_input_dialog_layout = 0x7f040009;
            public const int custom_spinner_cell = 0x7f04000a;
            public const int decision_fragment = 0x7f04000b;
            public const int dialog_bluetooth_device_selector = 0x7f04000c;
            public const int fragment_assets = 0x7f04000d;
            public const int fragment_barcode_step = 0x7f04000e;
            public const int fragment_date_time_step = 0x7f04000f;
            public const int fragment_instruction_step = 0x7f040010;
            public const int fragment_media_step = 0x7f040011;
            public const int fragment_not_implemented_step = 0x7f040012;
            public const int fragment_numeric_step = 0x7f040013;
            public const int fragment_procedure_step_signature = 0x7f040014;
            public const int fragment_schedule = 0x7f040015;
            public const int fragment_settings = 0x7f040016;
            public const int fragment_text_input_step = 0x7f040017;
            public const int HistoryFragment = 0x7f040018;
            public const int HistoryItem = 0x7f040019;
            public const int Login = 0x7f04001a;
            public const int media_bottom_sheet = 0x7f04001b;
            public const int media_item_layout = 0x7f04001c;
            public const int new_job_item = 0x7f04001d;
            public const int page_asset_alert_item = 0x7f04001e;
            public const int row_schedule = 0x7f04001f;
            public const int row_schedule_header = 0x7f040020;
            public const int row_schedule_loading = 0x7f040021;
            public const int row_schedule_none = 0x7f040022;
            public const int row_schedule_scheduled_job = 0x7f040023;
            public const int row_schedule_suggestion = 0x7f040024;
            public const int row_schedule_syncing = 0x7f040025;
            public const int selection_fragment = 0x7f040026;
            public const int selection_item_layout = 0x7f040027;
            public const int ServerURLDialog = 0x7f040028;
            public const int StepNotesView = 0x7f040029;
            public const int StepTitleFragment = 0x7f04002a;
            public const int transfer_job_group_header_item = 0x7f04002b;
            public const int transfer_job_user_item = 0x7f04002c;
            public const int transferjob = 0x7f04002d;
        }

        public partial class Menu
        {
            public const int job_details_menu = 0x7f0a0000;
        }

        public partial class Mipmap
        {
            public const int icon = 0x7f030000;
        }

        public partial class String
        {
            public const int app_name = 0x7f080000;
        }

        public partial class Style
        {
            public const int AppTheme = 0x7f090000;
            public const int LoginActivityTheme = 0x7f090001;
            public const int SplashScreenActivityTheme = 0x7f090002;
        }
    }
}
