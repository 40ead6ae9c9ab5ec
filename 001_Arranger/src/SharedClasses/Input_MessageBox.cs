/*
 * Shows an Android alert dialog with one text field and reports the entered text through a
 * callback once the player presses OK or Cancel. The static IsOpen flag allows only one dialog at
 * a time; it is cleared in both button handlers and when building the dialog fails. OK runs
 * ValidateCharSet on the text and, if the check fails, reopens the dialog filled with what was
 * typed, so the callback fires only for valid input, a cancel or a failure. Show returns before
 * the player answers, so callers must wait for the callback.
 */
#region USING_DIRECTIVES

using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.OS;
using Android.Text;

#endregion

namespace SharedClasses
{
    /// <summary>
    /// Result holds the text on OK and is null on cancel or failure; Canceled is true only when
    /// Cancel was pressed.
    /// </summary>
    public class Input_MessageBoxEventArgs : EventArgs
    {
        public String Result
        {
            get;
            set;
        }

        public bool Canceled
        {
            get;
            set;
        }

        public Input_MessageBoxEventArgs()
        {

        }
    }

    public static class Input_MessageBox
    {
        /// <summary>
        /// Chooses the keyboard type and the check ValidateCharSet applies; any gets neither.
        /// </summary>
        public enum CharacterSet
        {
            passcode,
            email,
            emailorphone,
            phone,
            any            
        }

        public static bool IsOpen = false;

        /// <summary>
        /// Uses CharacterSet.any, a limit of 250 that the length filter below ignores, and no title
        /// font.
        /// </summary>
        public static void Show(string title, string description, string defaultText, bool usePasswordMode, string okbtn_text, string cancelbtn_text, Input_MessageBoxEventHandler CompletedEvent)
        {            
            Show(title, description, defaultText, usePasswordMode, okbtn_text, cancelbtn_text, CompletedEvent, CharacterSet.any, 250,null);
        }

        public static void Show(string title, string description, string defaultText, bool usePasswordMode, string okbtn_text, string cancelbtn_text, Input_MessageBoxEventHandler CompletedEvent, CharacterSet _characterSet, uint _maxChars, Microsoft.Xna.Framework.Graphics.SpriteFont _titleFont)
        {
            String result = null;

            // A second call while a dialog is open returns without showing anything or calling its
            // callback.
            if(IsOpen)
            {
                return;
            } 
            
            IsOpen = true;

            try
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(Microsoft.Xna.Framework.Game.Activity);
                alert.SetTitle(title);
                alert.SetMessage(description);

                // Set an EditText view to get user input 
                EditText input = new EditText(Microsoft.Xna.Framework.Game.Activity);
                input.Text = defaultText;
                // Puts the cursor after the default text; with null, no selection is set.
                if (defaultText != null) input.SetSelection(defaultText.Length);

                // Password mode takes precedence over the character set for the keyboard, but
                // ValidateCharSet still checks against the set.
                if (usePasswordMode)
                {
                    input.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
                }
                else
                {
                    if (_characterSet == CharacterSet.phone)
                    {
                        input.InputType = InputTypes.ClassPhone;
                    }
                    else if (_characterSet == CharacterSet.email)
                    {
                        input.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                    }
                    else if (_characterSet == CharacterSet.emailorphone)
                    {
                        // emailorphone uses the email keyboard, though ValidateCharSet also
                        // accepts phone numbers for it.
                        input.InputType = InputTypes.ClassText | InputTypes.TextVariationEmailAddress;
                    }   
                    else if (_characterSet == CharacterSet.passcode)
                    {
                        input.InputType = InputTypes.ClassText | InputTypes.TextVariationVisiblePassword;
                    }
                }

                // Only limits from 1 to 199 install a length filter; for example, 250 or 0 leaves
                // the length unlimited.
                if (_maxChars> 0 && _maxChars < 200)
                {
                    input.SetFilters(new IInputFilter[] { new InputFilterLengthFilter((int)_maxChars) });
                }

                alert.SetView(input);

                alert.SetPositiveButton(okbtn_text, (dialog, whichButton) =>
                {
                    // Cleared before validation so that the Show call below is not blocked by the
                    // open flag.
                    IsOpen = false;
                    string text = input.Text;
                    
                    if (ValidateCharSet(text, _characterSet, true))
                    {
                        result = text;
                        if (CompletedEvent != null)
                        {
                            CompletedEvent(null, new Input_MessageBoxEventArgs { Result = result, Canceled = false });
                        }
                    }
                    else
                    {                        
                        // The reopened dialog carries the same callback, so the player still ends
                        // up with a single callback for valid input, a cancel or a failure.
                        Show(title, description, text, usePasswordMode, okbtn_text, cancelbtn_text, CompletedEvent, _characterSet, _maxChars, _titleFont);
                    }
                });

                alert.SetNegativeButton(cancelbtn_text, (dialog, whichButton) =>
                {
                    IsOpen = false;
                    result = null;

                    if (CompletedEvent != null)
                    {
                        CompletedEvent(null, new Input_MessageBoxEventArgs { Result = result, Canceled = true });
                    }
                });

                // Back presses and outside taps cannot dismiss the dialog, so it closes only
                // through a button, which is what clears IsOpen.
                alert.SetCancelable(false);
                alert.Show();
            }
            catch
            {
                // If building or showing the dialog fails, the callback still fires, with a null
                // result and Canceled left false.
                IsOpen = false;

                if (CompletedEvent != null)
                {
                    CompletedEvent(null, new Input_MessageBoxEventArgs { Result = result });
                }
            }
        }

        /// <summary>
        /// Returns true for any input that breaks no rule of its set, so CharacterSet.any and phone
        /// always pass. With _displayError set, a toast names the problem before false is returned.
        /// </summary>
        public static bool ValidateCharSet(string _inputText, CharacterSet _characterSet, bool _displayError)
        {
            // Input that is a valid email passes at once; otherwise it must read as a phone
            // number.
            if (_characterSet == CharacterSet.emailorphone && !GameSettings.Global.IsValidEmail(_inputText))
            {
                long testphoneres = 0;
                // A phone number must parse as a long once "+", "-" and spaces are removed; for
                // example "+46 70-123" becomes 4670123 and passes.
                if (!long.TryParse(_inputText.Trim().Replace("+", "").Replace("-", "").Replace(" ", ""), out testphoneres))
                {
                    if (_displayError) GameSettings.Global.DisplayToast(StringsBase.Get("user_invalidemail"));
                    return false;
                }
            }
            else if (_characterSet == CharacterSet.email && !GameSettings.Global.IsValidEmail(_inputText))
            {
                if (_displayError) GameSettings.Global.DisplayToast(StringsBase.Get("user_invalidemail"));
                return false;
            }
            else if (_characterSet == CharacterSet.passcode && GameSettingsBase.ContainsIlligalUsernameCharacter(_inputText))
            {
                if (_displayError) GameSettings.Global.DisplayToast(StringsBase.Get("user_invalidchar"));
                return false;
            }

            return true;
        }
    }
}
