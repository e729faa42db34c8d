/*
 * Shared state and motion for the player and enemy ships. DoPhysics is called once per frame after
 * a ship has set its velocity. It moves the ship and applies drag, then clamps the ship inside the
 * room and reflects its velocity off any wall it crossed, playing a bounce sound.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace ld24
{
    public  class Ship
    {
        public Vector2 Pos, Velo;
        public float Size;

        public AstronomicalAffray Game;
        /// <summary>
        /// Game time from which the ship is live; DoPhysics throws before it.
        /// </summary>
        public float StartTime;
        public float LastFiredTime;

        public float Health;
        public float StartHealth;
        public float DamageDealt;

        public float AirResistanceFactor;

        public Ship(AstronomicalAffray Game, Vector2 Pos, Vector2 Velo, float Size, float Health)
        {
            this.Game = Game;
            this.Pos = Pos;
            this.Velo = Velo;
            this.Size = Size;
            this.Health = this.StartHealth = Health;
            StartTime = 0;
            LastFiredTime = 0;
            AirResistanceFactor = 2;
        }

        public void DoPhysics(float ElapsedTime)
        {
            if (Game.InGameTime < StartTime)
                throw new Exception("DoPhysics called before ship was valid");

            //apply velo
            Pos += Velo * ElapsedTime;
            //add air resistance
            if (Velo.Length() > 0.00001f)
            {
// ReSharper disable RedundantAssignment
                float factor = Math.Max(AirResistanceFactor * Velo.Length(), 0.5f);
// ReSharper restore RedundantAssignment
                // Drag brings the ship to rest; it never turns it round.
                Velo -= Math.Min(factor * ElapsedTime, Velo.Length()) * Velo / Velo.Length();
            }
            else
            {
                // Near-zero speeds are zeroed so the division by length above never meets a tiny
                // length.
                Velo = Vector2.Zero;
            }
            //handle bouncing off walls
            bool bounced = false;
            if (Pos.X + Size / 2 > Game.RoomSize.X / 2)
            {
                // Size is the full width: the ship is put back flush with the wall rather than
                // left past it.
                Pos.X = (Game.RoomSize.X - Size) / 2;
                Velo.X = -Velo.X;
                bounced = true;
            }
            if (Pos.X - Size / 2 < -Game.RoomSize.X / 2)
            {
                Pos.X = (-Game.RoomSize.X + Size) / 2;
                Velo.X = -Velo.X;
                bounced = true;
            }
            if (Pos.Y + Size / 2 > Game.RoomSize.Y / 2)
            {
                Pos.Y = (Game.RoomSize.Y - Size) / 2;
                Velo.Y = -Velo.Y;
                bounced = true;
            }
            if (Pos.Y - Size / 2 < -Game.RoomSize.Y / 2)
            {
                Pos.Y = (-Game.RoomSize.Y + Size) / 2;
                Velo.Y = -Velo.Y;
                bounced = true;
            }
            if (bounced)
                Game.PlayBounceSound(Velo.Length());
        }

    }
}
