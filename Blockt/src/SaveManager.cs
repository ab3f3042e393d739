/*
 * Carries out save and load requests over many Update calls. TrySave and TryLoad only set flags;
 * Update then makes sure the active screen's controlling player is signed in, gets a storage
 * device from the selector, opens a container asynchronously and then either starts a worker
 * thread running DoSave or reads the file inline into GameOptions. The static saveInProgress flag,
 * cleared by that thread, holds back all of Update's work until the save's container is disposed.
 * Message boxes let the player turn saving off or retry sign-in or device selection.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using BlocktShared.Data;
using Blockt.Screens;

namespace Blockt
{
    class SaveManager : GameComponent
    {
        private const string filename = "savedata.sav";

        /// <summary>
        /// Chosen through the selector and kept across requests until it reports itself
        /// disconnected.
        /// </summary>
        private StorageDevice device;
        /// <summary>
        /// Pending selector operation; null when none is running, and Update polls IsCompleted on
        /// it once per call.
        /// </summary>
        private IAsyncResult deviceResult;
        /// <summary>
        /// Pending container open; null when none is running, and cleared after each finished save
        /// or load so the next request opens a new container.
        /// </summary>
        private IAsyncResult containerResult;
        private ScreenManager screenManager;
        /// <summary>
        /// Set once the sign-in guide has been shown, so a player still signed out after it closes
        /// gets a message box instead of the guide again.
        /// </summary>
        private bool signinAttempted;
        /// <summary>
        /// Repeated TrySave calls before the work runs collapse into one save.
        /// </summary>
        private bool saveNeeded;
        /// <summary>
        /// Static, so every SaveManager and the save thread share one flag; the constructor resets
        /// it to false.
        /// </summary>
        private static bool saveInProgress;
        private bool loadNeeded;

        private bool savingEnabled;
        /// <summary>
        /// When false, TrySave and TryLoad ignore new requests and Update does nothing, but flags
        /// set earlier stay set, so a request made before saving was switched off still runs once
        /// EnableSaving turns it back on.
        /// </summary>
        public bool SavingEnabled
        {
            get { return savingEnabled; }
            protected set { savingEnabled = value; }
        }

        public SaveManager(Game game, ScreenManager sm)
            : base(game)
        {
            screenManager = sm;
            signinAttempted = false;
            SavingEnabled = true;
            saveNeeded = false;
            saveInProgress = false;
            loadNeeded = false;
        }

        /// <summary>
        /// Only queues the save; the write happens in a later Update once a signed-in player, a
        /// device and an open container are all available.
        /// </summary>
        public void TrySave()
        {
            if (!SavingEnabled) return;

            saveNeeded = true;
        }

        /// <summary>
        /// Runs on the worker thread and owns the container. It disposes the container and only
        /// then clears saveInProgress, so Update cannot open another container while this one is
        /// still open. A save that throws is dropped, but still closes the file and the container.
        /// </summary>
        public void DoSave(StorageContainer container)
        {
            Stream stream = null;
            try
            {
                //save the stuff.
                if (container.FileExists(filename)) container.DeleteFile(filename);
                stream = container.CreateFile(filename);

                XmlSerializer serializer = new XmlSerializer(typeof(SavedOptions));
                SavedOptions savedOptions = new SavedOptions();
                serializer.Serialize(stream, savedOptions);
            }
            catch { }
            finally
            {
                if (stream != null) stream.Close();

                container.Dispose();

                saveInProgress = false;
            }
        }

        /// <summary>
        /// Queues a load; when both flags are set the save runs first and the load waits for a
        /// later container, after the save thread has finished.
        /// </summary>
        public void TryLoad()
        {
            if (!SavingEnabled) return;

            loadNeeded = true;
        }

        /// <summary>
        /// Starting with no device, a request needs at least four calls: one begins the selector, a
        /// later one ends it and stores the device, the next begins the container open, and a later
        /// one ends the open and does the save or load.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (SavingEnabled && !saveInProgress)
            {
                PlayerIndex playerIndex;

                // Nothing happens until the active screen has a controlling player; requests stay
                // queued meanwhile, and the sign-in check below runs whether or not any request is
                // pending.
                if (screenManager.ActiveScreen != null && screenManager.ActiveScreen.ControllingPlayer.HasValue)
                {
                    playerIndex = screenManager.ActiveScreen.ControllingPlayer.Value;

                    if (Gamer.SignedInGamers[playerIndex] == null)
                    {
                        //The player is not signed in. Try to sign them in.
                        if (!Guide.IsVisible)
                        {
                            if (!signinAttempted)
                            {
                                try
                                {
                                    Guide.ShowSignIn(1, false);
                                    signinAttempted = true;
                                }
                                catch { }
                            }
                            else
                            {
                                MessageBoxScreen mbsNotSignedIn = new MessageBoxScreen("You are not signed in.  Signing in is required for save functionality.", "continue without saving", "sign in again");
                                // Switched off while the box is shown so Update stops here until
                                // the player chooses; continue without saving (Accepted) keeps it
                                // off, and sign in again (Cancelled) re-enables it and clears
                                // signinAttempted so the guide opens again.
                                SavingEnabled = false;
                                mbsNotSignedIn.Accepted += new EventHandler<PlayerIndexEventArgs>(DisableSaving);
                                mbsNotSignedIn.Cancelled += new EventHandler<PlayerIndexEventArgs>(EnableSaving);
                                screenManager.AddScreen(mbsNotSignedIn, playerIndex);
                            }
                        }
                    }
                    else
                    {
                        if (loadNeeded || saveNeeded)
                        {
                            if (device != null)
                            {
                                if (device.IsConnected)
                                {
                                    if (containerResult == null)
                                    {
                                        // Only begun here; a later call sees IsCompleted and
                                        // finishes the open.
                                        containerResult =
                                            device.BeginOpenContainer("Blockt", null, null);
                                    }
                                    else
                                    {
                                        if (containerResult.IsCompleted)
                                        {
                                            StorageContainer container =
                                                device.EndOpenContainer(containerResult);

                                            //close the wait handle
                                            containerResult.AsyncWaitHandle.Close();
                                            try
                                            {
                                                //**************SAVE IF FLAG SAYS TO*********************
                                                if (saveNeeded)
                                                {
                                                    // Set before the thread starts so the next Update
                                                    // skips its work even if the thread has not run yet.
                                                    saveInProgress = true;

                                                    // The lambda captures this call's container, which
                                                    // the thread then owns and disposes.
                                                    Thread saveThread = new Thread(() => DoSave(container));
                                                    saveThread.Start();
                                                    
                                                    // A TrySave made while this save runs sets the flag
                                                    // again and is served with a new container after the
                                                    // thread finishes.
                                                    saveNeeded = false;
                                                    
                                                    //the save thread disposes of the container.  Cannot dispose it here!
                                                }
                                                //**************LOAD IF FLAG SAYS TO*********************                                     
                                                else if (loadNeeded)
                                                {
                                                    // With no file, GameOptions keeps its current values
                                                    // and the load simply ends.
                                                    if (container.FileExists(filename))
                                                    {
                                                        Stream stream = container.OpenFile(filename, FileMode.Open);

                                                        XmlSerializer serializer =
                                                            new XmlSerializer(typeof(SavedOptions));

                                                        //grab the serialized data from the file.
                                                        try
                                                        {
                                                            // Each saved value replaces the matching GameOptions
                                                            // field, including the completed-levels dictionary
                                                            // that BlocktGame.Initialize sets up empty.
                                                            SavedOptions savedOptions =
                                                                (SavedOptions)serializer.Deserialize(stream);

                                                            //Load the actual data from the serialized settings
                                                            GameOptions.currentDirection = savedOptions.currentDirection;
                                                            GameOptions.currentView = savedOptions.currentView;
                                                            GameOptions.completedLevels = savedOptions.completedLevels;
                                                            GameOptions.musicVolume = savedOptions.musicVolume;
                                                            GameOptions.soundVolume = savedOptions.soundVolume;
                                                            GameOptions.tutorials = savedOptions.tutorials;

                                                            // The MusicManager service registered in the
                                                            // BlocktGame constructor; UpdateVolume is called
                                                            // after the volume fields have been replaced.
                                                            MusicManager mm = (MusicManager)Game.Services.GetService(typeof(MusicManager));
                                                            mm.UpdateVolume();

                                                            //close the file handle.
                                                            stream.Close();
                                                        }
                                                        catch
                                                        {
                                                            // A file that cannot be read as SavedOptions is
                                                            // deleted, so later loads find no file and keep the
                                                            // current options.
                                                            stream.Close();
                                                            container.DeleteFile(filename);
                                                        }
                                                    }

                                                    //loading is done.  Release the container so another read/write can go through.
                                                    container.Dispose();

                                                    loadNeeded = false;
                                                }

                                                containerResult = null;
                                            }
                                            catch
                                            {
                                                // A load whose open or check throws is dropped. The
                                                // container is released and the next request opens a
                                                // fresh one.
                                                container.Dispose();
                                                loadNeeded = false;
                                                containerResult = null;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // A disconnected device is dropped, with any container open
                                    // begun on it. The selector below then starts in this same
                                    // Update call.
                                    device = null;
                                    containerResult = null;
                                }
                            }

                            if (device == null)
                            {
                                if (deviceResult == null)
                                {
                                    // The selector is only begun while no guide UI is showing; if
                                    // it throws, deviceResult stays null and a later call tries
                                    // again.
                                    if (!Guide.IsVisible)
                                    {
                                        try
                                        {
                                            deviceResult =
                                                StorageDevice.BeginShowSelector(
                                                playerIndex, null, null);
                                        }
                                        catch { }
                                    }
                                }
                                else
                                {
                                    if (deviceResult.IsCompleted)
                                    {
                                        device = StorageDevice.EndShowSelector(deviceResult);
                                        deviceResult = null;
                                        // A null device blocks saving behind a message box:
                                        // continue without saving keeps it off, while select a
                                        // storage device re-enables it and, with device still
                                        // null, the selector starts again on the next call.
                                        if (device == null)
                                        {
                                            //No storage device was found.  inform the user.
                                            MessageBoxScreen mbsNoDevice = new MessageBoxScreen("No storage device is selected, or your storage device was removed!", "continue without saving", "select a storage device.");
                                            SavingEnabled = false;
                                            mbsNoDevice.Accepted += new EventHandler<PlayerIndexEventArgs>(DisableSaving);
                                            mbsNoDevice.Cancelled += new EventHandler<PlayerIndexEventArgs>(EnableSaving);
                                            screenManager.AddScreen(mbsNoDevice, playerIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Accepted handler for both message boxes; in this class only EnableSaving or the
        /// constructor turn saving back on.
        /// </summary>
        private void DisableSaving(object sender, PlayerIndexEventArgs e)
        {
            SavingEnabled = false;
        }

        /// <summary>
        /// Cancelled handler for both boxes; clearing signinAttempted means a player still signed
        /// out gets the sign-in guide again rather than the message box.
        /// </summary>
        private void EnableSaving(object sender, PlayerIndexEventArgs e)
        {
            signinAttempted = false;
            SavingEnabled = true;
        }
    }
}
