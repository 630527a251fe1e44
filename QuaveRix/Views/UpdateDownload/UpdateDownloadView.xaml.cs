/*
 * Code-behind for the update download view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace QuaveRix.Views.UpdateDownload
{
    public partial class UpdateDownloadView : UserControl
    {
        public UpdateDownloadView()
        {
            InitializeComponent();
        }
    }
}
