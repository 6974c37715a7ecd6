namespace BRAVAVO.Logic.PGP
{
    using Org.BouncyCastle.Bcpg;
    using System;
    using System.Reflection;
    using Support;
    using Localization;

    /// <summary>
    /// Setter class for changing the first line in the ASCII armor
    /// </summary>
    public static class ArmoredOutputStreamHelper
    {
        /// <summary>
        /// Changes the default ASCII Armor heading 
        /// </summary>
        /// <param name="title">Title to be used instead of the default one</param>
        public static void ChangeHeading(string title = null)
        {
            // A blank or whitespace title falls back to the product name and assembly version.
            if (!string.IsNullOrWhiteSpace(title))
            {
                // The armor Version header is static, so this changes it for every armored output
                // in the process.
                ArmoredOutputStream.Version = title;
            }
            else
            {
                try
                {
                    // Any failure in building the default title, including a failed assembly
                    // lookup, falls back to the fixed text below.
                    ArmoredOutputStream.Version = StringResources.LocalizedText01() + ResourceStrings.EI() + Assembly.GetAssembly(typeof(AddinModule)).GetName().Version?.ToString();
                }
                catch (Exception)
                {
                    ArmoredOutputStream.Version = "Dalsavel 1.0.0.0";
                }
            }
        }

    }
}
