// The ids the RealWear controls give the views they build, and list_recyclerview, the list that the layouts
// holding a ListWithBottomNavigationBarControl place above it (apps that name them use the same values).
namespace Cyriro.Mobile.Presentation.RealWear.Controls
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int button_next_page = 0x7f350000;
            public const int button_previous_page = 0x7f350001;
            public const int label_page_number = 0x7f350002;
            public const int list_recyclerview = 0x7f350003;
            public const int navigation_bar = 0x7f350004;
        }
    }
}
