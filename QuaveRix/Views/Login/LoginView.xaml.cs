/*
 * Loads the login control's XAML-declared layout through InitializeComponent; no other logic lives
 * here.
 */
using System.Windows.Controls;

namespace QuaveRix.Views.Login {
	public partial class LoginView : UserControl {
		public LoginView() {
			this.InitializeComponent();
		}
	}
}
