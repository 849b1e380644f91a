// Stand-in for the Telerik WPF label that the view toolbar shows: a plain WPF Label.
namespace Telerik.Windows.Controls
{
    public class Label : System.Windows.Controls.Label
    {
    }
}
