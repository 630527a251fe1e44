/*
 * Static helpers that show a custom message box: each overload copies its arguments into a new
 * MessageBoxData and returns whatever its ShowMessageBox returns. The first eight overloads take
 * the same argument shapes as the standard WPF MessageBox.Show. The ShowOk, ShowOkCancel,
 * ShowYesNo and ShowYesNoCancel families fix the button set and add caption text for those
 * buttons. Any property an overload does not set keeps MessageBoxData's own initial value, so the
 * result for a missing caption, owner or icon is decided there.
 */
using QuaveRix.Models;
using System.Windows;

namespace QuaveRix.Controls.MessageBoxEx
{
    public static class CustomMessageBox
    {
        /// <summary>
        /// Sets the message only; Caption, Owner, Buttons and Image all stay at MessageBoxData's
        /// initial values.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            MessageBoxData data = new MessageBoxData { Message = messageBoxText };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// Same as the message-only form plus Caption, and Owner is still left unset.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            MessageBoxData data = new MessageBoxData { Message = messageBoxText, Caption = caption };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// Overloads that take an owner pass the window straight to MessageBoxData, and a null
        /// owner is copied through as is with no check here.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            MessageBoxData data = new MessageBoxData { Message = messageBoxText, Owner = owner };

            return data.ShowMessageBox();
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            MessageBoxData data = new MessageBoxData { Message = messageBoxText, Caption = caption, Owner = owner };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// Here the caller picks the button set, but no button captions are set, so they come from
        /// MessageBoxData's defaults.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxData data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = button
            };

            return data.ShowMessageBox();
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBoxData data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = button,
                Owner = owner
            };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// The icon is stored in Image. This standard-shaped overload has no owner, and the next
        /// one adds it.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            MessageBoxData data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = button,
                Image = icon
            };

            return data.ShowMessageBox();
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            MessageBoxData data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = button,
                Image = icon,
                Owner = owner
            };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// Forces MessageBoxButton.OK and sets only OkButtonCaption, because the other captions
        /// belong to buttons that are not part of this set.
        /// </summary>
        public static MessageBoxResult ShowOk(string messageBoxText, string caption, string okButtonText)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OK,
                OkButtonCaption = okButtonText
            };

            return data.ShowMessageBox();
        }

        public static MessageBoxResult ShowOk(string messageBoxText, string caption, string okButtonText, MessageBoxImage icon)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OK,
                Image = icon,
                OkButtonCaption = okButtonText
            };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// OKCancel needs two captions: okButtonText labels OK and cancelButtonText labels Cancel.
        /// </summary>
        public static MessageBoxResult ShowOkCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OKCancel,
                OkButtonCaption = okButtonText,
                CancelButtonCaption = cancelButtonText
            };

            return data.ShowMessageBox();
        }

        public static MessageBoxResult ShowOkCancel(string messageBoxText, string caption, string okButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.OKCancel,
                Image = icon,
                OkButtonCaption = okButtonText,
                CancelButtonCaption = cancelButtonText
            };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// For example, ShowYesNo(text, title, "Keep", "Discard") fixes Buttons to YesNo with those
        /// two labels and leaves Image unset.
        /// </summary>
        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNo,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText
            };

            return data.ShowMessageBox();
        }

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText, string noButtonText, MessageBoxImage icon)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNo,
                Image = icon,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText
            };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// YesNoCancel is the only button set here that takes three captions.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNoCancel,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText,
                CancelButtonCaption = cancelButtonText
            };

            return data.ShowMessageBox();
        }

        /// <summary>
        /// Same as the previous overload plus Image. None of the custom-caption overloads take an
        /// owner window.
        /// </summary>
        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            var data = new MessageBoxData
            {
                Message = messageBoxText,
                Caption = caption,
                Buttons = MessageBoxButton.YesNoCancel,
                Image = icon,
                YesButtonCaption = yesButtonText,
                NoButtonCaption = noButtonText,
                CancelButtonCaption = cancelButtonText
            };

            return data.ShowMessageBox();
        }
    }
}
