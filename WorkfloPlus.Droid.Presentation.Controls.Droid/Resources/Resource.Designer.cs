// Resource ids as aapt numbers them: R.java of this Resources folder (Debian aapt 10, android-framework-res), in C#.
// Type ids moved up by 0x20 (0x7f2T....), so no value equals one of an app's ids (0x7f0T....).
namespace WorkfloPlus.Droid.Presentation.Controls.Droid
{
    public partial class Resource
    {
        public partial class Color
        {
            public const int checklist_complete = 0x7f240000;
            public const int loop_step_theme_grey = 0x7f240001;
            public const int quantity_input_background = 0x7f240002;
            public const int validation = 0x7f240003;
            public const int workflow_step_theme_grey = 0x7f240004;
        }

        public partial class Drawable
        {
            public const int badge = 0x7f220000;
            public const int badge_on_checked = 0x7f220001;
            public const int badge_selected = 0x7f220002;
            public const int checklist_item_background = 0x7f220003;
            public const int checklist_item_background_active = 0x7f220004;
            public const int ic_quantity_add = 0x7f220005;
            public const int ic_quantity_subtract = 0x7f220006;
            public const int ic_tick = 0x7f220007;
            public const int ic_tick_check_active = 0x7f220008;
            public const int ic_tick_check_circle_green = 0x7f220009;
            public const int ic_tick_check_inactive = 0x7f22000a;
            public const int ic_tick_grey = 0x7f22000b;
            public const int sized_divider_grey = 0x7f22000c;
        }

        public partial class Id
        {
            public const int asset_list_assets = 0x7f25000a;
            public const int button_add = 0x7f25000f;
            public const int button_checklist_complete = 0x7f250008;
            public const int button_subtract = 0x7f25000d;
            public const int control_fragment_step_title = 0x7f250005;
            public const int image_checklist_item_check = 0x7f250001;
            public const int input_value = 0x7f25000e;
            public const int label_checklist_badge = 0x7f250004;
            public const int label_checklist_complete_button_text = 0x7f250009;
            public const int label_checklist_completion_counter = 0x7f250006;
            public const int label_checklist_item_text = 0x7f250002;
            public const int label_step_title = 0x7f25000b;
            public const int label_validation_info = 0x7f250010;
            public const int layout_checklist_badge = 0x7f250003;
            public const int layout_checklist_selection_item = 0x7f250000;
            public const int layout_form = 0x7f25000c;
            public const int list_checklist_items = 0x7f250007;
        }

        public partial class Layout
        {
            public const int checklist_step_item = 0x7f230000;
            public const int procedure_step_checklist = 0x7f230001;
            public const int procedure_step_form = 0x7f230002;
            public const int procedure_step_numeric_input_view = 0x7f230003;
        }
    }
}
