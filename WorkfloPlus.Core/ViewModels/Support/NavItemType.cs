/*
 * Lists the three navigation destinations: jobs, history and settings.
 */
namespace WorkfloPlus.Core.ViewModels.Support
{
    public enum NavItemType
    {
        Jobs,
        History,
        Settings
    }
}
