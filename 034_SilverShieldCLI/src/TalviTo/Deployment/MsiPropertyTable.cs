using System;
using Microsoft.Deployment.WindowsInstaller;

namespace TalviTo.Deployment
{
    //=========================================================================
    // MSI Property Table
    // * What Windows Installer knows of a product and of an MSI file *
    //-------------------------------------------------------------------------
    public static class MsiPropertyTable
    {
        //------------------------------------------------------------------
        // The installed product of that name; null if it is not installed
        //------------------------------------------------------------------
        public static ProductInstallation IsInstalled(string productName)
        {
            // Names are compared case-insensitively and the first match is returned. If two
            // products share a name, only the first enumerated one is seen.
            foreach (ProductInstallation product in ProductInstallation.AllProducts)
            {
                if (string.Equals(product.ProductName, productName, StringComparison.OrdinalIgnoreCase))
                {
                    return product;
                }
            }
            return null;
        }

        //------------------------------------------------------------------
        // Turn the requested action into the one the installed state needs:
        // Install becomes Upgrade over an older version and Ignore over the
        // same or a newer one; Uninstall of a product not installed is ignored.
        //------------------------------------------------------------------
        public static void DetermineExecutionAction(MsiFile msiFile)
        {
            // Matches on the display name, not on a product code.
            ProductInstallation installed = IsInstalled(msiFile.DisplayName);

            if (msiFile.InstallType == MSIType.Install && installed != null)
            {
                Version fileVersion;
                using (Database db = new Database(msiFile.FilePath, DatabaseOpenMode.ReadOnly))
                {
                    // new Version throws if the property is missing or has fewer than two parts.
                    // For example, "1" or "abc" throws.
                    fileVersion = new Version(db.ExecutePropertyQuery("ProductVersion"));
                }
                // Installed 1.2.3 with file 1.3.0 gives Upgrade. File 1.2.3 or 1.1.0 gives Ignore.
                // Version treats 1.2 as lower than 1.2.0.
                msiFile.InstallType = (installed.ProductVersion < fileVersion) ? MSIType.Upgrade : MSIType.Ignore;
            }
            else if (msiFile.InstallType == MSIType.Uninstall && installed == null)
            {
                msiFile.InstallType = MSIType.Ignore;
            }
        }
    }
}
