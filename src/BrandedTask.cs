/*
 * Base class for the branding build tasks. It maps a brand name to folders under a branding tree,
 * reads the build version from a VERSION file, and loads per-brand strings from a Branding.resx on
 * the first read of Settings. All paths are relative to the current directory and get one more
 * ".." unless IsInRoot is set. Settings is cached, so Brand and IsInRoot must be set before it is
 * first read. Subclasses call Exec to run external tools, and Exec throws on a non-zero exit code.
 */
using Microsoft.Build.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BelnoZo.BuildTasks
{
    public abstract class BrandedTask : Task
    {
        #region Properties

        public string KeychainLocation { get; set; } = "/Library/Keychains/System.keychain";

        private string _brand = "BRABERIA";
        public string Brand
        {
            get { return _brand; }
            set
            {
                // HACK: "Dornevio" brand is in fact our default branding... The folder tree does not reflect that.
                _brand = value == "Dornevio" ? "BRABERIA" : value;
            }
        }

        /// <summary>
        /// Example: with IsInRoot false, "../tools" becomes "../../tools"; with IsInRoot true the
        /// path is returned unchanged.
        /// </summary>
        private string Rootify(string path)
        {
            if (!IsInRoot)
            {
                return Path.Combine("..", path);
            }
            return path;
        }

        /// <summary>
        /// True for the default brand, including when "Dornevio" was passed in.
        /// </summary>
        public bool UseDefaultBranding { get { return Brand == "BRABERIA"; } }

        public string ToolsFolder { get { return Rootify(Path.Combine("..", "tools")); } }

        /// <summary>
        /// Example: for brand "ACME" with IsInRoot false, this gives
        /// "../../../branding/ACME/client", using the platform's separator.
        /// </summary>
        public string BrandingFolder { get { return Rootify(Path.Combine("..", "..", "branding", Brand, "client")); } }

        public string InstallerWin { get { return Rootify(Path.Combine("..", "..", "branding", Brand, "installer-win")); } }

        public string BrandingFolderUnix { get { return Path.Combine(BrandingFolder, "unix"); } }

        /// <summary>
        /// Reads and parses the file again on every access, so each version output and version
        /// string reads the file anew; text that Version cannot parse throws.
        /// </summary>
        public Version BuildVersion { get { return new Version(File.ReadAllText(Rootify(Path.Combine("..", "VERSION")))); } }

        public bool IsInRoot { get; set; }
        #endregion

        #region aggregated settings
        private BrandSettings _settings;
        /// <summary>
        /// Loaded once and cached; changing Brand or IsInRoot later does not reload it.
        /// </summary>
        public BrandSettings Settings { get { return _settings ?? (_settings = GetSettings()); } }

        protected BrandSettings GetSettings()
        {
            // The default brand reads the unsuffixed BelnoZo.Branding project; others use
            // BelnoZo.Branding.<Brand>.
            var resxFolder = UseDefaultBranding ? "BelnoZo.Branding" : $"BelnoZo.Branding.{Brand}";

            // Example: brand "ACME" with IsInRoot false reads
            // "../BelnoZo.Branding.ACME/Properties/Branding.resx".
            var doc = XDocument.Load(Rootify(Path.Combine(resxFolder, "Properties", "Branding.resx")));

            // Each key must occur exactly once among the data elements. A duplicate makes
            // SingleOrDefault throw, and a missing key, a data element without a name attribute,
            // or one without a value child ends in a NullReferenceException.
            return new BrandSettings
            {
                AppDisplayName = doc.Descendants("data").
                                     SingleOrDefault(e => e.Attribute("name").Value == "AppDisplayName").
                                     Descendants("value").FirstOrDefault().Value,
                AppExeName = doc.Descendants("data").
                                     SingleOrDefault(e => e.Attribute("name").Value == "AppExeName").
                                     Descendants("value").FirstOrDefault().Value,
                AppName = doc.Descendants("data").
                                     SingleOrDefault(e => e.Attribute("name").Value == "AppName").
                                     Descendants("value").FirstOrDefault().Value,
                AppWndHandle = doc.Descendants("data").
                                     SingleOrDefault(e => e.Attribute("name").Value == "AppWndHandle").
                                     Descendants("value").FirstOrDefault().Value,
                AppBundleName = doc.Descendants("data").
                                     SingleOrDefault(e => e.Attribute("name").Value == "AppBundleName").
                                     Descendants("value").FirstOrDefault().Value,
                SSLTunnelExeName = doc.Descendants("data").
                                     SingleOrDefault(e => e.Attribute("name").Value == "SSLTunnelExeName").
                                     Descendants("value").FirstOrDefault().Value,
                VendorName = doc.Descendants("data").
                                     SingleOrDefault(e => e.Attribute("name").Value == "VendorName").
                                     Descendants("value").FirstOrDefault().Value
            };
        }
        #endregion aggregated settings

        #region System
        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Log.LogMessage(e.Data);
        }

        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Log.LogError(e.Data);
        }

        /// <summary>
        /// Runs the program without the shell and blocks until it exits. Output is not redirected,
        /// so the child writes straight to the build console. A null or blank workingdir keeps the
        /// current directory.
        /// </summary>
        protected void Exec(string filename, string arguments, string workingdir = null)
        {
            Log.LogMessage($"\tstarting {filename}");
            var info = new ProcessStartInfo();
            info.FileName = filename;
            info.Arguments = arguments;
            info.UseShellExecute = false;
            if (!string.IsNullOrWhiteSpace(workingdir))
                info.WorkingDirectory = workingdir;

            Log.LogMessage("\t=> {0} {1}", info.FileName, info.Arguments);

            using (var p = new Process { StartInfo = info })
            {
                p.Start();
                p.WaitForExit();
                // A non-zero exit stops the calling task with an exception, not with a false
                // return from Execute.
                if (p.ExitCode != 0)
                {
                    throw new Exception($"{filename} exited with {p.ExitCode}");
                }
            }
        }
        #endregion System

    }
}
