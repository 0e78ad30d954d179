// Resource ids as aapt numbers them: R.java of this Resources folder (Debian aapt 10, android-framework-res),
// converted to C#. File names were lower-cased for aapt (as Xamarin.Android does) and keep their casing here.
// label_step_title and label_validation_info, ids these layouts share with the controls library (WorkfloPlus.Droid.Presentation.Controls.Droid.Resource),
// take that library's values: one value per id name across the app, as in a Xamarin.Android build.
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
            public const int assetBarControl = 0x7f080000;
            public const int bottomNavigation = 0x7f08003b;
            public const int button_dashboard = 0x7f080005;
            public const int button_decision_option = 0x7f080069;
            public const int button_job_history = 0x7f080024;
            public const int button_new_job = 0x7f08001f;
            public const int button_read_more = 0x7f080062;
            public const int button_request_help = 0x7f080026;
            public const int button_scan_code = 0x7f080020;
            public const int button_select_item = 0x7f08006a;
            public const int button_settings = 0x7f080025;
            public const int button_show_jobs = 0x7f080021;
            public const int button_show_options = 0x7f080066;
            public const int button_show_schedule = 0x7f080022;
            public const int button_user = 0x7f08006f;
            public const int ButtonAddMedia = 0x7f08005d;
            public const int buttonCancelRequest = 0x7f08004d;
            public const int ButtonDictation = 0x7f080067;
            public const int ButtonManageMedia = 0x7f08005f;
            public const int buttonOverrideApproval = 0x7f08004e;
            public const int buttonPageBottom = 0x7f08003a;
            public const int buttonPageDown = 0x7f080038;
            public const int buttonPageTop = 0x7f080039;
            public const int buttonPageUp = 0x7f080037;
            public const int ButtonReadMore = 0x7f08003d;
            public const int buttonReadMore = 0x7f080046;
            public const int buttonRequestApproval = 0x7f08004c;
            public const int buttonScanCode = 0x7f080052;
            public const int ButtonShowKeyboard = 0x7f080043;
            public const int buttonShowKeyboard = 0x7f080053;
            public const int ButtonSignIn = 0x7f08002f;
            public const int ButtonStartDemo = 0x7f080030;
            public const int ButtonViewItem = 0x7f08005e;
            public const int EditText_AbandonReason = 0x7f080001;
            public const int fragmentTitle = 0x7f08003c;
            public const int image_index = 0x7f080068;
            public const int image_view_sync_pending_icon = 0x7f08001d;
            public const int image_view_syncing_icon = 0x7f08001c;
            public const int imageApprovalStatus = 0x7f08004a;
            public const int ImageAudioCount = 0x7f08005b;
            public const int ImagePhotoCount = 0x7f080057;
            public const int ImageVideoCount = 0x7f080059;
            public const int input_text_input = 0x7f080064;
            public const int inputText = 0x7f080050;
            public const int InputTextInput = 0x7f080041;
            public const int inputTextReason = 0x7f080070;
            public const int JobDetailsActivity_Button_Abandon = 0x7f080015;
            public const int JobDetailsActivity_Button_CancelDownload = 0x7f080010;
            public const int JobDetailsActivity_Button_CancelDownloadReport = 0x7f080017;
            public const int JobDetailsActivity_Button_RestartJob = 0x7f080013;
            public const int JobDetailsActivity_Button_ResumeJob = 0x7f080012;
            public const int JobDetailsActivity_Button_StartDownload = 0x7f08000f;
            public const int JobDetailsActivity_Button_StartDownloadReport = 0x7f080016;
            public const int JobDetailsActivity_Button_StartJob = 0x7f080011;
            public const int JobDetailsActivity_Button_TransferJob = 0x7f080014;
            public const int JobDetailsActivity_Frame = 0x7f08000c;
            public const int JobDetailsActivity_Image_Processing = 0x7f08000e;
            public const int JobDetailsActivity_Image_SyncingIcon = 0x7f080009;
            public const int JobDetailsActivity_Image_SyncPendingIcon = 0x7f08000a;
            public const int JobDetailsActivity_Layout_SyncStatus = 0x7f080008;
            public const int JobDetailsActivity_TabLayout = 0x7f080007;
            public const int JobDetailsActivity_Text_SyncStatus = 0x7f08000b;
            public const int label_assign_job = 0x7f08006c;
            public const int label_date = 0x7f08001a;
            public const int label_step_description = 0x7f080061;
            public const int label_step_title = 0x7f25000b;
            public const int label_sync_status = 0x7f08001e;
            public const int label_validation_info = 0x7f250010;
            public const int LabelAddMedia = 0x7f080055;
            public const int LabelAndEnterAccessCode = 0x7f08002b;
            public const int labelApprovalStatus = 0x7f08004b;
            public const int LabelAudioCount = 0x7f08005c;
            public const int LabelDescription = 0x7f08003f;
            public const int LabelDeviceCode = 0x7f08002c;
            public const int LabelDeviceCodeExpiry = 0x7f08002d;
            public const int labelHeading = 0x7f080034;
            public const int labelPageText = 0x7f080035;
            public const int LabelPhotoCount = 0x7f080058;
            public const int labelRequestApproval = 0x7f080048;
            public const int LabelSignInAt = 0x7f080029;
            public const int LabelSignInUrl = 0x7f08002a;
            public const int LabelStatus = 0x7f080027;
            public const int LabelStepNotImplemented = 0x7f080040;
            public const int LabelTitle = 0x7f08003e;
            public const int LabelValidationInfo = 0x7f080042;
            public const int LabelVideoCount = 0x7f08005a;
            public const int layout_sync_status = 0x7f08001b;
            public const int layoutApproved = 0x7f080049;
            public const int LayoutButtons = 0x7f08002e;
            public const int LayoutMedia = 0x7f080056;
            public const int LayoutNoMedia = 0x7f080054;
            public const int layoutUnapproved = 0x7f080047;
            public const int list_decision = 0x7f080063;
            public const int list_recyclerview = 0x7f08006d;
            public const int list_with_bottom_navigation_bar = 0x7f08006e;
            public const int Progress = 0x7f080028;
            public const int ProgressBar_UpdateSpinner = 0x7f08000d;
            public const int stepDescription = 0x7f080045;
            public const int stepTitle = 0x7f08004f;
            public const int stepTitleApproval = 0x7f080044;
            public const int stepValidationInfo = 0x7f080051;
            public const int text_view_menu_back = 0x7f080003;
            public const int text_view_show_help = 0x7f080006;
            public const int text_view_unseen_scheduled_jobs = 0x7f080023;
            public const int text_view_username = 0x7f080019;
            public const int textViewLeft = 0x7f080032;
            public const int textViewRight = 0x7f080033;
            public const int textViewTitle = 0x7f080004;
            public const int Toolbar = 0x7f080002;
            public const int toolBar = 0x7f08006b;
            public const int toolbar = 0x7f080031;
            public const int toolbar_landing = 0x7f080018;
            public const int webView = 0x7f080036;
        }

        public partial class Layout
        {
            public const int abandon_alert = 0x7f040000;
            public const int activity_job_details = 0x7f040001;
            public const int activity_landing = 0x7f040002;
            public const int activity_login = 0x7f040003;
            public const int activity_splashscreen = 0x7f040004;
            public const int ActivityTextDetail = 0x7f040005;
            public const int fragment_instruction_step = 0x7f040006;
            public const int fragment_not_implemented_step = 0x7f040007;
            public const int fragment_numeric_step = 0x7f040008;
            public const int fragment_procedure_step_approval = 0x7f040009;
            public const int fragment_procedure_step_barcode = 0x7f04000a;
            public const int Fragment_ProcedureStep_Media = 0x7f04000b;
            public const int fragment_step_decision = 0x7f04000c;
            public const int fragment_step_selection = 0x7f04000d;
            public const int fragment_text_input_step = 0x7f04000e;
            public const int item_decision = 0x7f04000f;
            public const int transfer_job_activity = 0x7f040010;
            public const int transfer_job_list_item = 0x7f040011;
            public const int view_ama_reason_input = 0x7f040012;
        }

        public partial class Mipmap
        {
            public const int icon = 0x7f030000;
            public const int icon_image_multiple = 0x7f030001;
            public const int icon_video_multiple = 0x7f030002;
        }

        public partial class String
        {
            public const int app_name = 0x7f090000;
        }

        public partial class Style
        {
            public const int AppTheme = 0x7f0a0000;
            public const int SplashTheme = 0x7f0a0001;
        }
    }
}
