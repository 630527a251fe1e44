using System.Windows.Controls;

namespace QuaveRix.Views.FeMain
{
    public partial class FeMainView : UserControl
    {
        /// <summary>
        /// Loads the markup; the view has no other code.
        /// </summary>
        public FeMainView()
        {
            InitializeComponent();
        }
    }
}
