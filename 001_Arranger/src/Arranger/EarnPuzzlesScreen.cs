/*
 * Adds a menu entry that opens a screen of tasks the player can complete to earn puzzles.
 * EarnPuzzlesBtnPivot holds one add-on item and pushes EarnPuzzlesScreen when that item is
 * selected. The screen builds its single PuzzlesPivot from a list of EarnPuzzleInfo entries, each
 * pairing an achievement with the title shown for it. It picks vertical or horizontal scrolling
 * from the screen shape.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine.Containers;
using FloodedRenderEngine.Drawing;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace Arranger
{
    class EarnPuzzlesBtnPivot : PivotCategory
    {
        public EarnPuzzlesBtnPivot(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            sortDirection = SortDirection.TopToBottom;
            maxRows = GameSettings.Global.IsPhone ? 2 : 3;

            // The Selected handler is attached before AddMenuItem, so the item responds as soon as
            // the category holds it.
            PivotMenuItem btn_getaddon = new Arranger.PivotMenuSystem.GetAddonPivotItem(InAppPurchaseType.length, this);
            btn_getaddon.Selected += new EventHandler<EventArgs>(earnpuzzles_Selected);
            AddMenuItem(btn_getaddon);
        }

        void earnpuzzles_Selected(object sender, EventArgs e)
        {
            motherScreen.ScreenManager.AddScreen(new EarnPuzzlesScreen());
        }
    }

    class EarnPuzzlesScreen : PivotMenuScreen
    {
        public static bool pleaseWait = false;

        public EarnPuzzlesScreen()
            : base()
        {
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;

            // This static flag is reset by every new screen, so all instances share one value.
            pleaseWait = false;

            DisplayBackBtn = true;

            //new game
            List<EarnPuzzleInfo> lst_postpuzzle = new List<EarnPuzzleInfo>();
            // Each entry's achievement identifies the task and its title is the text shown for it;
            // the list holds one task.
            lst_postpuzzle.Add(new EarnPuzzleInfo() { achievement = AchievementType.PostOnMyWall, title = "Post a link on your facebook wall" });

            // The category gets a null name, and the list above becomes its items.
            categories.Add(new Arranger.PivotMenuSystem.PuzzlesPivot(null, 2, this, lst_postpuzzle));

            EnabledGestures = GestureType.Tap | GestureType.Flick;
        }
        public override void LoadContent()
        {
            ResolutionChanged();

            base.LoadContent();
        }
        public override void ResolutionChanged()
        {
            // Portrait phones scroll vertically; on any other screen, UseVerticalMenu decides.
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if (GameSettings.UseVerticalMenu)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else
            {
                scrollDirection = ScrollDirection.Horizontal;
            }

            base.ResolutionChanged();
        }
        protected override void OnCancel()
        {
            base.OnCancel();

            // The base cancel handling runs before the screen exits.
            ExitScreen();
        }

        public class EarnPuzzleInfo
        {
            public AchievementType achievement;
            public string title;

            /// <summary>
            /// This game has no platinum achievement: length matches no real one.
            /// </summary>
            public static class PearlAchievement
            {
                public const AchievementType Platinum = AchievementType.length;
            }
        }
    }
}
