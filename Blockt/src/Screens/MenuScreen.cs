using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using BlocktShared.Data;
namespace Blockt.Screens
{
    //This is a menu screen used in a variety of places throughout the game.
    abstract class MenuScreen : GameScreen
    {
        /// <summary>
        /// None means no held direction, so Update does not repeat.
        /// </summary>
        private enum ScrollDirection { Up, Down, None }
        private SoundEffect menuNav;
        private SoundEffect menuSelect;
        private ScrollDirection scrollDirection;
        /// <summary>
        /// Both are in total game milliseconds; 0 means the current scroll has not started.
        /// </summary>
        private double scrollStarted, lastScroll;

        /// <summary>
        /// The list of menuEntries that this menu contains.
        /// </summary>
        protected IList<MenuEntry> MenuEntries
        {
            get { return menuEntries; }
        }

        protected List<MenuEntry> menuEntries = new List<MenuEntry>();
        /// <summary>
        /// HandleInput indexes menuEntries with this value, so the list must be non-empty before
        /// the first input arrives.
        /// </summary>
        protected int selectedEntry = 0;
        string menuTitle;

        public MenuScreen(string menuTitle)
        {
            this.menuTitle = menuTitle;

            scrollDirection = ScrollDirection.None;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            // AssetManager must have loaded the sounds before any menu is constructed.
            menuNav = AssetManager.MenuNav;
            menuSelect = AssetManager.MenuSelect;
        }

        //This simply handles the input for the selectable sections of the menu.
        public override void HandleInput(InputState input)
        {
            // Releasing both directions resets the repeat timing, so the next press moves at once.
            if (!input.IsMenuDown(ControllingPlayer) && !input.IsMenuUp(ControllingPlayer))
            {
                scrollDirection = ScrollDirection.None;

                scrollStarted = 0;
                lastScroll = 0;
            }
            else 
            {
                // The timers restart only on a change of direction; holding the same direction
                // keeps them so Update can speed up the repeat.
                if (input.IsMenuUp(ControllingPlayer) && !input.IsMenuDown(ControllingPlayer) && scrollDirection != ScrollDirection.Up)
                {
                    scrollDirection = ScrollDirection.Up;
                    scrollStarted = 0;
                    lastScroll = 0;
                }
                // Up is taken only without Down, so Down wins when both are held.
                if (input.IsMenuDown(ControllingPlayer) && scrollDirection != ScrollDirection.Down)
                {
                    scrollDirection = ScrollDirection.Down;
                    scrollStarted = 0;
                    lastScroll = 0;
                }
            }
            PlayerIndex playerIndex;

            // Disabled entries ignore increment and decrement, but cancel still works.
            if(!menuEntries[selectedEntry].IsDisabled)
            {
                if (input.IsMenuIncrement(ControllingPlayer, out playerIndex))
                {
                    OnSelectEntry(selectedEntry, playerIndex, true);
                }
                if (input.IsMenuDecrement(ControllingPlayer, out playerIndex))
                {
                    OnSelectEntry(selectedEntry, playerIndex, false);
                }
            }
            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancel(playerIndex);
            }
        }


        /// <summary>
        /// This function is called when the menuEntryCount is selected.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, PlayerIndex playerIndex, bool increment)
        {
            // Selecting stops the scroll; a direction still held is picked up again by the next
            // HandleInput.
            scrollDirection = ScrollDirection.None;

            scrollStarted = 0;
            lastScroll = 0;
            if (AssetManager.MenuSelect != null)
                AssetManager.MenuSelect.Play(GameOptions.soundVolume * .5f, 0, 0);
            if (increment)
                menuEntries[entryIndex].OnIncrementEntry(playerIndex);
            else
                menuEntries[entryIndex].OnDecrementEntry(playerIndex);
        }

        /// <summary>
        /// This function is called when the the menu is cancelled.
        /// </summary>
        protected virtual void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
        }


        /// <summary>
        /// Helper overload makes it easy to use OnCancel as a MenuEntry event handler.
        /// </summary>
        protected void OnCancel(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
        }


        //This updates the positions of all of the menu entries. It takes into account the slide in and out transitions,
        //and places the menu entries in the correct location.
        protected virtual void UpdateMenuEntryLocations()
        {
            // Make the menu slide into place during transitions, using a
            // power curve to make things look more interesting (this makes
            // the movement slow down as it nears the end).
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);

            // start at X = 290, Y = 355
            Vector2 position = new Vector2(290, 355);

            // update each menu entry's location in turn
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // position.X is carried from entry to entry, so entries stagger: at
                // TransitionPosition 0.5 each one sits 64 px further left than the one before
                // while sliding on.
                MenuEntry menuEntry = menuEntries[i];

                // Slide the menu in or out according to our transition status.
                if (ScreenState == ScreenState.TransitionOn)
                    position.X -= transitionOffset * 256;
                else
                    position.X += transitionOffset * 512;
                
                // set the entry's position
                menuEntry.Position = position;
                
                // move down for the next entry the size of this entry
                position.Y += menuEntry.GetHeight(this) + 7;
            }
        }


        //This function updates all of the menu entries, and updates the scroll if neccesary.
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // Only an active screen shows a selection.
                bool isSelected = IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, gameTime);
            }
            // While the system guide is open, held input does not scroll.
            if (Guide.IsVisible)
            {
                scrollDirection = ScrollDirection.None;
            }

            if (scrollDirection != ScrollDirection.None)
            {
                // lastScroll is 0, so the first step normally fires on this same frame.
                if (scrollStarted == 0)
                {
                    scrollStarted = gameTime.TotalGameTime.TotalMilliseconds;
                }
                double total = gameTime.TotalGameTime.TotalMilliseconds;
                // For the first 1.6 s the selection moves every 200 ms (about nine moves), then
                // every 80 ms (12.5 per second).
                int scrollMiliseconds = total - scrollStarted > 1600 ? 80 : 200;
                if (total - lastScroll > scrollMiliseconds)
                {
                    if (scrollDirection == ScrollDirection.Down)
                    {
                        selectedEntry++;
                        menuNav.Play(GameOptions.soundVolume * .5f, 0, 0);
                        
                        // Wraps from the last entry to the first.
                        if(!(selectedEntry < menuEntries.Count))
                            selectedEntry = 0;
                    }
                    else
                    {
                        selectedEntry--;
                        menuNav.Play(GameOptions.soundVolume * .5f, 0, 0);
                        // Wraps from the first entry to the last.
                        if (selectedEntry < 0)
                            selectedEntry = menuEntries.Count - 1;

                    }
                    lastScroll = total;
                    
                }
            }
        }


        //This function draws all of the various menu entries.
        public override void Draw(GameTime gameTime)
        {
            // Positions are recomputed every frame because they depend on TransitionPosition.
            UpdateMenuEntryLocations();

            GraphicsDevice device = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            
            // One batch covers the entries and the bars, so entries must draw into this open
            // batch.
            spriteBatch.Begin();

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, isSelected, gameTime);
            }

            float offset = (float)Math.Pow(TransitionPosition, 2);
            // 120 px when fully on (TransitionPosition 0), 90 at 0.5, and 0 when fully off; the
            // layout assumes a 1280x720 screen.
            int transitionHeight = (int)(120 * (1 - offset));
            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 0, 1280, transitionHeight), Color.Black * 0.4f);
            // The bottom bar keeps a height of 120, so only its top edge moves and the rest
            // extends past the bottom of the screen.
            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(0, 720 - transitionHeight, 1280, 120), Color.Black * 0.4f);
            spriteBatch.End();
        }
    }
}
