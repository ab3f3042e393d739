using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Graphics;
using BlocktShared;
using BlocktShared.Data;

namespace Blockt
{
    public class MusicManager : GameComponent
    {
        private int currentTrack;
        private int? nextTrack;
        private bool startedPlaying;
        private float fadeMultiplier;
        private float lastMultiplier;

        // Starts with the given track
        public MusicManager(Game game, int trackNum) : base(game)
        {
            currentTrack = trackNum;
            fadeMultiplier = 1;
            MediaPlayer.IsRepeating = true;
            startedPlaying = false;
        }

        // Starts with the first track
        public MusicManager(Game game) : this(game, 0) { }

        public void SetMusic(int trackNum)
        {
            if (currentTrack != trackNum) nextTrack = trackNum;
            // Asking for the track that plays cancels a pending change and its fade.
            else { nextTrack = null; fadeMultiplier = 1f; }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (!startedPlaying)
            {
                #if !CLICKTOPLAY
                if (AssetManager.Songs != null && AssetManager.Songs[currentTrack] != null)
                {
                    MediaPlayer.Play(AssetManager.Songs[currentTrack]);
                    startedPlaying = true;
                }
                #endif
            }
            else
            {
                // If we've selected a second track, then fade
                if (nextTrack != null)
                {
                    // Once the fade's done, set the new track
                    if (fadeMultiplier <= 0f)
                    {
                        fadeMultiplier = 0f;
                        currentTrack = (int)nextTrack;
                        nextTrack = null;
                        fadeMultiplier = 1f;
                        MediaPlayer.Play(AssetManager.Songs[currentTrack]);
                    }
                    else
                    {
                        // CHANGE THE SPEED OF THE FADE HERE
                        fadeMultiplier -= 0.005f;
                    }
                }

                // Update the volume... Smoothly
                if (fadeMultiplier != lastMultiplier) UpdateVolume();
                lastMultiplier = fadeMultiplier;
            }
        }

        public void UpdateVolume()
        {
            MediaPlayer.Volume = 0.7f * GameOptions.musicVolume * fadeMultiplier;
        }
    }
}
