/*
 * Plain holder for the branding values that BrandedTask.GetSettings reads from a brand's
 * Branding.resx; AppExeName, VendorName and AppBundleName have internal setters, so only code in
 * this assembly can set them.
 */
namespace BelnoZo.BuildTasks
{
    public class BrandSettings
    {
        #region Window properties
        public string AppName { get; set; }
        public string AppDisplayName { get; set; }
        public string AppWndHandle { get; set; }
        #endregion Window properties

        #region Executable properties
        public string SSLTunnelExeName { get; set; }
        public string AppExeName { get; internal set; }
        #endregion Executable properties

        #region vendor information
        public string VendorName { get; internal set; }
        #endregion vendor information

        #region Bundle properties
        public string AppBundleName { get; internal set; }
        #endregion Bundle properties		
    }
}
