/*
 * Hosts one user control at a time, which setUserControl puts in place of any content that was
 * there before.
 */
using System.Windows;
using System.Windows.Controls;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// Logica di interazione per WPFContainer.xaml
    /// </summary>
    public partial class WPFContainer : UserControl
    {
        public WPFContainer()
        {
            InitializeComponent();
        }


        public void setUserControl(UserControl uc)
        {
            // Assigning Content replaces the previous child rather than adding alongside it.
            this.Content = uc;
        }
    }
}
