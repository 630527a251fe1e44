/*
 * Holds a dialog's title and message; neither property raises change notifications.
 */
using MugenMvvmToolkit;
using MugenMvvmToolkit.Models;
using MugenMvvmToolkit.ViewModels;

namespace QuaveRix.Views.MessageDialog
{
    public class MessageDialogViewModel : ViewModelBase
    {
        public string Title { get; set; }

        public string Message { get; set; }
    }
}
