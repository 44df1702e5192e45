using System;
using System.IO;
using System.Reflection;

namespace Valmebex.Utilities
{
    /// <summary>
    /// Where the programs keep the data that all users share.
    /// </summary>
    public static class DataLocation
    {
        /// <summary>
        /// The shared data folder of an application, under its company's folder in the common
        /// application data; both names default to those of the running program. The folder is
        /// not created here.
        /// </summary>
        public static DirectoryInfo GetSharedDataLocation(string applicationName = null, string companyName = null)
        {
            var entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

            if (companyName == null)
            {
                var company = Attribute.GetCustomAttribute(entry, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
                companyName = company != null && !string.IsNullOrEmpty(company.Company) ? company.Company : "Valmebex";
            }
            if (applicationName == null)
                applicationName = entry.GetName().Name;

            return new DirectoryInfo(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyName, applicationName));
        }

        /// <summary>
        /// Writes the bytes to the file, creating its folder; false when that fails.
        /// </summary>
        public static bool ByteArrayToFile(string fileName, byte[] data)
        {
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(fileName));
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllBytes(fileName, data);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("DataLocation", "Could not write " + fileName, ex);
                return false;
            }
        }
    }
}
