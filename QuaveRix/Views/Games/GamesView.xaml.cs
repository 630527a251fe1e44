/*
 * WPF user control whose constructor loads its XAML-declared layout and adds nothing else.
 */
using System.Windows.Controls;

namespace QuaveRix.Views.Games {
	public partial class GamesView : UserControl {
		public GamesView() {
			this.InitializeComponent();
		}
	}
}
