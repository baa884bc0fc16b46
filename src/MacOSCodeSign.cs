/*
 * Unlocks the keychain at KeychainLocation, then signs the built macOS app with codesign in three
 * steps: the Finder sync extension with its entitlements, then the kernel extension inside the
 * bundled installer, then the whole app bundle with --deep.
 */
namespace BelnoZo.BuildTasks
{
    public class MacOSCodeSign : BrandedTask
    {
        public override bool Execute()
        {
            Log.LogMessage("Unlocking keychain");
            Exec("security", $"-v unlock-keychain -p KEYCHAIN_PASSWORD \"{KeychainLocation}\"");

            Log.LogMessage("Signing the Finder Sync App Extension");
            // Paths are relative to the current directory, and the bundle is named after AppName;
            // a failing step throws from Exec, so the later steps do not run.
            Exec("codesign", $"-s \"Developer ID Application: Dornevio\" -v --entitlements \"client/tools/Dornevio.SyncStatusFileOverlay/SyncStatusFileOverlay/SyncStatusFileOverlay.entitlements\" \"{Settings.AppName}.app/Contents/Resources/SyncStatusFileOverlay.appex\" --keychain {KeychainLocation}");

            Log.LogMessage("Signing the kernel extensions");
            Exec("codesign", $"-s \"Developer ID Application: Dornevio\" -v \"{Settings.AppName}.app/Contents/Resources/Installer.app/Contents/Resources/ReadonlyDriver.kext\" --keychain {KeychainLocation}");

            Log.LogMessage($"Signing the {Settings.AppName} App");
            Exec("codesign", $"-s \"Developer ID Application: DorneVio\" -v \"{Settings.AppName}.app\" --deep --keychain {KeychainLocation}");

            return true;
        }
    }
}
