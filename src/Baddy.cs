/*
 * Base enemy ship: adds colours, contact damage and a texture to Ship, with an Update hook that
 * subclasses override and a MakeMutation factory for breeding varied copies.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ld24
{
    public class Baddy : Ship
    {
        public Color BulletColor, ShipColor;

        public float CollideDamage;

        public Texture2D DefaultTexture;

        public Baddy(AstronomicalAffray Game, Vector2 Pos, Vector2 Velo, float Size, float Health) : base(Game, Pos, Velo, Size, Health)
        {
            this.BulletColor = Color.White;
            this.ShipColor = Color.White;
            CollideDamage = 0;
        }

        public virtual void Update(float ElapsedTime)
        {
        }

        public virtual Baddy MakeMutation(Vector2 NewPos, Vector2 NewVelo)
        {
            // Children keep size and starting health; their colours fall back to the constructor's
            // white.
            return new Baddy(Game, NewPos, NewVelo, Size, StartHealth); //no mutation here
        }

        public Color MakeMutatedColor(Color SourceColor)
        {
            var TransformedColor = new Vector3(
                SourceColor.R + Game.RNG.Float(-50, 50),
                SourceColor.G + Game.RNG.Float(-50, 50),
                SourceColor.B + Game.RNG.Float(-50, 50));
            // Dividing by the largest channel makes it exactly 1: zero offsets on (200, 100, 50)
            // give (1, 0.5, 0.25), the 0..1 floats Color expects.
            TransformedColor = TransformedColor / new[] { TransformedColor.X, TransformedColor.Y, TransformedColor.Z }.Max();
            return new Color(TransformedColor.X, TransformedColor.Y, TransformedColor.Z, 1f);
        }

    }
}
