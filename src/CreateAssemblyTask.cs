/*
 * Writes AssemblyInfo.cs in the current directory with assembly attributes filled from the brand's
 * app name and vendor and from the build version. File.Create replaces any existing file.
 */
using System;
using System.IO;

namespace BelnoZo.BuildTasks
{
    public class CreateAssemblyTask : BrandedTask
    {
        public override bool Execute()
        {
            using (var fs = File.Create("AssemblyInfo.cs"))
            using (var sw = new StreamWriter(fs))
            {
                sw.WriteLine("using System.Reflection;");
                sw.WriteLine("using System.Runtime.CompilerServices;");
                sw.WriteLine("using System.Runtime.InteropServices;");
                sw.WriteLine("using System.Resources;");
                sw.WriteLine();

                sw.WriteLine(string.Format("[assembly: AssemblyTitle(\"{0}\")]", Settings.AppName));
                sw.WriteLine("[assembly: AssemblyDescription(\"\")]");
                sw.WriteLine("[assembly: AssemblyConfiguration(\"\")]");
                sw.WriteLine(string.Format("[assembly: AssemblyCompany(\"{0}\")]", Settings.VendorName));
                sw.WriteLine(string.Format("[assembly: AssemblyProduct(\"{0}\")]", Settings.AppName));
                // The year is taken from the clock at build time, so the text changes from one
                // year's build to the next.
                sw.WriteLine(string.Format("[assembly: AssemblyCopyright(\"© {0} {1}. All Rights Reserved.\")]", DateTime.Today.Year, Settings.VendorName));
                sw.WriteLine(string.Format("[assembly: AssemblyTrademark(\"{0}\")]", Settings.AppName));
                sw.WriteLine("[assembly: ComVisible(false)]");
                // Version's default ToString keeps exactly the parts given in VERSION, e.g.
                // "1.2.3" stays three parts.
                sw.WriteLine(string.Format("[assembly: AssemblyVersion(\"{0}\")]", BuildVersion));
            }
            return true;
        }
    }
}
