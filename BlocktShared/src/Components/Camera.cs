/*
 * Provides a follow camera whose target, rotation and offset each ease toward a goal. Callers set
 * Destination, Rotate by quarter turns, change the offset with LookUp or LookNormal, or Pan
 * freely. Update moves Target, the Y rotation angle and the offset part of the way to their goals
 * each call. UpdateView then rebuilds Position and the view matrix from them. The projection is
 * built in the constructor and again on each Pan. The view type is read from the static
 * GameOptions.currentView at each call.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlocktShared.Data;

namespace BlocktShared.Components
{
    public class Camera : GameComponent
    {
        #region Fields

        // Camera matrices
        public Matrix view { get; protected set; }
        public Matrix projection { get ;protected set; }

        // Values for calculating the camera matrices
        private float aspectRatio;

        // Camera positions
        public Vector3 Position;
        public Vector3 Target;

        /// <summary>
        /// Update eases Target toward this value only while Free is false.
        /// </summary>
        private Vector3 destination;

        /// <summary>
        /// Pan sets this to true, which stops the destination following in Update. In this class
        /// only the constructor sets it false.
        /// </summary>
        public bool Free;

        /// <summary>
        /// Unrotated offset from Target to Position. It eases toward translationGoal, and the
        /// rotation angle in radians about Y eases toward hRotationTarget.
        /// </summary>
        private Vector3 translation;
        private Vector3 translationGoal;
        private float hRotationAngle;
        private float hRotationTarget;
        #endregion

        #region Properties
        public Vector3 Destination
        {
            get
            {
                return destination;
            }
            set
            {
                destination = value;
            }
        }
        #endregion

        #region Constructors

        public Camera(Game game, Vector3 target, float aspectRatio)
            : base(game)
        {
            if (GameOptions.currentView == GameOptions.ViewType.isometric)
            {
                translationGoal = new Vector3(-6f, 12f, -6f);
            }
            else
            {
                translationGoal = new Vector3(-8.5f, 12f, 0f);
            }
            // The camera starts at the offset chosen above, away from the target.
            translation = translationGoal;
            this.aspectRatio = aspectRatio;
            Position = target + translation;
            Target = target;
            this.destination = target;
            hRotationAngle = 0f;
            hRotationTarget = 0f;
            Free = false;
            this.CalculateMatrices();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Each call moves the target by a quarter turn and keeps it in [0, 2π). Wrapping shifts
        /// the current angle by the same amount, so the remaining gap is kept and the camera does
        /// not spin a full turn. Example: target 3π/2 plus π/2 gives 2π, which wraps to 0, and the
        /// angle 3π/2 becomes -π/2, still a quarter turn behind.
        /// </summary>
        public void Rotate(bool clockwise)
        {
            // Track the desired rotation
            if (clockwise) { hRotationTarget += MathHelper.PiOver2; }
            else { hRotationTarget -= MathHelper.PiOver2; }
            if (hRotationTarget >= MathHelper.TwoPi)
            {
                hRotationTarget -= MathHelper.TwoPi;
                hRotationAngle -= MathHelper.TwoPi;
            }
            if (hRotationTarget < 0)
            {
                hRotationTarget += MathHelper.TwoPi;
                hRotationAngle += MathHelper.TwoPi;
            }
        }

        /// <summary>
        /// Because Rotate keeps the target in [0, 2π) in quarter-turn steps, this yields 0 to 3.
        /// </summary>
        public int RotationCount
        {
            get
            {
                return (int)Math.Round(hRotationTarget / MathHelper.PiOver2);
            }
        }

        /// <summary>
        /// Only the target is reset, not the angle. From 3π/2 the camera therefore eases back
        /// through three quarter turns.
        /// </summary>
        public void RotateDefault()
        {
            hRotationTarget = 0;
        }

        // Tilts the camera between the normal view (0) and looking from below (1). +Y points down
        // in this world, so an offset of -12 in Y is above the blocks on screen.
        public void LookUp(float lookAmount)
        {
            if (GameOptions.currentView == GameOptions.ViewType.isometric)
            {
                // An amount of 0 gives Y = -12 and 1 gives Y = 12. The constructor's start offset
                // equals LookUp(1). Vector3.Lerp does not clamp, so amounts outside [0, 1]
                // extrapolate.
                translationGoal = Vector3.Lerp(new Vector3(-6f, -12f, -6f), new Vector3(-6f, 12f, -6f), lookAmount);
            }
            else
            {
                translationGoal = Vector3.Lerp(new Vector3(-8.5f, -12f, 0f), new Vector3(-8.5f, 12f, 0f), lookAmount);
            }
        }
        public void LookNormal()
        {
            if (GameOptions.currentView == GameOptions.ViewType.isometric)
            {
                // Same as LookUp(0), the camera placed below the target in Y, above the blocks on
                // screen.
                translationGoal = new Vector3(-6f, -12f, -6f);
            }
            else
            {
                translationGoal = new Vector3(-8.5f, -12f, 0f);
            }
        }

        /// <summary>
        /// Update the camera. 
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Marks whether any of the three eased values moved, so the view is rebuilt only when
            // needed.
            bool hasChanged = false;
            if (!Free && Target != destination)
            {
                hasChanged = true;
                if ((Target - Destination).Length() < 0.01f)
                {
                    Target = destination;
                    Position = Target + translation;
                }
                else
                {
                    // Moves 1.5% of the remaining distance per update. Example: 10 units away
                    // becomes 9.85 after one update. It snaps exactly once closer than 0.01, so
                    // Target != destination eventually becomes false.
                    Target = Vector3.Lerp(Target, destination, 0.015f);

                    Position = Target + translation;
                }

            }
            if (hRotationAngle != hRotationTarget)
            {
                hasChanged = true;
                // The angle closes 15% of the gap per update and snaps to the target once within
                // 0.01 radians.
                if (Math.Abs(hRotationAngle - hRotationTarget) < 0.01f)
                {
                    hRotationAngle = hRotationTarget;
                }
                else hRotationAngle += (hRotationTarget - hRotationAngle) * 0.15f;

            }
            if (translation != translationGoal)
            {
                hasChanged = true;
                // The offset closes 20% of the gap per update and snaps once within 0.1.
                if ((translation-translationGoal).Length() < 0.1f)
                {
                    translation = translationGoal;
                }
                else translation = Vector3.Lerp(translation, translationGoal, 0.2f);
            }

            // UpdateView replaces the Position set above with one that includes the rotation.
            if (hasChanged) UpdateView();

            base.Update(gameTime);
        }

        private void UpdateView()
        {
            // Rotates the offset about Y by the current angle and adds it to Target.
            Position = Target + Vector3.Transform(translation, Matrix.CreateRotationY(hRotationAngle));


            // The up vector passed to CreateLookAt is (d × (d × Up)), with d from Position to
            // Target. This is perpendicular to d and points opposite the part of world Up that is
            // perpendicular to d. The offset always has a nonzero horizontal part, so d is never
            // parallel to Up and the cross products never vanish.
            Vector3 uncorrectedUp = Vector3.Cross(Target - Position, Vector3.Up);
            Vector3 direction = Vector3.Cross(Target - Position, uncorrectedUp);

            view = Matrix.CreateLookAt(Position, Target, direction);
        }

        /// <summary>
        /// Sets the view and projection matrices for the camera
        /// </summary>
        private void CalculateMatrices()
        {
            UpdateView();
            // A 45° field of view with near plane 1 and far plane 100, using the aspect ratio
            // fixed at construction.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.PiOver4, aspectRatio, 1, 100);
        }
        /// <summary>
        /// Moves target and camera together and stops destination following. Input X and Y become
        /// world X and Z, rotated about Y by the current angle plus π/4 in isometric view or π/2
        /// otherwise.
        /// </summary>
        public void Pan(Vector2 movement)
        {
            Free = true;
            float newRotation = hRotationAngle;
            if (GameOptions.currentView == GameOptions.ViewType.isometric)
                newRotation += MathHelper.PiOver4;
            else newRotation += MathHelper.PiOver2;

            Vector3 toBeAdded = Vector3.Transform(new Vector3(movement.X, 0, movement.Y), Matrix.CreateRotationY(newRotation));
            // CalculateMatrices then recomputes Position from Target, so the two stay at the same
            // rotated offset.
            Target += toBeAdded;
            Position += toBeAdded;
            CalculateMatrices();
        }
        #endregion
    }
}
