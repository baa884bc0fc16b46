/*
 * Fills Info.plist from Info.plist.tpl in the current directory by plain text replacement of
 * placeholder words with the brand's bundle name, window handle and version strings.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Collections.Generic;
using System.IO;

namespace BelnoZo.BuildTasks
{
    public class GenerateInfoPlist : BrandedTask
    {
        public override bool Execute()
        {
            Log.LogMessage("Creating Info.Plist.");

            var replaceables = new Dictionary<string, string>
            {
                { "DISPLAYNAME", Settings.AppBundleName },// because of English language only conformation
                { "APPWNDHANDLE", Settings.AppWndHandle },
                { "SHORTVERSION", BuildVersion.ToString(3) },
                { "LONGVERSION", $"{BuildVersion.ToString(3)}.{Math.Max(BuildVersion.Revision, 0)}" }
            };

            var content = File.ReadAllText("Info.plist.tpl");

            foreach(var pair in replaceables)
            {
                // Each key is replaced across the whole text, so any other occurrence of these
                // words in the template is replaced as well.
                content = content.Replace(pair.Key, pair.Value);
            }

            File.WriteAllText("Info.plist", content);

            return true;
        }
    }
}
