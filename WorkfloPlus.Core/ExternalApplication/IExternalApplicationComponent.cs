/*
 * Checks for and launches an external app, given a package string and an isUri flag.
 */
namespace WorkfloPlus.Core.ExternalApplication
{
    public interface IExternalApplicationComponent
    {
        bool IsAppInstalled(string appPackage, bool isUri);

        void LaunchApp(string appPackage, bool isUri);
    }
}
