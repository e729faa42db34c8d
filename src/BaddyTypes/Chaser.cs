/*
 * Enemy that steers straight at the player and fires a slightly scattered shot every half second.
 * Update adds thrust and fires before DoPhysics moves it. MakeMutation breeds a copy whose size,
 * health, aim and handling drift by random factors.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ld24.BaddyTypes
{
    class Chaser : Baddy
    {
        public float BulletDamage;
        public float Inaccuracy; //max drift of bullet angles
        public float InternalForce;
        public Chaser(AstronomicalAffray Game, Vector2 Pos, Vector2 Velo)
            : base(Game, Pos, Velo, 0.05f, 0.5f)
        {
            BulletDamage = 0.05f;
            Inaccuracy = 0.1f;
            InternalForce = 0.9f;
            AirResistanceFactor = 0.4f;
            CollideDamage = 0.2f;

            DefaultTexture = Game.Swirler;
        }

        public override void Update(float ElapsedTime)
        {
            base.Update(ElapsedTime);

            //physics is computed AFTER outside world forces are considered
            //we decide where we want to go, how we should fire, then apply everything;

            Vector2 TargetHeading = Game.PlayerShip.Pos - Pos;
            TargetHeading.Normalize();
            Velo += TargetHeading * InternalForce * ElapsedTime;

            //shooting too
            double TargetAngle = Math.Atan2(TargetHeading.Y, TargetHeading.X);
            // Jitter is uniform in radians, so an Inaccuracy of 0.1 scatters shots up to about 5.7
            // degrees either side.
            TargetAngle += Game.RNG.Float(-Inaccuracy, Inaccuracy);
            TargetHeading = new Vector2((float)Math.Cos(TargetAngle), (float)Math.Sin(TargetAngle));

            if (Game.InGameTime > LastFiredTime + 0.5f)
            {
                // Unit-speed shots that only hurt the player and have no expiry, so they last
                // until they leave the room or hit.
                Game.BulletSet.NewBullet(Pos, TargetHeading, 0.02f, true, false, BulletDamage, BulletColor, null, this);
                LastFiredTime = Game.InGameTime;
            }

            DoPhysics(ElapsedTime);
        }

        public override Baddy MakeMutation(Vector2 NewPos, Vector2 NewVelo)
        {
            var Result = new BaddyTypes.Chaser(Game, NewPos, NewVelo);

            Result.BulletDamage = BulletDamage;
            float HealthFactor = Game.RNG.Float(1 / 1.2f, 1.2f);
            // The floor keeps the child at least 0.02 across.
            HealthFactor = Math.Max(HealthFactor, 0.02f / Size);
            // Health scales with the square of the size factor: a factor of 1.1 on size 0.05 and
            // health 0.5 gives size 0.055 and health 0.605.
            Result.Health = Result.StartHealth = StartHealth * HealthFactor * HealthFactor;
            Result.Size = Size * HealthFactor;

            float InaccuracyFactor = Game.RNG.Float(1 / 1.2f, 1.2f);
            Result.Inaccuracy = Inaccuracy * InaccuracyFactor;

            //air resistance vs responsiveness
            float AirFactor = Game.RNG.Float(1 / 1.2f, 1.2f);
            Result.AirResistanceFactor = AirResistanceFactor * AirFactor;
            // The same factor scales drag and thrust, keeping their ratio fixed while the child
            // becomes more or less responsive.
            Result.InternalForce = InternalForce * AirFactor;

            Result.BulletColor = MakeMutatedColor(BulletColor);
            Result.ShipColor = MakeMutatedColor(ShipColor);

            return Result;
        }
    }
}
