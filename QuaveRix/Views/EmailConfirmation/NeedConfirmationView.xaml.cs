/*
 * Code-behind for the email confirmation view, which only builds the XAML-defined UI.
 */
using QuaveRix.Services;
using System.Windows.Controls;

namespace QuaveRix.Views.EmailConfirmation
{
    public partial class NeedConfirmationView : UserControl
    {
        public NeedConfirmationView()
        {
            InitializeComponent();
        }
    }
}
