/*
 * Keeps live projectiles in a linked list. NewBullet appends one and plays a shot sound. Update,
 * called per frame, moves each bullet and removes it once it expires, leaves the room or hits a
 * target, with CheckKills applying damage and crediting the owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ld24
{
    public class BulletSet
    {
        private AstronomicalAffray Game;
        public LinkedList<Bullet> Bullets;

        public BulletSet(AstronomicalAffray Game)
        {
            this.Game = Game;
            Bullets = new LinkedList<Bullet>();
        }

        public void NewBullet(Vector2 StartPos, Vector2 Velo, float Size, bool KillsPlayer, bool KillsBaddy, float Damage, Color Color, float? DeathTime = null, Ship Owner = null)
        {
            Bullet NewBullet = new Bullet();
            NewBullet.Pos = StartPos;
            NewBullet.Velo = Velo;
            NewBullet.Size = Size;
            NewBullet.KillsPlayer = KillsPlayer;
            NewBullet.KillsBaddy = KillsBaddy;
            NewBullet.Damage = Damage;
            NewBullet.Color = Color;
            NewBullet.DeathTime = DeathTime;
            NewBullet.Owner = Owner;

            Bullets.AddLast(NewBullet);

            if (NewBullet.KillsPlayer || NewBullet.KillsBaddy)
                Game.BulletSound.Play((float)Math.Max(Math.Sqrt(Damage), 1) / 2, 0, 0);
        }

        public void Update(float ElapsedTime)
        {
            var CurrentNode = Bullets.First;
            while (CurrentNode != null)
            {
                var CurrentBullet = CurrentNode.Value;
                // Next is read before any removal, since a removed node no longer links to the
                // rest of the list.
                var NextNode = CurrentNode.Next;

                CurrentBullet.Pos += CurrentBullet.Velo * ElapsedTime;

                // Bullets move first, so the expiry, wall and hit tests all use the new position;
                // the room is centred on the origin.
                if (CurrentBullet.DeathTime != null && Game.InGameTime > CurrentBullet.DeathTime)
                {
                    Bullets.Remove(CurrentNode);
                }
                else if (Math.Abs(CurrentBullet.Pos.X) > Game.RoomSize.X / 2 ||
                    Math.Abs(CurrentBullet.Pos.Y) > Game.RoomSize.Y / 2)
                {
                    //ouch!  Bullet screwed itself on room edges
                    Bullets.Remove(CurrentNode);
                }
                else if (CheckKills(CurrentBullet))
                    Bullets.Remove(CurrentNode);

                CurrentNode = NextNode;
            }
        }

        /// <summary>
        /// Returns true when the bullet hit something and must be removed.
        /// </summary>
        private bool CheckKills(Bullet B)
        {
            //check baddies
            if (B.KillsBaddy)
                foreach (var Baddy in Game.Baddies)
                {
                    // Stops at the first baddy whose start time is still ahead, skipping it and
                    // every one after it in the list.
                    if (Game.InGameTime < Baddy.StartTime)
                        break;
                    //check kills here
                    var Intersection = AstronomicalAffray.IntersectCircles(B.Pos, B.Size, Baddy.Pos, Baddy.Size);
                    if (Intersection != null)
                    {
                        Baddy.Health -= B.Damage;
                        if (B.Owner != null)
                            B.Owner.DamageDealt += B.Damage;
                        // Returning on the first hit means a bullet damages at most one target,
                        // and baddies are checked before the player.
                        return true;
                    }
                }
            if (B.KillsPlayer)
            {
                var Intersection = AstronomicalAffray.IntersectCircles(B.Pos, B.Size, Game.PlayerShip.Pos, Game.PlayerShip.Size);
                if (Intersection != null)
                {
                    Game.PlayerShip.Health -= B.Damage;
                    if (B.Owner != null)
                        B.Owner.DamageDealt += B.Damage;
                    return true;
                }
            }

            return false;
        }

    }
}
