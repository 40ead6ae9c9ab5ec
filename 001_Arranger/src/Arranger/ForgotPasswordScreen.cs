/*
 * Configures the password-recovery screen from ForgotPasswordScreenBase with the same font, scale,
 * back button and color as the other account screens. It also loads its labels and messages from
 * StringsBase, and builds one field title that joins the username and email titles with a slash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SharedClasses;

namespace Arranger
{
    class ForgotPasswordScreen : ForgotPasswordScreenBase
    {
        public ForgotPasswordScreen()
            :base()
        {
            font = ArrangerGame.screenManager.Font;
            fontScale = 0.65f;

            DisplayBackBtn = true;

            background_color = new Color(8, 100, 167);
            btnColor = new Color(8, 100, 167);

            backString = StringsBase.Get("btn_back");
            sendString = StringsBase.Get("btn_ok");
            userNameString = $"{StringsBase.Get("title_username")}/{StringsBase.Get("title_email")}";
            incorrectString = StringsBase.Get("msg_incorrect");
            onlyAZ09SpecialString = StringsBase.Get("msg_allowedcharactes");
        }
    }
}
