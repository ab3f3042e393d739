/*
 * Lists 75 numbered levels in a scrolling menu and shows, beside it, a screenshot and the record
 * of the highlighted level. Each entry stores its 1-based level number in EntryValue; choosing an
 * entry passes that number to a new GameplayScreen through the loading screen. An entry is
 * disabled unless the previous level number is a key in GameOptions.completedLevels, and in trial
 * mode the entries past the first fifteen are disabled as well. UpdateMenuEntryLocations scrolls
 * the list from the selected index, and Draw uses the same index to pick the screenshot and the
 * text below it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Blockt.Screens
{
    class LevelSelectScreen : MenuScreen
    {
        private MenuEntry[] levelMenuEntries;

        public LevelSelectScreen()
            : base("Level Select")
        {
            // Fixed count of 75 levels; array index i holds level i + 1.
            this.levelMenuEntries = new MenuEntry[75];
            for (int i = 0; i < levelMenuEntries.Count(); i++)
            {
                this.levelMenuEntries[i] = new MenuEntry("Level " + (i + 1));
                this.levelMenuEntries[i].Increment += new EventHandler<PlayerIndexEventArgs>(SelectLevel);
                this.levelMenuEntries[i].EntryValue = i + 1;
                // Level 1 (index 0) is never locked by progress; any later level needs its
                // predecessor's number, which equals i, as a completion key.
                if (i > 0)
                {
                    if (!BlocktShared.Data.GameOptions.completedLevels.ContainsKey(i))
                    {
                        this.levelMenuEntries[i].IsDisabled = true;
                    }
                }
                // Index 15 and above are levels 16 and up, which trial mode locks regardless of
                // progress.
                if (i >= 15)
                {
                    if (Guide.IsTrialMode)
                        this.levelMenuEntries[i].IsDisabled = true;
                }
                // The starting selection ends on the last index whose previous level is completed.
                // For example, if levels 1 to 3 are completed, keys 1, 2 and 3 exist, so selection
                // stops at index 3 (Level 4).
                if (i > 0)
                {
                    if (BlocktShared.Data.GameOptions.completedLevels.ContainsKey(i))
                    {
                        selectedEntry = i;
                    }
                }
                MenuEntries.Add(levelMenuEntries[i]);
            }
        }

        #region Virtual Properties
        public override void LoadContent()
        {
            base.LoadContent();
        }
        #endregion

        /// <summary>
        /// The sender is the MenuEntry that raised Increment, and its EntryValue is the 1-based
        /// level number that is passed to the gameplay screen.
        /// </summary>
        public void SelectLevel(object sender, PlayerIndexEventArgs e)
        {
            MenuEntry entry = (MenuEntry)sender;
            LoadingScreen.Load(this.ScreenManager, false, ControllingPlayer,
                new GameScreen[] { new GameplayScreen(this.ScreenManager, entry.EntryValue)});
        }
        protected override void UpdateMenuEntryLocations()
	    {
		    // Make the menu slide into place during transitions, using a
		    // power curve to make things look more interesting (this makes
		    // the movement slow down as it nears the end).
		    float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // On-screen anchor of the list's seventh row.
            Vector2 position = new Vector2(290, 355);

            // Beyond index 6, the list shifts up one entry height per step, using the first
            // entry's height for all rows, so the selected entry stays in the seventh row. For
            // example, with index 10 and 40-pixel entries, y starts at 355 - 160 = 195, and entry
            // 10 lands at 195 + 400 = 595 = 355 + 6 × 40.
            if (selectedEntry > 6)
            {
                position.Y = position.Y - (selectedEntry - 6) * menuEntries[0].GetHeight(this);
            }
		    // update each menu entry's location in turn
		    for (int i = 0; i < menuEntries.Count; i++)
		    {
			    MenuEntry menuEntry = menuEntries[i];
                // position.X is changed inside the loop, so the offset accumulates: each later
                // entry is pushed a further 256 × offset to the left while transitioning on, or
                // 512 × offset to the right otherwise.
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;
			    // interpolate the position of each menu entry onto its final
			    // approach.
			    menuEntry.Position = Vector2.Lerp(menuEntry.Position, position, 0.2f);

			    // move down for the next entry the size of this entry
			    position.Y += menuEntry.GetHeight(this);
		    }
	    }
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch sb = this.ScreenManager.SpriteBatch;
            SpriteFont font = this.ScreenManager.BaseFont;
            SpriteFont titleFont = this.ScreenManager.SelectedFont;

            // Same squared curve as the menu, used here to slide the screenshot panel up to 600
            // pixels right during transitions.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            sb.Begin();
            // The black box is 2 pixels larger on each side than the 500 by 335 screenshot, which
            // leaves a border.
            sb.Draw(ScreenManager.BlankTexture, new Rectangle(688 + (int)(transitionOffset * 600), 158, 504, 339), Color.Black);
            
            // EntryValue is 1-based, so subtracting 1 gives the index into LevelScreenshots.
            if (AssetManager.LevelScreenshots[(menuEntries[selectedEntry].EntryValue) - 1] != null)
                sb.Draw(AssetManager.LevelScreenshots[(menuEntries[selectedEntry].EntryValue) - 1], new Rectangle(690 + (int)(transitionOffset * 600), 160, 500, 335), Color.White * TransitionAlpha);
            
            // level details background box
            sb.Draw(ScreenManager.BlankTexture, new Rectangle(688 + (int)(transitionOffset * 600), 497, 504, (int)(103 * (1 - TransitionPosition))), Color.Black * .4f);
            
            // details about the level selected
            if (menuEntries[selectedEntry].IsDisabled)
            {
                // The trial message takes precedence for levels 16 and up. Otherwise selectedEntry
                // equals the previous level number; for example, index 4 (Level 5) reads "after
                // completing level 4".
                if (selectedEntry >= 15 && Guide.IsTrialMode)
                {
                    sb.DrawString(titleFont, "Purchase the full version", new Vector2(745, 520), Color.White * TransitionAlpha,
                        0f, Vector2.Zero, ScreenManager.SelectedScale, SpriteEffects.None, 0);
                    sb.DrawString(titleFont, "to unlock levels above 15.", new Vector2(750, 550), Color.White * TransitionAlpha,
                        0f, Vector2.Zero, ScreenManager.SelectedScale, SpriteEffects.None, 0);
                }
                else
                {
                    sb.DrawString(titleFont, "This level will be unlocked", new Vector2(745, 520), Color.White * TransitionAlpha,
                        0f, Vector2.Zero, ScreenManager.SelectedScale, SpriteEffects.None, 0);
                    sb.DrawString(titleFont, "after completing level " + selectedEntry + ".", new Vector2(750, 550), Color.White * TransitionAlpha,
                        0f, Vector2.Zero, ScreenManager.SelectedScale, SpriteEffects.None, 0);
                }
            }
            else if (BlocktShared.Data.GameOptions.completedLevels.ContainsKey(menuEntries[selectedEntry].EntryValue))
            {
                // Records are keyed by the 1-based level number, the same key used for unlocking.
                BlocktShared.Data.CompletedLevel currentSelectedLevel = BlocktShared.Data.GameOptions.completedLevels[menuEntries[selectedEntry].EntryValue];
                sb.DrawString(titleFont, "completed in " + BlocktHelper.FormatTime(currentSelectedLevel.Elapsed), new Vector2(720, 510), Color.White * TransitionAlpha,
                    0f, Vector2.Zero, ScreenManager.SelectedScale, SpriteEffects.None, 0);
                sb.DrawString(font, currentSelectedLevel.Moves + " moves", new Vector2(730, 536), Color.White * TransitionAlpha,
                    0f, Vector2.Zero, ScreenManager.BaseScale, SpriteEffects.None, 0);
                sb.DrawString(font, currentSelectedLevel.Falls + " falls", new Vector2(730, 562), Color.White * TransitionAlpha,
                    0f, Vector2.Zero, ScreenManager.BaseScale, SpriteEffects.None, 0);
            }
            else
            {
                sb.DrawString(titleFont, "Not yet completed.", new Vector2(750, 535), Color.White * TransitionAlpha,
                    0f, Vector2.Zero, ScreenManager.SelectedScale, SpriteEffects.None, 0);
            }

            sb.End();
        }
    }
}
