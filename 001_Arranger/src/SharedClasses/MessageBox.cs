/*
 * Gives the shared code a desktop-style message box on Android by building an AlertDialog on the
 * XNA game activity and reporting the chosen button as a MessageBoxResult through an optional
 * EventHandler. The short Show overloads pass down to the full one with OK as the button type and
 * "OK" and "Cancel" as titles. The full Show adds the cancel button first, then maps each
 * remaining label through ConvertClickIndexToButton by its position, counting the cancel button.
 * The dialog does not block: Show returns at once and the result arrives only through the handler,
 * or as Cancel if building or showing the dialog throws.
 */
using Android.App;
using Android.Content;
using System;

namespace SharedClasses
{
    /// <summary>
    /// Carries the button the user chose to the Show handler.
    /// </summary>
    public class MessageBoxEventArgs : EventArgs
    {
        public MessageBoxResult Result { get; set; }
    }

    public static class MessageBox
    {
        /// <summary>
        /// Maps a button position to a result, counting positions as Show adds them, cancel first
        /// when present. OKCancel: 0 cancel, 1 OK; YesNoCancel: 0 cancel, 1 Yes, 2 No; YesNo: 0
        /// Yes, 1 No; OK: always OK. Any unmatched case falls back to Cancel.
        /// </summary>
        private static MessageBoxResult ConvertClickIndexToButton(MessageBoxButton button, int buttonClicked)
        {
            MessageBoxResult result = MessageBoxResult.Cancel;
            switch (button)
            {
                case MessageBoxButton.OK:
                    result = MessageBoxResult.OK;
                    break;

                case MessageBoxButton.OKCancel:
                    if (buttonClicked == 1)
                    {
                        result = MessageBoxResult.OK;
                    }
                    break;

                case MessageBoxButton.YesNo:
                    if (buttonClicked == 0)
                    {
                        result = MessageBoxResult.Yes;
                    }
                    else
                    {
                        result = MessageBoxResult.No;
                    }
                    break;

                case MessageBoxButton.YesNoCancel:
                    if (buttonClicked == 1)
                    {
                        result = MessageBoxResult.Yes;
                    }
                    else if (buttonClicked == 2)
                    {
                        result = MessageBoxResult.No;
                    }
                    break;
            }
            return result;
        }

        public static void Show(string messageBoxText)
        {
            Show(messageBoxText,"",null,MessageBoxButton.OK);
        }

        public static void Show(string messageBoxText, string caption)
        {
            Show(messageBoxText, caption, null, MessageBoxButton.OK);
        }

        public static void Show(string messageBoxText, string caption, EventHandler<MessageBoxEventArgs> handler, MessageBoxButton buttonType)
        {
            Show(messageBoxText, caption, handler, buttonType, "OK", "Cancel");
        }

        public static void Show(string messageBoxText, string caption, EventHandler<MessageBoxEventArgs> handler, MessageBoxButton buttonType, string _okTitle, string _cancelTitle)
        {

            // An empty negative title means no cancel button; the Yes and No labels are fixed and
            // ignore the title arguments.
            string negativeButtonStr = _cancelTitle;
            string[] otherButtons = null;
            switch (buttonType)
            {
                case MessageBoxButton.OK:
                    negativeButtonStr = "";
                    otherButtons = new string[] { _okTitle };
                    break;

                case MessageBoxButton.OKCancel:
                    otherButtons = new string[] { _okTitle };
                    break;

                case MessageBoxButton.YesNo:
                    negativeButtonStr = "";
                    otherButtons = new string[] { "Yes", "No" };
                    break;

                case MessageBoxButton.YesNoCancel:
                    otherButtons = new string[] { "Yes", "No" };
                    break;
            }
            try
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(Microsoft.Xna.Framework.Game.Activity);

                if (caption != null && caption.Length > 0)
                {
                    alert.SetTitle(caption);
                }
                alert.SetMessage(messageBoxText);
                alert.SetIcon(global::Android.Resource.Drawable.IcDialogAlert);

                int btnIndex = 0;
                // btnIndex counts the cancel button so ConvertClickIndexToButton sees the same
                // positions it maps.
                if (negativeButtonStr.Length > 0)
                {
                    alert.SetNegativeButton(negativeButtonStr, (sender, e) =>
                    {
                        if (handler != null)
                            handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.Cancel });

                        // All callbacks share the captured alert and handler variables, so
                        // clearing them after the first click leaves any later callback with
                        // nothing to invoke.
                        alert = null;
                        handler = null;
                    });
                    btnIndex++;
                }

                if (otherButtons != null)
                {
                    foreach (string btn in otherButtons)
                    {

                        // A Cancel result matches no case below and adds no button.
                        MessageBoxResult messageBoxResult = MessageBox.ConvertClickIndexToButton(buttonType, btnIndex);
                        switch (messageBoxResult)
                        {
                            case MessageBoxResult.OK:
                                alert.SetPositiveButton(btn, (sender, e) =>
                                {
                                    if (handler != null)
                                        handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.OK });

                                    alert = null;
                                    handler = null;
                                });
                                break;

                            case MessageBoxResult.Yes:
                                alert.SetPositiveButton(btn, (sender, e) =>
                                {
                                    if (handler != null)
                                        handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.Yes });

                                    alert = null;
                                    handler = null;
                                });
                                break;

                            case MessageBoxResult.No:
                                // AlertDialog offers one positive, one negative and one neutral
                                // slot, so No takes the neutral slot beside Yes.
                                alert.SetNeutralButton(btn, (sender, e) =>
                                {
                                    if (handler != null)
                                        handler(sender, new MessageBoxEventArgs() { Result = MessageBoxResult.No });

                                    alert = null;
                                    handler = null;
                                });
                                break;
                        }

                        btnIndex++;
                    }
                }

                alert.Show();
            }
            catch
            {
                // On any failure the caller still gets one Cancel result, then the handler is
                // dropped.
                if (handler != null)
                {
                    handler(null, new MessageBoxEventArgs() { Result = MessageBoxResult.Cancel });
                    handler = null;
                }
            }          
        }
    }
}
