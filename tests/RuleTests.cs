/*
 * Changes one input of the example copy at a time (the brand, the working folder, the VERSION
 * file, the branding resource or a program on PATH) and checks how the tasks' results or failures
 * follow. Brand properties are read here without any call to Execute.
 */
using System;
using System.IO;
using Xunit;

namespace BelnoZo.BuildTasks.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: which files a brand reads, where paths start, the
    /// version parts and how a job fails.
    /// </summary>
    public class RuleTests : ExampleTree
    {
        [Fact]
        public void BrandChoosesTheBrandingFiles()
        {
            var dornevio = Create<BrandSettingsTask>();
            // A brand that has no branding project of its own still yields the default brand's
            // values and folder.
            dornevio.Brand = "Dornevio";
            Assert.Equal("Larkspur", dornevio.AppName);
            Assert.Equal(Path.Combine("..", "..", "branding", "BRABERIA", "client"), dornevio.BrandDir);

            var resx = Path.Combine("BelnoZo.Branding", "Properties", "Branding.resx");
            Directory.CreateDirectory(Path.Combine("BelnoZo.Branding.Acme", "Properties"));
            // A Branding.resx under BelnoZo.Branding.Acme, with the brand name replaced, is what
            // Brand "Acme" reads, and BrandDir then uses the brand name as its folder.
            File.WriteAllText(Path.Combine("BelnoZo.Branding.Acme", "Properties", "Branding.resx"), File.ReadAllText(resx).Replace("Larkspur", "Acme"));
            var acme = Create<BrandSettingsTask>();
            acme.Brand = "Acme";
            Assert.Equal("AcmeClient", acme.AppExeName);
            Assert.Equal(Path.Combine("..", "..", "branding", "Acme", "client"), acme.BrandDir);
        }

        [Fact]
        public void OutsideTheRootPathsStartOneFolderHigher()
        {
            // CreateDirectory returns the new folder, so the working directory becomes
            // client/src/nested; Dispose still restores the original one.
            Directory.SetCurrentDirectory(Directory.CreateDirectory("nested").FullName);
            var task = Create<BrandSettingsTask>();
            task.IsInRoot = false;

            Assert.Equal("Larkspur", task.AppName);
            Assert.Equal("3.1.4.15", task.LongVersion);
            // With IsInRoot false, the paths gain one more .. and still reach the same files, so
            // the values read from them do not change.
            Assert.Equal(Path.Combine("..", "..", "..", "branding", "BRABERIA", "client"), task.BrandDir);
        }

        [Fact]
        public void ThreePartVersionHasRivisionMinusOneAndLongVersionEndingInZero()
        {
            // Writes client/VERSION, since .. from client/src is client.
            File.WriteAllText(Path.Combine("..", "VERSION"), "3.1.4");
            var task = Create<BrandSettingsTask>();

            Assert.Equal(("3.1.4", "3.1.4.0", "-1"), (task.ShortVersion, task.LongVersion, task.Rivision));
            Assert.True(Create<GenerateInfoPlist>().Execute());
            Assert.Contains("<string>3.1.4.0</string>", File.ReadAllText("Info.plist"));
            Assert.True(Create<BuildSSFOAppex>().Execute());
            Assert.Contains(Engine.Messages, m => m.StartsWith("\t=> xcodebuild ") && m.Contains("BRABERIA_VERSION='3.1.4.0'"));
        }

        [Fact]
        public void BrandingWithoutAKeyFails()
        {
            var resx = Path.Combine("BelnoZo.Branding", "Properties", "Branding.resx");
            // Renaming the VendorName key leaves that lookup empty, and Execute throws
            // NullReferenceException instead of returning false.
            File.WriteAllText(resx, File.ReadAllText(resx).Replace("VendorName", "Vendor"));

            Assert.Throws<NullReferenceException>(() => Create<CreateAssemblyTask>().Execute());
        }

        [Fact]
        public void ProcessExitingNonZeroFailsTheTask()
        {
            var failing = Directory.CreateDirectory(Path.Combine(Root, "failing")).FullName;
            // A codesign link to /bin/false, placed ahead of everything on PATH, is found first
            // and exits with status 1.
            File.CreateSymbolicLink(Path.Combine(failing, "codesign"), "/bin/false");
            PutFirstOnPath(failing);

            var error = Assert.Throws<Exception>(() => Create<MacOSCodeSign>().Execute());
            // Assert.Throws requires exactly Exception, not a subclass; the message names the
            // program and its exit code.
            Assert.Equal("codesign exited with 1", error.Message);
        }

        [Fact]
        public void DistWindowsTaskKeepsTheLayoutBelowKnownFoldersOnly()
        {
            Directory.CreateDirectory(Path.Combine("..", "lib", "win32", "codecs"));
            File.WriteAllText(Path.Combine("..", "lib", "win32", "codecs", "Codec.dll"), "codec");
            var task = Create<DistWindowsTask>();
            task.DistFolder = Path.Combine("..", "..", "dist");
            // Files under build/plugins and lib/win32 keep the folder that lies beneath those,
            // while the x64 file lands at the top level with no 64bit folder, because it came
            // through IncludeFiles.
            task.IncludeFiles = Items("../build/plugins/Plugin.dll", "../lib/win32/codecs/Codec.dll", "../x64/Native64.dll");
            task.IncludeFiles64 = Items();
            task.ExcludeFiles = Items();

            Assert.True(task.Execute());

            Assert.Equal(new[] { "Native64.dll", Path.Combine("codecs", "Codec.dll"), Path.Combine("plugins", "Plugin.dll") }, Listing(task.DistFolder));
        }

        [Fact]
        public void DistWindowsTaskRemovesWhatAnEarlierRunLeft()
        {
            var stale = Path.Combine("..", "..", "dist", "old", "stale.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(stale));
            File.WriteAllText(stale, "stale");
            // The read-only flag checks that clearing the dist folder also removes files that
            // cannot be written to.
            File.SetAttributes(stale, FileAttributes.ReadOnly);
            var task = Create<DistWindowsTask>();
            task.DistFolder = Path.Combine("..", "..", "dist");
            task.IncludeFiles = Items("../x86/Dornevio.exe");
            task.IncludeFiles64 = Items();
            task.ExcludeFiles = Items();

            Assert.True(task.Execute());

            // Only the new exe remains, so the stale file left by the earlier run is gone.
            Assert.Equal(new[] { "LarkspurClient.exe" }, Listing(task.DistFolder));
        }
    }
}
