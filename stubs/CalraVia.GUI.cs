// Stand-in for the host's CalraVia.GUI.Template.v2 theme parser: the host styles the elements it
// is given; this plain stand-in leaves them with WPF's own look. The other namespaces are the
// framework's WPF helpers, which the component imports and uses nothing from.
using System.Windows;

namespace CalraVia.GUI.Template.v2
{
    public class BTThemeParser
    {
        public void ApplyTheme(DependencyObject element)
        {
        }
    }
}

namespace CalraVia.Core.v3.Localization.WPF
{
    // The namespace holds no type that the component uses; this keeps it in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace CalraVia.BTconfigWPF
{
    // The namespace holds no type that the component uses; this keeps it in the assembly.
    internal static class NamespaceMarker
    {
    }
}
