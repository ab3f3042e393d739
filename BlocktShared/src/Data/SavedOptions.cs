/*
 * Captures the static GameOptions settings into instance fields at construction: movement
 * direction, view type, sound and music volume, the tutorial flag and completed levels. Later
 * changes to GameOptions do not update the value fields already captured.
 */
using Ralredex.Collections;

namespace BlocktShared.Data
{
    public class SavedOptions
    {
        public GameOptions.MovementType currentDirection;
        public GameOptions.ViewType currentView;
        public float soundVolume;
        public float musicVolume;
        public bool tutorials;
        public SerializableDictionary<int, CompletedLevel> completedLevels;

        public SavedOptions()
        {
            this.currentDirection = GameOptions.currentDirection;
            this.currentView = GameOptions.currentView;
            this.soundVolume = GameOptions.soundVolume;
            this.musicVolume = GameOptions.musicVolume;
            this.tutorials = GameOptions.tutorials;
            this.completedLevels = GameOptions.completedLevels;
        }
    }
}
