/*
 * Player-controlled ship: Force calls accumulate acceleration that Update applies once per frame,
 * and FireIfPossible shoots toward a target point at most every 0.1 s.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ld24
{
    public class PlayerShip : Ship
    {
        private Vector2 NextAccel;

        public PlayerShip(AstronomicalAffray Game, Vector2 Pos, Vector2 Velo, float Size)
            : base(Game, Pos, Velo, Size, 1.0f)
        {
        }

        public void Update(float ElapsedTime)
        {
            Velo += NextAccel * ElapsedTime;
            // Clearing makes each Force call last one frame; several calls in one frame add up.
            NextAccel = Vector2.Zero;

            DoPhysics(ElapsedTime);
        }

        public void Force(Vector2 Accel)
        {
            NextAccel += Accel;
        }

        public void FireIfPossible(Vector2 TargetPos)
        {
            if (Game.InGameTime - LastFiredTime > 0.1f)
            {
                Vector2 BulletVelo = (TargetPos - Pos);
                BulletVelo.Normalize();
                // Spawned Size ahead of the centre along the aim; it hurts only baddies.
                Game.BulletSet.NewBullet(Pos + BulletVelo * Size, BulletVelo * 1f, 0.02f, false, true, 0.1f, Color.LightBlue, null, this);
                LastFiredTime = Game.InGameTime;
            }
        }

    }
}
