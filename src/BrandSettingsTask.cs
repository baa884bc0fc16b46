/*
 * MSBuild task that exposes the brand's settings, branding folder and version numbers as output
 * properties. Execute only logs a message. MSBuild reads each output getter after Execute returns,
 * so that is when Settings loads and when the VERSION file is read again for each version output.
 */
namespace BelnoZo.BuildTasks
{
    using System;
    using Microsoft.Build.Framework;

    public class BrandSettingsTask : BrandedTask
    {
        [Output]
        public string SSLTunnelExeName { get { return Settings.SSLTunnelExeName; } }

        [Output]
        public string AppExeName { get { return Settings.AppExeName; } }

        [Output]
        public string BrandDir { get { return BrandingFolder; } }

        [Output]
        public string AppDisplayName { get { return Settings.AppDisplayName; } }

        [Output]
        public string AppName { get { return Settings.AppName; } }

        /// <summary>
        /// ToString(3) needs at least three parts in VERSION; "1.2" makes it throw an
        /// ArgumentException.
        /// </summary>
        [Output]
        public string ShortVersion { get { return BuildVersion.ToString(3); } }

        [Output]
        public string LongVersion { get { return $"{BuildVersion.ToString(3)}.{Math.Max(BuildVersion.Revision, 0)}"; } }

        /// <summary>
        /// Unlike LongVersion, this gives "-1" when VERSION has no revision part.
        /// </summary>
        [Output]
        public string Rivision { get { return BuildVersion.Revision.ToString(); } }

        public override bool Execute()
        {
            Log.LogMessage($"Gettings settings for '{Brand}'");
            return true;
        }
    }
}
