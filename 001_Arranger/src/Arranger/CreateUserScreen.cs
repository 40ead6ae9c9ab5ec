/*
 * Configures the account-creation screen that CreateUserScreenBase provides. After the base
 * constructor has run, it swaps in the game's shared font at a smaller scale, turns on the back
 * button, gives the background and buttons one shared color, and fills every button label, field
 * title and validation message with text fetched from StringsBase by key. The class adds no logic
 * of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SharedClasses;

namespace Arranger
{
    class CreateUserScreen : CreateUserScreenBase
    { 
        public CreateUserScreen()
            :base()
        {
            // ArrangerGame.screenManager must already exist when this screen is built, because its
            // font is read here.
            font = ArrangerGame.screenManager.Font;
            fontScale = 0.65f;

            DisplayBackBtn = true;

            background_color = new Color(8, 100, 167);
            btnColor = new Color(8, 100, 167);

            createString = StringsBase.Get("btn_ok");
            backString = StringsBase.Get("btn_back");
            onlyAZ09SpecialString = StringsBase.Get("msg_allowedcharactes");
            maxCharactersString = StringsBase.Get("msg_cannotbelongerchar");
            minimumCharactersString = StringsBase.Get("msg_cannotbelesschar");
            userNameString = StringsBase.Get("title_username");
            emailString = StringsBase.Get("title_email");
            passWordString = StringsBase.Get("title_password");
            incorrectString = StringsBase.Get("msg_incorrect");
            requiredString = StringsBase.Get("title_required");
            emailInfoString = StringsBase.Get("msg_wewillnotshareemail");
        }
    }
}
