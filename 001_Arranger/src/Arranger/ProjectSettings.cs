/*
 * Holds static, game-wide strings: the title names, the song list and the credit lines. Songs and
 * CreditedNames stay null until Initialize runs. GameTitle is read from the strings table when the
 * class is first used, so that table must be ready by then.
 */
using System;

namespace Arranger
{
    class ProjectSettings
    {
        public static string TitleName = "ArrangerAnimatedPuzzles";
        public static string GameTitle = SharedClasses.StringsBase.Get("title_gamename");
        public static void Initialize()
        {
            Songs = new String[]{"aretes"
                ,"prelude"
            };

            // Credits are a flat list with one line per entry: a localized heading, indented
            // names, and empty strings that act as blank spacer lines.
            CreditedNames = new string[]{GameTitle
                , SharedClasses.StringsBase.Get("credits_version")
                , "gamestudio.example"
                , ""
                , SharedClasses.StringsBase.Get("credits_coding")
                , "    Alex Morgan", ""
                , SharedClasses.StringsBase.Get("credits_art"),"    Jamie Rivers", ""
                , SharedClasses.StringsBase.Get("credits_photo"), "    Photo Studio", "    Robin Hale (Winter pack)", ""
                , SharedClasses.StringsBase.Get("credits_music"), "    Aretes - Sam Porter (incompetech.com)", "    Prelude - Sam Porter (incompetech.com)", ""
                , SharedClasses.StringsBase.Get("credits_sound"), "    Casey Lund", ""
                , SharedClasses.StringsBase.Get("credits_translations"), "Russian:    Dana Petrova"
            };
        }

        public static string[] Songs;
        public static String[] CreditedNames;
    }
}
