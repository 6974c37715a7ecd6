namespace BRAVAVOContextMenu.Properties {
  using System.Resources;

  /// <summary>
  ///   A strongly-typed resource class, for looking up localized strings, etc.
  /// </summary>
  // Diese Klasse wurde automatisch von der StronglyTypedResourceBuilder-Klasse
  // über ein Tool wie ResGen oder Visual Studio generiert.
  // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen dann ResGen
  // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
  internal class Resource1 {
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resource1() {}

    /// <summary>
    ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager {
      get {
        if (object.ReferenceEquals(resourceMan, null)) {
          var temp = new global::System.Resources.ResourceManager("BRAVAVOContextMenu.Properties.Resource1", typeof(Resource1).Assembly);
          resourceMan = temp;
        }

        return resourceMan;
      }
    }

    /// <summary>
    ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
    ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture {
      get => resourceCulture;

      set => resourceCulture = value;
    }

    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Icon ähnlich dem Icon "drametia_e_16x16.ico".
    /// </summary>
    internal static global::System.Drawing.Icon drametia_e_16x16 => (global::System.Drawing.Icon) ResourceManager.GetObject("drametia_e_16x16", resourceCulture);

    /// <summary>
    ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
    /// </summary>
    internal static global::System.Drawing.Bitmap zaltenorE_clear_16x => (global::System.Drawing.Bitmap) ResourceManager.GetObject("zaltenorE_clear_16x", resourceCulture);
  }
}
