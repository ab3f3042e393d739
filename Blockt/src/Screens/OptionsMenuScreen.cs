/*
 * Builds the options menu on top of the static GameOptions settings. The constructor creates five
 * entries with empty text and has SetMenuEntryText fill them from GameOptions; it must run only
 * after every entry field exists, because it writes to all of them. Each Increment or Decrement
 * handler changes one GameOptions value and then calls SetMenuEntryText again, so the labels
 * always show the current state. Music changes are pushed to the MusicManager, view changes reset
 * the Camera, and leaving through back saves through the SaveManager. All three are fetched from
 * the game's service container.
 */
using System;
using Microsoft.Xna.Framework;
using Blockt;
using BlocktShared.Components;
using BlocktShared.Data;
using Microsoft.Xna.Framework.Content;

namespace Blockt.Screens
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    class OptionsMenuScreen : MenuScreen
    {
        #region Fields

        MenuEntry soundMenuEntry;
        MenuEntry musicMenuEntry;
        MenuEntry alignmentMenuEntry;
        MenuEntry directionMenuEntry;
        MenuEntry tutorialMenuEntry;

        #endregion

        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsMenuScreen()
            : base("Options")
        {
            // Create our menu entries.
            soundMenuEntry = new MenuEntry(string.Empty);
            musicMenuEntry = new MenuEntry(string.Empty);
            alignmentMenuEntry = new MenuEntry(string.Empty);
            directionMenuEntry = new MenuEntry(string.Empty);
            tutorialMenuEntry = new MenuEntry(string.Empty);

            SetMenuEntryText();

            // The back entry only gets an Increment handler. A decrement on it finds no subscriber
            // and does nothing.
            MenuEntry back = new MenuEntry("back");

            // Hook up menu event handlers.
            soundMenuEntry.Increment += SoundUp;
            soundMenuEntry.Decrement += SoundDown;
            musicMenuEntry.Increment += MusicUp;
            musicMenuEntry.Decrement += MusicDown;

            directionMenuEntry.Increment += DirectionUp;
            directionMenuEntry.Decrement += DirectionDown;

            // Increment and Decrement share one handler here and on the tutorial entry, because
            // both settings have exactly two states and either direction just flips them.
            alignmentMenuEntry.Increment += AlignmentChange;
            alignmentMenuEntry.Decrement += AlignmentChange;
            tutorialMenuEntry.Increment += TutorialChange;
            tutorialMenuEntry.Decrement += TutorialChange;
            back.Increment += OptionsBack;

            // Add entries to the menu.
            MenuEntries.Add(soundMenuEntry);
            MenuEntries.Add(musicMenuEntry);
            MenuEntries.Add(alignmentMenuEntry);
            MenuEntries.Add(directionMenuEntry);
            MenuEntries.Add(tutorialMenuEntry);
            MenuEntries.Add(back);
        }

        public override void LoadContent()
        {

        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        void SetMenuEntryText()
        {
            // The direction entry is greyed out in aligned view. This flag only changes how
            // the entry is drawn.
            if (GameOptions.currentView == GameOptions.ViewType.aligned)
            {
                directionMenuEntry.IsDisabled = true;
            }
            else
                directionMenuEntry.IsDisabled = false;

            // Volume is stored as 0 to 1 and shown as a rounded percentage. For example, 0.35
            // shows as "35%".
            soundMenuEntry.Text = "sound volume: " + Math.Round(GameOptions.soundVolume * 100) + "%";
            musicMenuEntry.Text = "music volume: " + Math.Round(GameOptions.musicVolume * 100) + "%";

            alignmentMenuEntry.Text = "camera view type: " + GameOptions.currentView;

            directionMenuEntry.Text = "movement type: ";
            if (GameOptions.currentDirection == GameOptions.MovementType.CardinalA)
                directionMenuEntry.Text += "block-aligned (a)";
            if (GameOptions.currentDirection == GameOptions.MovementType.CardinalB)
                directionMenuEntry.Text += "block-aligned (b)";
            if (GameOptions.currentDirection == GameOptions.MovementType.Ordinal)
                directionMenuEntry.Text += "view-aligned";

            

            tutorialMenuEntry.Text = "popup help screens: " + (GameOptions.tutorials ? "on" : "off");
        }

        void SoundUp(object sender, PlayerIndexEventArgs e)
        {
            // Steps are 0.05. From 0.35 the sum is rounded to two places, giving 0.4 (40%). From
            // 1.0 the sum of 1.05 is clamped back to 1.
            GameOptions.soundVolume += 0.05f;

            if (GameOptions.soundVolume > 1)
                GameOptions.soundVolume = 1;
            else
                GameOptions.soundVolume = (float)Math.Round(GameOptions.soundVolume, 2);

            SetMenuEntryText();
        }
        void MusicUp(object sender, PlayerIndexEventArgs e)
        {
            // Unlike SoundUp, the rounding below runs even after clamping. Rounding 1 leaves it at
            // 1.
            GameOptions.musicVolume += 0.05f;

            if (GameOptions.musicVolume > 1)
                GameOptions.musicVolume = 1;

            GameOptions.musicVolume = (float)Math.Round(GameOptions.musicVolume, 2);

            // Music volume only takes effect once the MusicManager is told to re-read it. Sound
            // volume gets no such call here and is only stored in GameOptions.
            MusicManager mm = (MusicManager)ScreenManager.Game.Services.GetService(typeof(MusicManager));
            mm.UpdateVolume();

            SetMenuEntryText();
        }
        void SoundDown(object sender, PlayerIndexEventArgs e)
        {
            GameOptions.soundVolume -= 0.05f;

            if (GameOptions.soundVolume < 0)
                GameOptions.soundVolume = 0;
            else
                GameOptions.soundVolume = (float)Math.Round(GameOptions.soundVolume, 2);

            SetMenuEntryText();

        }
        void MusicDown(object sender, PlayerIndexEventArgs e)
        {
            // Mirrors MusicUp. For example, 0.05 minus 0.05 rounds to 0, and 0 minus 0.05 is
            // clamped to 0.
            GameOptions.musicVolume -= 0.05f;

            if (GameOptions.musicVolume < 0)
                GameOptions.musicVolume = 0;
            else
                GameOptions.musicVolume = (float)Math.Round(GameOptions.musicVolume, 2);

            MusicManager mm = (MusicManager)ScreenManager.Game.Services.GetService(typeof(MusicManager));
            mm.UpdateVolume();

            SetMenuEntryText();

        }

        void DirectionUp(object sender, PlayerIndexEventArgs e)
        {
            // Cycling works by enum arithmetic. It relies on CardinalA being the lowest value,
            // Ordinal the highest and the values between them being contiguous, and it wraps at
            // either end.
            GameOptions.currentDirection += 1;

            if (GameOptions.currentDirection > GameOptions.MovementType.Ordinal)
                GameOptions.currentDirection = GameOptions.MovementType.CardinalA;

            SetMenuEntryText();
        }

        void DirectionDown(object sender, PlayerIndexEventArgs e)
        {
            // Stepping below CardinalA wraps to Ordinal, the reverse of DirectionUp.
            GameOptions.currentDirection -= 1;

            if (GameOptions.currentDirection < GameOptions.MovementType.CardinalA)
                GameOptions.currentDirection = GameOptions.MovementType.Ordinal;

            SetMenuEntryText();
        }

        void AlignmentChange(object sender, PlayerIndexEventArgs e)
        {
            if (GameOptions.currentView == GameOptions.ViewType.isometric)
                GameOptions.currentView = GameOptions.ViewType.aligned;
            else
                GameOptions.currentView = GameOptions.ViewType.isometric;

            // The camera is reset after the view type flips so it matches the new view.
            // SetMenuEntryText then updates the label and whether the movement entry is greyed
            // out.
            Camera camera = (Camera)ScreenManager.Game.Services.GetService(typeof(Camera));
            camera.LookNormal();

            SetMenuEntryText();
        }
        void TutorialChange(object sender, PlayerIndexEventArgs e)
        {
            GameOptions.tutorials = !GameOptions.tutorials;

            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the Back menu entry is selected.
        /// </summary>
        void OptionsBack(object sender, PlayerIndexEventArgs e)
        {
            // Saving runs before OnCancel, so the changed options are written out before this
            // screen starts to exit.
            SaveManager sm = (SaveManager)ScreenManager.Game.Services.GetService(typeof(SaveManager));
            sm.TrySave();

            OnCancel(sender, e);
        }

        #endregion
    }
}
