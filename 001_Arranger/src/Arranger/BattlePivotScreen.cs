/*
 * Builds the battle hub menu. It is a pivot screen with four categories: one holds a new-game
 * button, and three list games by turn state (my turn, their turn, completed). BattleScreen
 * creates its own content manager in LoadContent and loads the menu material into a static field.
 * It then adds the categories in display order and asks GameSettings to fetch the turn-based game
 * lists. The new-game button opens opponent selection only for a signed-in, non-auto-created
 * online user; anyone else gets a sign-in message instead. Scroll direction and spacing are
 * recomputed on every resolution change.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using FloodedRenderEngine.Containers;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine;
using FloodedRenderEngine.Helpers;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace Arranger
{
    class BattleBtnsPivot : PivotCategory
    {
        public BattleBtnsPivot(string _name, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            sortDirection = SortDirection.TopToBottom;
            // Phones get two rows per column and other devices get three.
            maxRows = GameSettings.Global.IsPhone ? 2 : 3;

            PivotMenuItem btn_new = new Arranger.PivotMenuSystem.BattlesPivotBtn_New(StringsBase.Get("btn_newgame"), this);
            btn_new.Selected += new EventHandler<EventArgs>(newbattle_Selected);
            AddMenuItem(btn_new);
        }
        void newbattle_Selected(object sender, EventArgs e)
        {
            // A missing user and an auto-created account are both treated as not signed in, so
            // neither can reach the opponent screen.
            if (GameSettings.Global.OnlineUser == null || GameSettings.Global.OnlineUser.IsAutoCreated)
            {
                GameSettings.Global.DisplayMessage(StringsBase.Get("msg_pleasesignin"));
            }
            else
            {
                motherScreen.ScreenManager.AddScreen(new BattlesScreen_new_opponent());
            }
        }
        void history_Selected(object sender, EventArgs e)
        {

        }
        void back_Selected(object sender, EventArgs e)
        {
            // The select cue plays first, so it starts while the owning screen transitions off.
            AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_select);
            motherScreen.ExitScreen();
        }
    }
    class BattleScreen : PivotMenuScreen
    {
        /// <summary>
        /// Static and reset to false by each new BattleScreen, so every instance shares one value.
        /// </summary>
        public static bool pleaseWait = false;

        public static Material BattleMenuMaterial;

        ThreadSafeContentManager content;
        public BattleScreen()
            : base()
        {
            TransitionOffTime = 0.5f;
            TransitionOnTime = 0.5f;

            pleaseWait = false;

            DisplayBackBtn = true;

            EnabledGestures = GestureType.Tap | GestureType.Flick;
        }
        public override void LoadContent()
        {
            content = new ThreadSafeContentManager(
            ScreenManager.Game.Services, "Content");

            // Assigned to a static field, so each BattleScreen that loads content replaces the
            // material seen by every reader of BattleMenuMaterial.
            BattleMenuMaterial = Material.LoadMaterial(content, Path.Combine("Textures\\Tiles", "MenuBattle"));

            // The order of these Add calls sets the order of the pivot categories: buttons, then
            // my turn, their turn and completed.
            categories.Add(new BattleBtnsPivot("", this));
            categories.Add(new Arranger.PivotMenuSystem.BattlesPivot(StringsBase.Get("title_myturn"), Arranger.PivotMenuSystem.BattlesPivotItem.TurnListType.myTurn, this));
            categories.Add(new Arranger.PivotMenuSystem.BattlesPivot(StringsBase.Get("title_theirturn"), Arranger.PivotMenuSystem.BattlesPivotItem.TurnListType.theirTurn, this));
            categories.Add(new Arranger.PivotMenuSystem.BattlesPivot(StringsBase.Get("title_completed"), Arranger.PivotMenuSystem.BattlesPivotItem.TurnListType.completed, this));

            // Requests the game lists as soon as the screen loads, so the three turn pivots have
            // data to show.
            GameSettings.Global.GlobalServices_Turn_GetGames(true, true);

            // Scroll direction and spacing are set here so they are already in place when
            // base.LoadContent runs.
            ResolutionChanged();

            base.LoadContent();
        }
        public override void UnloadContent()
        {
            // Clears the categories and unloads every asset this screen's content manager loaded,
            // then forces three garbage collections before the base unload.
            categories.Clear();
            content.Unload();
            content = null;
            for (int i = 0; i < 3; i++)
                GC.Collect();
            base.UnloadContent();
        }
        public override void ResolutionChanged()
        {
            // Portrait phones (width not greater than height, e.g. 480x800) always scroll
            // vertically; other screens scroll vertically only when GameSettings.UseVerticalMenu
            // is set.
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if (GameSettings.UseVerticalMenu)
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

            if (GameSettings.Global.IsPhone)
            {
                // Spacing is 60 times MenuScale on every device, so a MenuScale of 1.5 gives 90.
                spacing = 60f * GameSettings.Global.MenuScale;
            }
            else
            {
                spacing = 60f * GameSettings.Global.MenuScale;
            }
        }
        protected override void OnCancel()
        {
            base.OnCancel();

            ExitScreen();
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            // Profile info is shown only while this screen is neither unfocused nor covered by
            // another screen.
            if (!otherScreenHasFocus && !coveredByOtherScreen)
            {
                ScreenManager.DisplayProfileInfo();
            }
        }
    }
}
