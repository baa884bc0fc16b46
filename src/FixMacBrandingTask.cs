/*
 * Copies the macOS project file to BelnoZo.macOS.dist.csproj with its AssemblyName set to the
 * brand's executable name; the original project file is left untouched.
 */
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace BelnoZo.BuildTasks
{
    public class FixMacBrandingTask : BrandedTask
    {
        public override bool Execute()
        {
            //HACK to rename a non-change-able variable in msbuild, because Renameing the MacOs reintroduces Xamarin.Mac
            var projectFilePath = Path.Combine("BelnoZo.macOS", "BelnoZo.macOS.csproj");
            var projectFileDistPath = Path.Combine("BelnoZo.macOS", "BelnoZo.macOS.dist.csproj");

            var ns = "http://schemas.microsoft.com/developer/msbuild/2003";
            var project = XDocument.Load(projectFilePath);
            // Only the first AssemblyName in the MSBuild 2003 namespace changes; if none exists,
            // FirstOrDefault returns null and the assignment throws.
            project.Root.Descendants(XName.Get("AssemblyName", ns)).FirstOrDefault().Value = Settings.AppExeName;

            project.Save(projectFileDistPath);
            return true;
        }
    }
}
