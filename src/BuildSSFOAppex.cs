/*
 * Builds the macOS Finder sync extension for the current brand. It copies the brand's overlay
 * icons and app icon into the extension's source tree, then writes an entitlements file from a
 * template with the brand's app-group id filled in. Last, it runs xcodebuild with the brand name,
 * app names and version passed as build settings and code signing turned off. All paths come from
 * ToolsFolder and BrandingFolderUnix, so they follow IsInRoot.
 */
using System;
using System.IO;

namespace BelnoZo.BuildTasks
{
    public class BuildSSFOAppex : BrandedTask
    {
        private const string PRODUCT_BUNDLE_IDENTIFIER_GROUP = "PRODUCT_BUNDLE_IDENTIFIER_GROUP";

        public override bool Execute()
        {
            var ssfoFolder = Path.Combine(ToolsFolder, "Dornevio.SyncStatusFileOverlay", "SyncStatusFileOverlay");
            Log.LogMessage("Building osx SyncStatus shell overlay...");
            Log.LogMessage("\tCopy icon files");
            DirectoryCopy(Path.Combine(BrandingFolderUnix, "overlayIcons"), Path.Combine(ssfoFolder, "icons"));
            File.Copy(Path.Combine(BrandingFolderUnix, "AppIcon.icns"), Path.Combine(ssfoFolder, "icons", "AppIcon.icns"), true);


            Log.LogMessage("\tCreate entitlements file");
            // Example: brand "ACME" gives "ACME.SyncStatusFileOverlay.group"; the same id is
            // passed to xcodebuild below.
            var newGroup = string.Format("{0}.SyncStatusFileOverlay.group", Brand);
            using (var sr = new StreamReader(File.OpenRead(Path.Combine(ssfoFolder, "SyncStatusFileOverlay.entitlements.template"))))
            using (var sw = new StreamWriter(File.Create(Path.Combine(ssfoFolder, "SyncStatusFileOverlay.entitlements"))))
            {
                while (!sr.EndOfStream)
                {
                    // Every occurrence of the placeholder on a line is replaced. Lines are written
                    // back with WriteLine, so the file uses the platform newline, and the
                    // WriteLine after the loop adds one empty line at the end.
                    var line = sr.ReadLine().Replace(PRODUCT_BUNDLE_IDENTIFIER_GROUP, newGroup);
                    Log.LogMessage(string.Format("\t\t{0}", line));
                    sw.WriteLine(line);
                }
                sw.WriteLine();
            }

            var arguments = string.Join(" ",
                                        "-project Dornevio.SyncStatusFileOverlay.xcodeproj",
                                        "-configuration Release",
                                        "CONFIGURATION_BUILD_DIR='bin'",
                                        $"APP_NAME='{Settings.AppName}'",
                                        $"APP_WND_HANDLE='{Settings.AppWndHandle}'",
                                        $"BRABERIA_VERSION='{BuildVersion.ToString(3)}.{Math.Max(BuildVersion.Revision, 0)}'",
                                        $"PRODUCT_BUNDLE_IDENTIFIER_GROUP='{Brand}.SyncStatusFileOverlay.group'",
                                        $"PRODUCT_BUNDLE_IDENTIFIER='{Brand}.SyncStatusFileOverlay'",
                                        $"DISPLAY_NAME='{Settings.AppName}'",
                                        "CODE_SIGN_IDENTITY=''",
                                        "CODE_SIGNING_REQUIRED=NO");

            // Runs from the project's folder because the -project argument is a bare relative
            // name.
            Exec("xcodebuild", arguments, Path.Combine(ToolsFolder, "Dornevio.SyncStatusFileOverlay"));

            return true;
        }

        /// <summary>
        /// Recursive copy that creates destination folders as needed and overwrites existing files
        /// unless told otherwise; a missing source throws DirectoryNotFoundException.
        /// </summary>
        static void DirectoryCopy(string sourceDirName, string destDirName, bool overwrite = true)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: " + sourceDirName);

            var dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(destDirName))
                Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var tempPath = Path.Combine(destDirName, file.Name);
                file.CopyTo(tempPath, overwrite);
            }

            // Copy subdirectories 
            foreach (var subdir in dirs)
            {
                var tempPath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, tempPath, overwrite);
            }
        }
    }
}
