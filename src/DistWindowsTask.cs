/*
 * Builds a Windows distribution folder. It deletes and recreates DistFolder, then copies the
 * 32-bit include list into it and the 64-bit list into a "64bit" subfolder. A file is skipped if
 * its name is in ExcludeFiles or it is a .pdb. Otherwise the main executable is renamed to the
 * brand's name, a file under a known build folder keeps its relative subpath, and any other file
 * lands flat in the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace BelnoZo.BuildTasks
{
    public class DistWindowsTask : BrandedTask
    {
        [Required]
        public string DistFolder { get; set; }

        [Required]
        public ITaskItem[] IncludeFiles { get; set; }

        [Required]
        public ITaskItem[] IncludeFiles64 { get; set; }

        [Required]
        public ITaskItem[] ExcludeFiles { get; set; }

        public IEnumerable<string> KnownFolders
        {
            get
            {
                yield return Path.Combine("..", "build");
                yield return Path.Combine("..", "lib", "win32");
            }
        }

        public IEnumerable<string> TypesToIgnore
        {
            get
            {
                yield return ".pdb";
            }
        }

        private void CopyFile(IEnumerable<string> files, string destination)
        {
            foreach (var file in files)
            {
                if (ExcludeFiles.Any(ef => ef.ItemSpec == Path.GetFileName(file)) || TypesToIgnore.Any(t => Path.GetExtension(file) == t))
                    continue;

                string newFile;

                // Prefixes are compared as plain text against the item spec as given, so include
                // items must use the same relative form and separators to keep their subfolders.
                var knownPrefix = KnownFolders.SingleOrDefault(kf => file.StartsWith(kf));

                // Any file whose name starts with "Dornevio.exe" (including its .config) is
                // renamed to the brand's executable name, e.g. "Dornevio.exe.config" becomes
                // "MyApp.exe.config" when AppExeName is "MyApp".
                if (Path.GetFileName(file).StartsWith("Dornevio.exe"))
                {
                    newFile = Path.Combine(destination, Path.GetFileName(file).Replace("Dornevio", Settings.AppExeName));
                }
                else if (!string.IsNullOrWhiteSpace(knownPrefix))
                {
                    // Example: "../build/sub/a.dll" copied into "dist" becomes "dist/sub/a.dll";
                    // Replace swaps every occurrence of the prefix in the path, not only the
                    // leading one.
                    newFile = file.Replace(knownPrefix, destination);
                }
                else
                {
                    newFile = Path.Combine(destination, Path.GetFileName(file));
                }
                Log.LogMessage("\t{0} -> {1}", file, newFile);

                if (!Directory.Exists(Path.GetDirectoryName(newFile)))
                {
                    Log.LogMessage("\t\t'{0}' does not exist. Creating Directory", Path.GetDirectoryName(newFile));
                    Directory.CreateDirectory(Path.GetDirectoryName(newFile));
                }

                // Overwrite is on, so when two items map to the same target the later one wins.
                File.Copy(file, newFile, true);
            }
        }

        /// <summary>
        /// Resets file attributes before each delete because File.Delete refuses read-only files on
        /// Windows. Subfolders are emptied first, so the final Directory.Delete removes an empty
        /// folder.
        /// </summary>
        public void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (var file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (var dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, true);
        }

        public override bool Execute()
        {
            if (Directory.Exists(DistFolder))
            {
                Log.LogMessage("Deleting existing destination folder: {0}", DistFolder);
                DeleteDirectory(DistFolder);
            }

            Log.LogMessage("Creating destination folder: {0}", DistFolder);
            Directory.CreateDirectory(DistFolder);

            Log.LogMessage("Start copying files");

            CopyFile(this.IncludeFiles.Select(i => i.ItemSpec), DistFolder);
            // The rename and subfolder rules apply the same way here, relative to the 64bit
            // folder.
            CopyFile(this.IncludeFiles64.Select(i => i.ItemSpec), Path.Combine(DistFolder, "64bit"));

            return true;
        }
    }
}
