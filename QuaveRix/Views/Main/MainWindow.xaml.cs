/*
 * Derives from UserControl rather than Window; its constructor only loads the XAML-declared
 * layout.
 */
using System.Windows.Controls;

namespace QuaveRix.Views.Main {
	public partial class MainWindow : UserControl {
		public MainWindow() {
			this.InitializeComponent();
		}
	}
}
