/*
 * Plain settable properties that carry database settings: the app name, two database file names, a
 * time-storage flag and a path.
 */
namespace Cyriro.Mobile.Components.Data.Sqlite.Configuration
{
    public class DatabaseConfiguration
    {
        public string AppName { get; set; }
        public string DatabaseFileName { get; set; }
        public string CollectionsDatabaseFileName { get; set; }
        public bool StoreTimeAsTicks { get; set; }
        public string DatabasePath { get; set; }
    }
}
