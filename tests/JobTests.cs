/*
 * Runs each build task once on the fresh example copy, mostly with no inputs set, and checks the
 * effect it leaves: output properties, files written relative to client/src, the command lines it
 * logged, or the current user's certificate store. Commands appear in Engine.Messages as lines
 * that start with a tab and "=> ".
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using Xunit;

namespace BelnoZo.BuildTasks.Tests
{
    /// <summary>
    /// One test per task, each asserting its result on the example's files.
    /// </summary>
    public class JobTests : ExampleTree
    {
        [Fact]
        public void BrandSettingsTaskOutputsBrandValuesAndVersionParts()
        {
            var task = Create<BrandSettingsTask>();

            Assert.True(task.Execute());
            // Comparing tuples checks all four names in one assertion and shows every value when
            // it fails.
            Assert.Equal(("Larkspur", "Larkspur Drive", "LarkspurClient", "LarkspurTunnel"), (task.AppName, task.AppDisplayName, task.AppExeName, task.SSLTunnelExeName));
            // BrandDir is relative to client/src: two levels up reaches the copy's root, and the
            // path then goes down into the brand's client folder.
            Assert.Equal(Path.Combine("..", "..", "branding", "BRABERIA", "client"), task.BrandDir);
            Assert.Equal(("3.1.4", "3.1.4.15", "15"), (task.ShortVersion, task.LongVersion, task.Rivision));
        }

        [Fact]
        public void CreateAssemblyTaskWritesBrandAttributes()
        {
            Assert.True(Create<CreateAssemblyTask>().Execute());

            var info = File.ReadAllText("AssemblyInfo.cs");
            Assert.Contains("[assembly: AssemblyTitle(\"Larkspur\")]", info);
            Assert.Contains("[assembly: AssemblyCompany(\"Larkspur Labs\")]", info);
            Assert.Contains("[assembly: AssemblyProduct(\"Larkspur\")]", info);
            Assert.Contains($"[assembly: AssemblyCopyright(\"© {DateTime.Today.Year} Larkspur Labs. All Rights Reserved.\")]", info);
            Assert.Contains("[assembly: AssemblyTrademark(\"Larkspur\")]", info);
            Assert.Contains("[assembly: AssemblyVersion(\"3.1.4.15\")]", info);
        }

        [Fact]
        public void GenerateInfoPlistFillsThePlaceholders()
        {
            Assert.True(Create<GenerateInfoPlist>().Execute());

            var plist = File.ReadAllText("Info.plist");
            Assert.Contains("<string>Larkspur Bundle</string>", plist);
            Assert.Contains("<string>LarkspurWindow</string>", plist);
            Assert.Contains("<string>3.1.4</string>", plist);
            Assert.Contains("<string>3.1.4.15</string>", plist);
        }

        [Fact]
        public void FixMacBrandingTaskWritesABrandedCopy()
        {
            var source = Path.Combine("BelnoZo.macOS", "BelnoZo.macOS.csproj");
            var before = File.ReadAllText(source);

            Assert.True(Create<FixMacBrandingTask>().Execute());

            // The project file read before Execute must come back unchanged; the branded values go
            // only into the .dist.csproj beside it.
            Assert.Equal(before, File.ReadAllText(source));
            var dist = XDocument.Load(Path.Combine("BelnoZo.macOS", "BelnoZo.macOS.dist.csproj"));
            // MSBuild project elements sit in this XML namespace, so a lookup by bare name would
            // find nothing; Single also fails if AssemblyName appears twice.
            Assert.Equal("LarkspurClient", dist.Descendants(XName.Get("AssemblyName", "http://schemas.microsoft.com/developer/msbuild/2003")).Single().Value);
        }

        [Fact]
        public void BuildSSFOAppexCopiesIconsWritesEntitlementsAndRunsXcodebuild()
        {
            Assert.True(Create<BuildSSFOAppex>().Execute());

            var overlay = Path.Combine("..", "tools", "Dornevio.SyncStatusFileOverlay", "SyncStatusFileOverlay");
            // Listing sorts ordinally, so both top-level files come before retina/, because
            // uppercase letters sort before lowercase.
            Assert.Equal(new[] { "AppIcon.icns", "Synced.png", Path.Combine("retina", "Synced@2x.png") }, Listing(Path.Combine(overlay, "icons")));
            Assert.Contains("<string>BRABERIA.SyncStatusFileOverlay.group</string>", File.ReadAllText(Path.Combine(overlay, "SyncStatusFileOverlay.entitlements")));
            // Both the app name and the four-part version reach xcodebuild as quoted NAME='value'
            // arguments.
            Assert.Contains(Engine.Messages, m => m.StartsWith("\t=> xcodebuild ") && m.Contains("APP_NAME='Larkspur'") && m.Contains("BRABERIA_VERSION='3.1.4.15'"));
        }

        [Fact]
        public void MacOSCodeSignUnlocksTheKeychainThenSignsInnerPartsFirst()
        {
            Assert.True(Create<MacOSCodeSign>().Execute());

            var runs = Engine.Messages.Where(m => m.StartsWith("\t=> ")).ToArray();
            // Exactly four commands run, in this order: unlock the keychain, sign the appex, sign
            // the kext, and sign the app with --deep last, so the inner parts are signed before
            // the bundle that holds them.
            Assert.Equal(4, runs.Length);
            Assert.StartsWith("\t=> security -v unlock-keychain", runs[0]);
            Assert.Contains("\"Larkspur.app/Contents/Resources/SyncStatusFileOverlay.appex\"", runs[1]);
            Assert.Contains("ReadonlyDriver.kext", runs[2]);
            Assert.Contains("\"Larkspur.app\" --deep", runs[3]);
        }

        [Fact]
        public void DistWindowsTaskCopiesRenamesAndSkips()
        {
            var task = Create<DistWindowsTask>();
            task.DistFolder = Path.Combine("..", "..", "dist");
            // The exe and its config come out under the brand's exe name, the pdb is not copied,
            // and Excluded.dll is dropped because the exclude list matches it by file name.
            task.IncludeFiles = Items("../x86/Dornevio.exe", "../x86/Dornevio.exe.config", "../x86/Dornevio.pdb", "../x86/Excluded.dll");
            // Files given as 64-bit land in a 64bit subfolder of the dist folder.
            task.IncludeFiles64 = Items("../x64/Native64.dll");
            task.ExcludeFiles = Items("Excluded.dll");

            Assert.True(task.Execute());

            Assert.Equal(new[] { Path.Combine("64bit", "Native64.dll"), "LarkspurClient.exe", "LarkspurClient.exe.config" }, Listing(task.DistFolder));
        }

        [Fact]
        public void SignInfoTaskAddsTheBrandCertificateToThePersonalStore()
        {
            // The SHA-1 fingerprint that openssl gives for the example's certificate.
            const string thumbprint = "337FC22B85B585AC3C3ECEB9F9A9030F3080E4CF";
            // Any copy left by an earlier run is removed first, so the Single check below proves
            // that this run added the certificate.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.RemoveRange(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            }
            var task = Create<SignInfoTask>();

            Assert.True(task.Execute());

            Assert.Equal(thumbprint, task.Thumbprint);
            // The certificate path is relative to client/src and points into the brand's signing
            // folder.
            Assert.Equal(Path.Combine("..", "..", "branding", "BRABERIA", "installer-win", "signing", "Cert_export.pfx"), task.CertPath);
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                Assert.Single(store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false));
            }
        }
    }
}
