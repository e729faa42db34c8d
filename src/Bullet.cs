/*
 * Plain record of one projectile: motion, size, whom it may hurt, damage, colour, optional expiry
 * and the ship credited for hits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ld24
{
    public class Bullet
    {
        public Vector2 Pos, Velo;
        public float Size;
        public bool KillsPlayer, KillsBaddy;

        public float Damage;

        public Color Color;

        public float? DeathTime;

        public Ship Owner;

        public Bullet()
        {
        }
    }
}
