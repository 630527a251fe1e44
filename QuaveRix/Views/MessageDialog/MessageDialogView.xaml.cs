/*
 * Message dialog control whose constructor loads its XAML layout and adds no behavior of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace QuaveRix.Views.MessageDialog;

public partial class MessageDialogView : UserControl
{
	public MessageDialogView()
	{
		InitializeComponent();
	}
}
