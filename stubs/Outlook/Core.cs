// Stands in for Microsoft.Office.Core (Office shared library): the UI language setting Outlook exposes.
using System.Globalization;

namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDUI = 2 }

    public class LanguageSettings
    {
        public int get_LanguageID(MsoAppLanguageID id) => CultureInfo.CurrentUICulture.LCID;
    }
}
