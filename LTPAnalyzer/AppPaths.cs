/*
 * Where the program finds its files: the common data folder copied beside the program
 * (configurations, MEA layouts, the results and settings INI files, the report template), and a
 * writable place for the analyzer settings of each data file.
 */
using System;
using System.IO;

static class AppPaths
{
    public static string CommonDataDirectory()
    {
        return Path.Combine(Path.GetDirectoryName(typeof(AppPaths).Assembly.Location), "CommonData");
    }

    public static string ResultsFilePath()
    {
        return Path.Combine(CommonDataDirectory(), "Results.ini");
    }

    public static string SettingsFilePath()
    {
        return Path.Combine(CommonDataDirectory(), "Settings.ini");
    }

    /// <summary>
    /// The analyzer settings of a data file, named after the file and its GUID, so files of the
    /// same name from different experiments keep their own settings.
    /// </summary>
    public static string GetAnalyzerSettingsFilePath(string dataFile, Guid guid)
    {
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LTPAnalyzer");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, Path.GetFileNameWithoutExtension(dataFile) + "_" + guid.ToString("N") + ".xml");
    }
}
