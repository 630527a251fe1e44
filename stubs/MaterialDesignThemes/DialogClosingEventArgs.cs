// Stand-in for MaterialDesignThemes.Wpf's dialog closing handler and its arguments.
using System;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogClosingEventArgs : EventArgs
    {
        public DialogClosingEventArgs(bool isCancelled)
        {
            IsCancelled = isCancelled;
        }

        /// <summary>
        /// True when the user dismissed the dialog (CloseDialogCommand), false when Close closed it.
        /// </summary>
        public bool IsCancelled { get; }
    }
}
