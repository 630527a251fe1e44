using System.Windows.Controls;

namespace QuaveRix.Views.FolderSelect
{
    public partial class FolderSelectView : UserControl
    {
        /// <summary>
        /// Loads the markup; the view has no other code.
        /// </summary>
        public FolderSelectView()
        {
            InitializeComponent();
        }
    }
}
