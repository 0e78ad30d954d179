// Resource ids as aapt numbers them: R.java of this Resources folder (Debian aapt 10, android-framework-res),
// converted to C#. File names were lower-cased for aapt (as Xamarin.Android does) and keep their casing here.
// Ids these layouts share with the controls libraries (label_step_title and label_validation_info with
// WorkfloPlus.Droid.Presentation.Controls.Droid.Resource, list_recyclerview with the RealWear controls' Resource)
// take those libraries' values: one value per id name across the app, as in a Xamarin.Android build.
namespace WorkfloPlus.Realwear
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int rotate = 0x7f050000;
            public const int rotate_clockwise = 0x7f050001;
        }

        public partial class Color
        {
            public const int detail_background_color = 0x7f060000;
            public const int fontLink = 0x7f060001;
            public const int grey_60 = 0x7f060002;
            public const int grey_80 = 0x7f060003;
            public const int red = 0x7f060004;
            public const int tabTextColour = 0x7f060005;
            public const int textColor = 0x7f060006;
            public const int warningColour = 0x7f060007;
            public const int white = 0x7f060008;
        }

        public partial class Dimension
        {
            public const int MediaStepLeftButtonItemRightMargin = 0x7f070000;
            public const int text_size_very_large = 0x7f070002;
            public const int ViewResourceRounderCornerSize = 0x7f070001;
        }

        public partial class Drawable
        {
            public const int desicion_default = 0x7f020000;
            public const int desicion_more_options = 0x7f020001;
            public const int desicion_more_options_selected = 0x7f020002;
            public const int grey_info = 0x7f020003;
            public const int grey_tick = 0x7f020004;
            public const int ic_delegate_stairs_gesture_1 = 0x7f020005;
            public const int ic_delegate_stairs_gesture_1_selected = 0x7f020006;
            public const int ic_delegate_stairs_gesture_2 = 0x7f020007;
            public const int ic_delegate_stairs_gesture_2_selected = 0x7f020008;
            public const int ic_delegate_stairs_gesture_3 = 0x7f020009;
            public const int ic_delegate_stairs_gesture_3_selected = 0x7f02000a;
            public const int ic_delegate_stairs_gesture_4 = 0x7f02000b;
            public const int ic_delegate_stairs_gesture_4_selected = 0x7f02000c;
            public const int ic_delegate_stairs_gesture_5 = 0x7f02000d;
            public const int ic_delegate_stairs_gesture_5_selected = 0x7f02000e;
            public const int ic_delegate_stairs_gesture_6 = 0x7f02000f;
            public const int ic_delegate_stairs_gesture_6_selected = 0x7f020010;
            public const int icon_img_five = 0x7f020011;
            public const int icon_img_four = 0x7f020012;
            public const int icon_img_one = 0x7f020013;
            public const int icon_img_six = 0x7f020014;
            public const int icon_img_three = 0x7f020015;
            public const int icon_img_two = 0x7f020016;
            public const int red_error = 0x7f020017;
            public const int yellow_warning = 0x7f020018;
        }

        public partial class Id
        {
            public const int assetBarControl = 0x7f0a0006;
            public const int bottomNavigation = 0x7f0a004c;
            public const int button_dashboard = 0x7f0a0004;
            public const int button_decision_option = 0x7f0a008c;
            public const int button_full_text = 0x7f0a005e;
            public const int button_item = 0x7f0a008e;
            public const int button_job_history = 0x7f0a002b;
            public const int button_list_action = 0x7f0a0032;
            public const int button_logout = 0x7f0a0042;
            public const int button_new_job = 0x7f0a0026;
            public const int button_next_step = 0x7f0a000c;
            public const int button_ok = 0x7f0a000b;
            public const int button_previous_step = 0x7f0a0008;
            public const int button_read_more = 0x7f0a0083;
            public const int button_repeat = 0x7f0a000a;
            public const int button_request_help = 0x7f0a002d;
            public const int button_scan_code = 0x7f0a0027;
            public const int button_scheduled_description = 0x7f0a0058;
            public const int button_select_item = 0x7f0a008d;
            public const int button_settings = 0x7f0a002c;
            public const int button_show_jobs = 0x7f0a0028;
            public const int button_show_options = 0x7f0a0087;
            public const int button_show_schedule = 0x7f0a0029;
            public const int button_user = 0x7f0a0093;
            public const int button_warning = 0x7f0a0009;
            public const int button_workflow_description = 0x7f0a005a;
            public const int ButtonAddMedia = 0x7f0a007e;
            public const int buttonCancelRequest = 0x7f0a006e;
            public const int ButtonDictation = 0x7f0a008a;
            public const int ButtonManageMedia = 0x7f0a0080;
            public const int buttonOverrideApproval = 0x7f0a006f;
            public const int buttonPageBottom = 0x7f0a004b;
            public const int buttonPageDown = 0x7f0a0049;
            public const int buttonPageTop = 0x7f0a004a;
            public const int buttonPageUp = 0x7f0a0048;
            public const int ButtonReadMore = 0x7f0a004e;
            public const int buttonReadMore = 0x7f0a0067;
            public const int buttonRequestApproval = 0x7f0a006d;
            public const int buttonScanCode = 0x7f0a0073;
            public const int ButtonShowKeyboard = 0x7f0a0064;
            public const int buttonShowKeyboard = 0x7f0a0074;
            public const int ButtonSignIn = 0x7f0a003b;
            public const int ButtonStartDemo = 0x7f0a003c;
            public const int ButtonViewItem = 0x7f0a007f;
            public const int EditText_AbandonReason = 0x7f0a0000;
            public const int fragmentTitle = 0x7f0a004d;
            public const int frame_step = 0x7f0a0007;
            public const int image_index = 0x7f0a008b;
            public const int image_item_selected = 0x7f0a0090;
            public const int image_step_warning = 0x7f0a0088;
            public const int image_view_sync_pending_icon = 0x7f0a0024;
            public const int image_view_syncing_icon = 0x7f0a0023;
            public const int imageApprovalStatus = 0x7f0a006b;
            public const int ImageAudioCount = 0x7f0a007c;
            public const int ImagePhotoCount = 0x7f0a0078;
            public const int ImageVideoCount = 0x7f0a007a;
            public const int input_text_input = 0x7f0a0085;
            public const int inputText = 0x7f0a0071;
            public const int InputTextInput = 0x7f0a0062;
            public const int inputTextReason = 0x7f0a0094;
            public const int JobDetailsActivity_Button_Abandon = 0x7f0a001c;
            public const int JobDetailsActivity_Button_CancelDownload = 0x7f0a0017;
            public const int JobDetailsActivity_Button_CancelDownloadReport = 0x7f0a001e;
            public const int JobDetailsActivity_Button_RestartJob = 0x7f0a001a;
            public const int JobDetailsActivity_Button_ResumeJob = 0x7f0a0019;
            public const int JobDetailsActivity_Button_StartDownload = 0x7f0a0016;
            public const int JobDetailsActivity_Button_StartDownloadReport = 0x7f0a001d;
            public const int JobDetailsActivity_Button_StartJob = 0x7f0a0018;
            public const int JobDetailsActivity_Button_TransferJob = 0x7f0a001b;
            public const int JobDetailsActivity_Frame = 0x7f0a0013;
            public const int JobDetailsActivity_Image_Processing = 0x7f0a0015;
            public const int JobDetailsActivity_Image_SyncingIcon = 0x7f0a0010;
            public const int JobDetailsActivity_Image_SyncPendingIcon = 0x7f0a0011;
            public const int JobDetailsActivity_Layout_SyncStatus = 0x7f0a000f;
            public const int JobDetailsActivity_TabLayout = 0x7f0a000e;
            public const int JobDetailsActivity_Text_SyncStatus = 0x7f0a0012;
            public const int label_assign_job = 0x7f0a0092;
            public const int label_build_number = 0x7f0a003f;
            public const int label_date = 0x7f0a0021;
            public const int label_intranet_mode = 0x7f0a0040;
            public const int label_item_detail = 0x7f0a008f;
            public const int label_job_assigned = 0x7f0a0057;
            public const int label_job_author = 0x7f0a0054;
            public const int label_job_overdue = 0x7f0a0051;
            public const int label_job_scheduled = 0x7f0a0056;
            public const int label_job_size = 0x7f0a0055;
            public const int label_job_status = 0x7f0a0050;
            public const int label_job_template = 0x7f0a0052;
            public const int label_job_title = 0x7f0a004f;
            public const int label_job_version = 0x7f0a0053;
            public const int label_list_empty = 0x7f0a002f;
            public const int label_list_heading = 0x7f0a002e;
            public const int label_scheduled_description = 0x7f0a0059;
            public const int label_step_description = 0x7f0a0082;
            public const int label_step_title = 0x7f25000b;
            public const int label_sync_status = 0x7f0a0025;
            public const int label_team_name = 0x7f0a003e;
            public const int label_text = 0x7f0a005d;
            public const int label_text_title = 0x7f0a005c;
            public const int label_username = 0x7f0a003d;
            public const int label_validation_info = 0x7f250010;
            public const int label_workflow_description = 0x7f0a005b;
            public const int LabelAddMedia = 0x7f0a0076;
            public const int LabelAndEnterAccessCode = 0x7f0a0037;
            public const int labelApprovalStatus = 0x7f0a006c;
            public const int LabelAudioCount = 0x7f0a007d;
            public const int LabelDescription = 0x7f0a0060;
            public const int LabelDeviceCode = 0x7f0a0038;
            public const int LabelDeviceCodeExpiry = 0x7f0a0039;
            public const int labelHeading = 0x7f0a0045;
            public const int labelPageText = 0x7f0a0046;
            public const int LabelPhotoCount = 0x7f0a0079;
            public const int labelRequestApproval = 0x7f0a0069;
            public const int LabelSignInAt = 0x7f0a0035;
            public const int LabelSignInUrl = 0x7f0a0036;
            public const int LabelStatus = 0x7f0a0033;
            public const int LabelStepNotImplemented = 0x7f0a0061;
            public const int LabelTitle = 0x7f0a005f;
            public const int LabelValidationInfo = 0x7f0a0063;
            public const int LabelVideoCount = 0x7f0a007b;
            public const int layout_sync_status = 0x7f0a0022;
            public const int layoutApproved = 0x7f0a006a;
            public const int LayoutButtons = 0x7f0a003a;
            public const int LayoutMedia = 0x7f0a0077;
            public const int LayoutNoMedia = 0x7f0a0075;
            public const int layoutUnapproved = 0x7f0a0068;
            public const int list_decision = 0x7f0a0084;
            public const int list_recyclerview = 0x7f350003;
            public const int list_with_bottom_navigation_bar = 0x7f0a0031;
            public const int Progress = 0x7f0a0034;
            public const int ProgressBar_UpdateSpinner = 0x7f0a0014;
            public const int stepDescription = 0x7f0a0066;
            public const int stepTitle = 0x7f0a0070;
            public const int stepTitleApproval = 0x7f0a0065;
            public const int stepValidationInfo = 0x7f0a0072;
            public const int switch_optimise_media_upload = 0x7f0a0041;
            public const int text_view_menu_back = 0x7f0a0002;
            public const int text_view_show_help = 0x7f0a0005;
            public const int text_view_unseen_scheduled_jobs = 0x7f0a002a;
            public const int text_view_username = 0x7f0a0020;
            public const int textViewLeft = 0x7f0a0043;
            public const int textViewRight = 0x7f0a0044;
            public const int textViewTitle = 0x7f0a0003;
            public const int Toolbar = 0x7f0a000d;
            public const int toolBar = 0x7f0a0091;
            public const int toolbar = 0x7f0a0001;
            public const int toolbar_landing = 0x7f0a001f;
            public const int web_view_step_description = 0x7f0a0089;
            public const int webView = 0x7f0a0047;
        }

        public partial class Layout
        {
            public const int abandon_alert = 0x7f040000;
            public const int activity_in_job = 0x7f040001;
            public const int activity_job_details = 0x7f040002;
            public const int activity_landing = 0x7f040003;
            public const int activity_list = 0x7f040004;
            public const int activity_login = 0x7f040005;
            public const int activity_settings = 0x7f040006;
            public const int activity_splashscreen = 0x7f040007;
            public const int ActivityTextDetail = 0x7f040008;
            public const int fragment_instruction_step = 0x7f040009;
            public const int fragment_job_details = 0x7f04000a;
            public const int fragment_job_details_description = 0x7f04000b;
            public const int fragment_job_details_text = 0x7f04000c;
            public const int fragment_not_implemented_step = 0x7f04000d;
            public const int fragment_numeric_step = 0x7f04000e;
            public const int fragment_procedure_step_approval = 0x7f04000f;
            public const int fragment_procedure_step_barcode = 0x7f040010;
            public const int Fragment_ProcedureStep_Media = 0x7f040011;
            public const int fragment_step_decision = 0x7f040012;
            public const int fragment_step_selection = 0x7f040013;
            public const int fragment_step_title = 0x7f040014;
            public const int fragment_text_input_step = 0x7f040015;
            public const int item_decision = 0x7f040016;
            public const int list_item = 0x7f040017;
            public const int transfer_job_activity = 0x7f040018;
            public const int transfer_job_list_item = 0x7f040019;
            public const int view_ama_reason_input = 0x7f04001a;
        }

        public partial class Mipmap
        {
            public const int icon = 0x7f030000;
            public const int icon_image_multiple = 0x7f030001;
            public const int icon_video_multiple = 0x7f030002;
        }

        public partial class String
        {
            public const int app_name = 0x7f080000;
        }

        public partial class Style
        {
            public const int AppTheme = 0x7f090000;
            public const int SplashTheme = 0x7f090001;
        }
    }
}
