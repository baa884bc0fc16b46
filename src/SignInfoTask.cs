using Microsoft.Build.Framework;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace BelnoZo.BuildTasks
{
    /// <summary>
    /// Imports the Windows signing certificate into the default store and outputs its path and
    /// thumbprint.
    /// </summary>
    public class SignInfoTask : BrandedTask
    {
        [Output]
        public string CertPath { get; set; }

        [Output]
        public string Thumbprint { get; set; }

        public override bool Execute()
        {
            CertPath = Path.Combine(InstallerWin, "signing", "Cert_export.pfx");
            // The password file is trimmed so a trailing newline does not become part of the
            // password.
            var pfxPassword = File.ReadAllText(Path.Combine(InstallerWin, "signing", "password.txt")).Trim();

            // PersistKeySet keeps the private key in the machine key store after the task ends, so
            // signing tools can use it by thumbprint. .NET loads a certificate only through this
            // constructor; Import throws PlatformNotSupportedException there.
            var signCert = new X509Certificate2(CertPath, pfxPassword, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
            // The parameterless store is the current user's personal store.
            var store = new X509Store();
            store.Open(OpenFlags.MaxAllowed);
            store.Add(signCert);
            store.Close();

            Thumbprint = signCert.Thumbprint;

            return true;
        }
    }
}
