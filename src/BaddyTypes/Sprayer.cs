/*
 * Enemy that cycles between two phases tracked by LastSprayStart. While it is null, the ship
 * thrusts toward a random Destination. Once it is close, it stops thrusting and, for SprayDuration
 * seconds, fires a rapid stream that sweeps back and forth across the direction to the player.
 * When the spray ends it picks a new destination and starts over. MakeMutation breeds a copy with
 * randomly varied health, thrust, spray timing and colours.
 */
using System;
using Microsoft.Xna.Framework;

namespace ld24.BaddyTypes
{
    public class Sprayer : Baddy
    {
        public float BulletDamage;
        private float InternalForce;

        private float SprayDuration; //durations of spray
        private float SprayAngle; //angle off of primary
        private float SpraySweepPeriod; //time of sweep (two beats)

        private float LastFiringTime;
        public float TimeBetweenShots;

        /// <summary>
        /// Null means the ship is seeking a destination; otherwise this is the game time the
        /// current spray began.
        /// </summary>
        private float? LastSprayStart;

        private Vector2 Destination;
        public Sprayer(AstronomicalAffray Game, Vector2 Pos, Vector2 Velo)
            : base(Game, Pos, Velo, 0.06f, 0.5f)
        {
            BulletDamage = 0.05f;
            InternalForce = 0.8f;
            AirResistanceFactor = 1.5f;
            CollideDamage = 0.2f;
            SprayDuration = 4;
            SprayAngle = 0.6f;
            SpraySweepPeriod = 1.5f;
            LastSprayStart = null;

            Destination = Game.RandomPosInRoom(Size);

            LastFiringTime = 0;

            DefaultTexture = Game.Robotty;

            TimeBetweenShots = 0.05f;
        }

        public override void Update(float ElapsedTime)
        {
            base.Update(ElapsedTime);

            //physics is computed AFTER outside world forces are considered
            //we decide where we want to go, how we should fire, then apply everything;

            //where are we going?
            if (LastSprayStart == null)
            {
                //here, we're seeking initial position
                Vector2 TargetHeading = Destination - Pos;
                // A squared length of 0.1 means arrival within about 0.32 units; no thrust is
                // added while spraying, so drag slows the ship there.
                if (TargetHeading.LengthSquared() > 0.1f)
                {
                    TargetHeading.Normalize();
                    Velo += TargetHeading * InternalForce * ElapsedTime;
                }
                else
                {
                    //begin spraying
                    LastSprayStart = Game.InGameTime;
                }
            }
            else if (Game.InGameTime < LastSprayStart + SprayDuration)
            {
                //firing mode, attempt to keep up
                if (Game.InGameTime > LastFiringTime + TimeBetweenShots)
                {
                    Vector2 TargetHeading = Game.PlayerShip.Pos - Pos;
                    double PrimaryAngle = Math.Atan2(TargetHeading.Y, TargetHeading.X);
                    // The offset swings sinusoidally by up to SprayAngle radians with period
                    // SpraySweepPeriod, measured on the game clock rather than from the spray
                    // start: with period 1.5 s it is zero at 0 s, +0.6 at 0.375 s, zero at 0.75 s
                    // and -0.6 at 1.125 s.
                    double TargetAngle = PrimaryAngle + SprayAngle * Math.Sin(Game.InGameTime / SpraySweepPeriod * 2 * Math.PI);
                    Vector2 SprayHeading = new Vector2((float)Math.Cos(TargetAngle), (float)Math.Sin(TargetAngle));
                    // Bullets travel at 0.6 units per second, have size 0.015 and hurt only the
                    // player.
                    Game.BulletSet.NewBullet(Pos, SprayHeading * 0.6f, 0.015f, true, false, BulletDamage, BulletColor, null, this);
                    LastFiringTime = Game.InGameTime;
                }
            }
            else
            {
                //end spray, go somewhere else
                Destination = Game.RandomPosInRoom(Size);
                LastSprayStart = null;
            }


            DoPhysics(ElapsedTime);
        }

        public override Baddy MakeMutation(Vector2 NewPos, Vector2 NewVelo)
        {
            Sprayer Result = new BaddyTypes.Sprayer(Game, NewPos, NewVelo);
            Result.TimeBetweenShots = TimeBetweenShots;
            float HealthFactor = Game.RNG.Float(1 / 1.2f, 1.2f);
            Result.Health = Result.StartHealth = StartHealth * HealthFactor * HealthFactor;
            // A tougher child accelerates less: factor 1.2 gives 1.44 times the health but 0.8 /
            // 1.2, about 0.67, thrust; size stays at the constructor default.
            Result.InternalForce = InternalForce / HealthFactor;
            float SprayDurationFactor = Game.RNG.Float(1 / 1.2f, 1.2f);
            Result.SprayDuration = SprayDuration * SprayDurationFactor;
            // Longer sprays carry weaker bullets: factor 1.2 gives a 4.8 s spray at about 0.0417
            // damage per bullet.
            Result.BulletDamage = BulletDamage / SprayDurationFactor;
            float SprayAngleFactor = Game.RNG.Float(1 / 1.2f, 1.2f);
            Result.SprayAngle = SprayAngle * SprayAngleFactor;
            float SpraySweepFactor = Game.RNG.Float(1 / 1.2f, 1.2f);
            Result.SpraySweepPeriod = SpraySweepPeriod * SpraySweepFactor;
            Result.BulletColor = MakeMutatedColor(BulletColor);
            Result.ShipColor = MakeMutatedColor(ShipColor);

            return Result;
        }
    }
}
