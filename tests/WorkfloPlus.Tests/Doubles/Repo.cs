using System;
using System.IO;

namespace WorkfloPlus.Tests.Doubles
{
    /// <summary>The checkout the tests run in, and the build outputs beside this test assembly's.</summary>
    public static class Repo
    {
        private static readonly DirectoryInfo Bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));

        public static string Root()
        {
            var folder = Bin;
            while (folder != null && !File.Exists(Path.Combine(folder.FullName, "WorkfloPlus.sln")))
            {
                folder = folder.Parent;
            }

            return folder?.FullName ?? throw new DirectoryNotFoundException("WorkfloPlus.sln not found above " + Bin.FullName);
        }

        /// <summary>PROJECT/bin/&lt;Configuration&gt;/&lt;framework&gt;/DLL, built with the same configuration as the tests.</summary>
        public static string Built(string project, string dll)
        {
            var path = Path.Combine(Root(), project, "bin", Bin.Parent.Name, Bin.Name, dll);
            return File.Exists(path) ? path : throw new FileNotFoundException("Build the solution first (dotnet build WorkfloPlus.sln)", path);
        }
    }
}
