namespace BRAVAVO.Logic.PGP
{
    using Org.BouncyCastle.Bcpg;
    using System;
    using System.IO;
    using System.Reflection;
    using Support;
    using global::Localization;

    /// <summary>
    /// Setter class for changing the first line in the ASCII armor
    /// </summary>
    public static class ArmoredOutputStreamHelper
    {
        /// <summary>
        /// The text of the armor's "Version:" header; null keeps the library's own.
        /// </summary>
        public static string Heading { get; private set; }

        /// <summary>
        /// An armored stream over output that carries the heading.
        /// </summary>
        public static ArmoredOutputStream Create(Stream output)
        {
            ArmoredOutputStream armored = new ArmoredOutputStream(output);
            if (Heading != null)
                armored.SetHeader(ArmoredOutputStream.HeaderVersion, Heading);
            return armored;
        }

        /// <summary>
        /// Changes the default ASCII Armor heading 
        /// </summary>
        /// <param name="title">Title to be used instead of the default one</param>
        public static void ChangeHeading(string title = null)
        {
            // A blank or whitespace title falls back to the product name and assembly version.
            if (!string.IsNullOrWhiteSpace(title))
            {
                // The heading is static, so this changes it for every armored output in the
                // process.
                Heading = title;
            }
            else
            {
                try
                {
                    // Any failure in building the default title, including a failed assembly
                    // lookup, falls back to the fixed text below.
                    Heading = StringResources.LocalizedText01() + ResourceStrings.EI() + Assembly.GetAssembly(typeof(AddinModule)).GetName().Version?.ToString();
                }
                catch (Exception)
                {
                    Heading = "Dalsavel 1.0.0.0";
                }
            }
        }

    }
}
