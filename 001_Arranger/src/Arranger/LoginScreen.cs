/*
 * Configures the sign-in screen from LoginScreenBase with the shared font, scale, back button,
 * colors and StringsBase text, as the create-account and forgot-password screens do. Its two
 * overrides answer the base screen's navigation requests by pushing a new CreateUserScreen or
 * ForgotPasswordScreen onto the screen manager, so each request opens a fresh instance on top of
 * this screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SharedClasses;

namespace Arranger
{
    class LoginScreen : LoginScreenBase
    {
        public LoginScreen()
            :base()
        {
            font = ArrangerGame.screenManager.Font;
            fontScale = 0.65f;

            DisplayBackBtn = true;

            background_color = new Color(8, 100, 167);
            btnColor = new Color(8, 100, 167);

            signInString = StringsBase.Get("btn_signin");
            createAccountString = StringsBase.Get("btn_createaccount");
            forgotPasswordString = StringsBase.Get("btn_forgotpassword");
            backString = StringsBase.Get("btn_back");
            // The single input field accepts either a username or an email, so its title joins
            // both strings with a slash.
            userNameString =$"{ StringsBase.Get("title_username")}/{ StringsBase.Get("title_email")}";
            passWordString = StringsBase.Get("title_password");
            incorrectString = StringsBase.Get("msg_incorrect");
            onlyAZ09SpecialString = StringsBase.Get("msg_allowedcharactes"); 
        }      

        protected override void OpenCreateUserScreen()
        {
            screenManager.AddScreen(new CreateUserScreen());
        }

        protected override void OpenForgotPassowordScreen()
        {
            screenManager.AddScreen(new ForgotPasswordScreen());
        }
    }
}
