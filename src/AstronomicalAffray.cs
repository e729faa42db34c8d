/*
 * Runs a top-down arena shooter on XNA's Game loop. Update advances the clocks, steps an intro
 * sequence through negative PreGameMode values, spawns rounds of enemies, resolves collisions and
 * reads input; Draw then renders shader backgrounds, ships, bullets and text from the same state.
 * World coordinates are centred on the room, and WorldToScreen and ScreenToWorld map them through
 * CameraSize and ResScale, which the last Update computed. Enemies killed in a round are stored
 * with cumulative weights based on the damage they dealt, and the next round copies mutated
 * enemies chosen by those weights, so the ones that hurt the player more are likelier to return.
 * InGameTime stops while paused and drives spawn delays, bullet fading and round timing.
 */
using System;
using System.Linq;
using System.Collections.Generic;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ld24
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class AstronomicalAffray : Microsoft.Xna.Framework.Game
	{
		GraphicsDeviceManager graphics;
		SpriteBatch spriteBatch;
        /// <summary>
        /// Textures and sounds are loaded in LoadContent, except OnePixelTex, a 1x1 white texture
        /// built in Initialize and tinted to draw solid rectangles.
        /// </summary>
        public Texture2D Roundy, Swirler, Robotty, OnePixelTex, Instructions, Cursor, TitleCard;
        public SoundEffect WarpIn, BulletSound, BounceSound, BaddyDie, HeroDie, Protect, GoSound;
        public Song LD24Song;
        /// <summary>
        /// The batch that Draw, DrawText and DrawHealthBar draw with; DrawHealthBar always writes
        /// to it, so it may only be called between sb.Begin and sb.End.
        /// </summary>
        SpriteBatch sb;
        /// <summary>
        /// Viewport width and height in pixels, refreshed at the start of every Update; it turns
        /// camera-relative fractions into pixels.
        /// </summary>
        Vector2 ResScale;
        bool paused = false;

        /// <summary>
        /// Last frame's input, so that key presses count only on the frame the key goes down, and
        /// so that Draw can place the cursor.
        /// </summary>
        KeyboardState LastK; MouseState LastM;

        /// <summary>
        /// Kill record for the current round: each entry pairs the running weight total after
        /// adding a dead baddy with that baddy. Each weight is at least 0.005, so totals strictly
        /// rise and the list stays sorted for MakeMutatedBaddy's scan. It is null until the first
        /// NewRound.
        /// </summary>
        List<Tuple<float, Baddy>> BaddyCumulatives;
        float TotalBaddyCumulatives;

        public PlayerShip PlayerShip;
        /// <summary>
        /// Null while the player lives; once health first reaches zero, it is set 3 seconds ahead,
        /// and passing it pauses the game.
        /// </summary>
        float? EndGameTime;

        /// <summary>
        /// Stays at the origin; CameraSize is the world width and height visible on screen,
        /// recomputed each Update.
        /// </summary>
        public Vector2 CameraPos;
        public Vector2 CameraSize;

        /// <summary>
        /// Room is centred on the origin, so it spans ±RoomSize/2 on each axis.
        /// </summary>
        public Vector2 RoomSize;

        public BulletSet BulletSet;
        public float InGameTime;
        public float GraphicsTime;
        SpriteFont DisplayFont;

        public LinkedList<Baddy> Baddies;

        int RoundNumber;
        /// <summary>
        /// InGameTime when the baddy list was found empty; null while a round is running.
        /// </summary>
        float? RoundEndTime = null;
        bool StartedPlayingMusic;
        Effect RoomEffect, BackgroundEffect;

        bool EasyMode;

        public RNG RNG;

        /// <summary>
        /// Intro stage: -5 title card, -4 top of the instructions, -3 full instructions, -2
        /// "Protect the Galaxy!", -1 "GO!", 0 playing. LastPreGameModeTime is the InGameTime of the
        /// last change, used for timed advances.
        /// </summary>
        public int PreGameMode;
        public float LastPreGameModeTime;

		public AstronomicalAffray()
		{
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";

            RNG = new RNG();

            SetResolution(800, 600, false);
            Window.Title = "An Astronomical Affray";		
		}

		protected override void Initialize()
		{
            this.sb = new SpriteBatch(GraphicsDevice);
            
            // A single white pixel that can be stretched and tinted into any filled rectangle.
            Color[] clrs = new Color[1];
            clrs[0] = Color.White;
            this.OnePixelTex = new Texture2D(GraphicsDevice, 1, 1);
            this.OnePixelTex.SetData(clrs);

            this.RoomSize = new Vector2(1.2f, 0.9f);
            ResetGame();
            // ResetGame leaves PreGameMode and EasyMode alone, so the starting intro state is set
            // here.
            this.PreGameMode = -5;
            this.LastPreGameModeTime = 0f;
            StartedPlayingMusic = false;
            EasyMode = false;
			base.Initialize();
		}

        /// <summary>
        /// Starts a fresh match state without spawning anything: the empty baddy list makes Update
        /// begin a round later. BaddyCumulatives is nulled so the first NewRound spawns only fresh
        /// baddies. PreGameMode, EasyMode and GraphicsTime are left for the callers to set.
        /// </summary>
        private void ResetGame()
        {
            this.PlayerShip = new PlayerShip(this, Vector2.Zero, Vector2.Zero, 0.05f);
            this.paused = false;
            this.InGameTime = 0f;
            Baddies = new LinkedList<Baddy>();
            RoundNumber = 0;
            BulletSet = new BulletSet(this);
            EndGameTime = null;
            this.BaddyCumulatives = null;
            RoundEndTime = null;
        }

        /// <summary>
        /// Refills player health and spawns five baddies. If the last round left any kill weight,
        /// each slot is 20% fresh and 80% a mutant of a weighted pick; otherwise all five are
        /// fresh.
        /// </summary>
        private void NewRound()
        {
            this.PlayerShip.Health = 1f;
            int ToPlace = 5;

            if (this.BaddyCumulatives != null && this.TotalBaddyCumulatives > 0f)
            {
                for (int i = 0; i < ToPlace; i++)
                {
                    if (WithProb(0.2f))
                    {
                        MakeFreshBaddy();
                        continue;
                    }
                    MakeMutatedBaddy();
                }
            }
            else
            {
                for (int i = 0; i < ToPlace; i++)
                    MakeFreshBaddy();
            }
            // The kill record is cleared only after the mutants are made from it, so kills in this
            // round feed the next one.
            BaddyCumulatives = new List<Tuple<float, Baddy>>();
            TotalBaddyCumulatives = 0f;
            RoundNumber++;
            WarpIn.Play();
        }

        /// <summary>
        /// Picks a parent by roulette wheel. Example: A dealt 0.1 and B dealt 0, giving totals
        /// 0.105 and 0.11; a sample of 0.107 finds 0.11 first and picks B, while any sample below
        /// 0.105 picks A, about 95% of the range. The mutant is placed anywhere in the room, with
        /// no wall margin or player clearance.
        /// </summary>
        private void MakeMutatedBaddy()
        {
            bool DidMake = false;
            float Sample = RNG.Float(0f, this.TotalBaddyCumulatives);
            for (int i = 0; i < this.BaddyCumulatives.Count; i++)
            {
                if (this.BaddyCumulatives[i].Item1 > Sample)
                {
                    Baddy nb = this.BaddyCumulatives[i].Item2.MakeMutation(new Vector2(RNG.Float(-RoomSize.X / 2, RoomSize.X / 2), RNG.Float(-RoomSize.Y / 2, RoomSize.Y / 2)), Vector2.Zero);
                    nb.StartTime = InGameTime + RNG.Float(1.5f, 2f);
                    Baddies.AddLast(nb);
                    DidMake = true;
                    break;
                }
            }

            // Thrown when no recorded total exceeds the sample.
            if (!DidMake)
                throw new Exception("Unexpected TotalBaddyCumulatives");
        }

        /// <summary>
        /// Places a new baddy at least 0.05 from each wall and retries until it is at least 0.05
        /// from the player. It is a Sprayer 30% of the time and a Chaser otherwise, and easy mode
        /// softens either type.
        /// </summary>
        private void MakeFreshBaddy()
        {
            Baddy b;
            Vector2 BaddyPos = RandomPosInRoom(0.05f);

            while ((BaddyPos - PlayerShip.Pos).Length() < 0.05f)
                BaddyPos = RandomPosInRoom(0.05f);

            if (WithProb(0.3f))
            {
                BaddyTypes.Sprayer Spray = new BaddyTypes.Sprayer(this, BaddyPos, Vector2.Zero);

                if (EasyMode)
                {
                    Spray.TimeBetweenShots = 0.2f;
                    Spray.BulletDamage = 0.01f;
                }

                b = Spray;
            }
            else
            {
                BaddyTypes.Chaser Chase = new BaddyTypes.Chaser(this, BaddyPos, Vector2.Zero);

                if (EasyMode)
                {
                    Chase.InternalForce = 0.6f;
                    Chase.BulletDamage = 0.01f;
                }

                b = Chase;
            }

            
            // Until StartTime passes, Update neither moves nor collides this baddy with the
            // player, and Draw flickers it in.
            b.StartTime = InGameTime + RNG.Float(1.5f, 2f);
            Baddies.AddLast(b);
        }

        /// <summary>
        /// Example: with Prob 0.3, a sample of 0.25 gives true and 0.31 gives false.
        /// </summary>
        public bool WithProb(float Prob)
        {
            return RNG.Float(0f, 1f) < Prob;
        }

		protected override void LoadContent()
		{
			// Create a new SpriteBatch, which can be used to draw textures.
			spriteBatch = new SpriteBatch(GraphicsDevice);

            this.BackgroundEffect = Content.Load<Effect>("BackGroundEffect");
            this.RoomEffect = Content.Load<Effect>("RoomEffect");

            this.Roundy = Content.Load<Texture2D>("roundy");
            this.Swirler = Content.Load<Texture2D>("swirler");
            this.Robotty = Content.Load<Texture2D>("robotty");
            this.Instructions = Content.Load<Texture2D>("Instructions");
            this.Cursor = Content.Load<Texture2D>("cursor");
            this.TitleCard = Content.Load<Texture2D>("TitleCard");

            this.WarpIn = Content.Load<SoundEffect>("Warpin");
            this.BulletSound = Content.Load<SoundEffect>("bullet");
            this.BounceSound = Content.Load<SoundEffect>("bounce");
            this.BaddyDie = Content.Load<SoundEffect>("BaddyDie");
            this.HeroDie = Content.Load<SoundEffect>("HeroDie");
            this.Protect = Content.Load<SoundEffect>("Protect");
            this.GoSound = Content.Load<SoundEffect>("Go");
            this.LD24Song = Content.Load<Song>("ld24");

            this.DisplayFont = Content.Load<SpriteFont>("DejaVu Sans Mono");
		}

		protected override void UnloadContent()
		{
		}

		protected override void Update(GameTime gameTime)
		{
            // Read every frame, so a resized viewport takes effect at once.
            ResScale = new Vector2(this.GraphicsDevice.Viewport.Width, this.GraphicsDevice.Viewport.Height);

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // While paused, the clocks freeze and the updates below get 0 elapsed, so nothing
            // moves and no timers run out.
            if (!this.paused)
            {
                this.InGameTime += elapsed;
                this.GraphicsTime += elapsed;
            }
            else
                elapsed = 0f;
                
			GamePadState gamePad = GamePad.GetState(PlayerIndex.One);
			if (gamePad.Buttons.Back == ButtonState.Pressed)
				Exit();

            // EndGameTime doubles as a flag, so the explosion and sound happen only on the first
            // frame of death.
            if (this.PlayerShip.Health <= 0f && !this.EndGameTime.HasValue)
            {
                MakeBulletExplosion(this.PlayerShip.Pos, this.PlayerShip.Velo, 5f, 400, Color.LightBlue);
                this.EndGameTime = this.InGameTime + 3f;
                this.HeroDie.Play();
            }

            // Only one branch runs per frame, and death takes priority. Stage -4 moves to -3 only
            // by a movement key, and -3 moves to -2 only by R; both are handled in HandleInputs.
            if (this.EndGameTime.HasValue && this.InGameTime > this.EndGameTime)
            {
                this.paused = true;
            }
            else if (PreGameMode == -5 && InGameTime > this.LastPreGameModeTime + 4f)
            {
                this.PreGameMode = -4;
                LastPreGameModeTime = this.InGameTime;
            }
            else if (PreGameMode == -2 && InGameTime > this.LastPreGameModeTime + 2f)
            {
                this.PreGameMode = -1;
                LastPreGameModeTime = this.InGameTime;
                GoSound.Play();
            }
            else if (PreGameMode == -1 && InGameTime > this.LastPreGameModeTime + 1f)
            {
                this.PreGameMode = 0;
                LastPreGameModeTime = this.InGameTime;
            }

            // A round ends when the list is empty; 2 seconds later, if the intro is over and the
            // player lives, the next round spawns. At the start the list is already empty, so
            // round 1 begins on the first frame that PreGameMode reaches 0.
            if (this.RoundEndTime.HasValue && this.InGameTime > this.RoundEndTime + 2f && this.PreGameMode == 0 && this.PlayerShip.Health > 0f)
            {
                this.RoundEndTime = null;
                NewRound();
            }
            else if (!this.RoundEndTime.HasValue && this.Baddies.First == null)
            {
                this.RoundEndTime = this.InGameTime;
            }

            // Next is read before the body can remove the current node.
            var node = this.Baddies.First;
            while (node != null)
            {
                var next = node.Next;

                Baddy b = node.Value;

                // Baddies not yet started are skipped here but still take part in baddy-to-baddy
                // bouncing below.
                if (this.InGameTime > b.StartTime)
                {
                    b.Update(elapsed);

                    if (b.Health <= 0f)
                    {
                        MakeBulletExplosion(b.Pos, b.Velo, b.Size * 4f, 20, Color.Red);

                        // Weight is damage dealt plus 0.005, so a baddy that never hit still has a
                        // small chance. Example: dealt 0.2 adds 0.205. NewRound has always set the
                        // record before any baddy exists, so it is non-null here.
                        this.TotalBaddyCumulatives += b.DamageDealt + 0.005f;
                        this.BaddyCumulatives.Add(new Tuple<float, Baddy>(this.TotalBaddyCumulatives, b));
                        this.Baddies.Remove(node);
                        this.BaddyDie.Play();
                    }
                    else if (this.PlayerShip.Health > 0f)
                    {
                        // Damage is applied on each frame of overlap; the bounce pushes the ships
                        // apart so that usually lasts one frame.
                        Vector2? Intersection = IntersectCircles(b.Pos, b.Size, this.PlayerShip.Pos, this.PlayerShip.Size);
                        if (Intersection.HasValue)
                        {
                            this.PlayerShip.Health -= b.CollideDamage;
                            b.DamageDealt += b.CollideDamage;

                            this.BounceShips(b, this.PlayerShip);
                        }
                    }
                }

                node = next;
            }

            // Each touching pair is bounced once: a second bounce, in the other order, would
            // reflect the velocities back.
            foreach (Baddy b in this.Baddies)
                foreach (Baddy c in this.Baddies.SkipWhile(x => x != b).Skip(1))
                    if (IntersectCircles(b.Pos, b.Size, c.Pos, c.Size).HasValue)
                        BounceShips(b, c);

            // A dead ship is frozen; its explosion bullets carry its velocity instead.
            if (this.PlayerShip.Health > 0f)
                this.PlayerShip.Update(elapsed);

            this.CameraPos = new Vector2(0f, 0f);
            
            // Fits the room to the viewport. BaseH is the larger of the room height and the height
            // needed to show the room width at this aspect ratio, and dividing by 0.9 makes the
            // room fill 90%. Example: 800x600 gives aspect 1.333, BaseH 0.9 and CameraSize (1.333,
            // 1).
            float BaseH = Math.Max(this.RoomSize.X / this.GraphicsDevice.Viewport.AspectRatio, this.RoomSize.Y);
            this.CameraSize = new Vector2(BaseH * this.GraphicsDevice.Viewport.AspectRatio, BaseH) / 0.9f;

            BulletSet.Update(elapsed);
            
            // Input comes last, so force applied here moves the ship in the next frame's
            // PlayerShip.Update.
            HandleInputs(Keyboard.GetState(), Mouse.GetState());

			base.Update(gameTime);
        }

        /// <summary>
        /// Limits x to the range; if lower exceeds upper, the result is upper.
        /// </summary>
        private static float Clamp(float x, float lower, float upper)
        {
            float res = x;
            if (res < lower)
                res = lower;
            if (res > upper)
                res = upper;
            return res;
        }

        /// <summary>
        /// Sizes are diameters and mass is size squared. Velocities are shifted into the
        /// centre-of-mass frame, the part along the line of centres is reversed and the cross part
        /// kept, then shifted back. Overlap is removed by pushing both apart to touching distance,
        /// with the lighter ship moving more. Example: two 0.05 ships 0.04 apart give Res of length
        /// 0.01, and each moves 0.005.
        /// </summary>
        public void BounceShips(Ship FirstShip, Ship SecondShip)
        {
            Vector2 PointDiff = SecondShip.Pos - FirstShip.Pos;

            float SecondMass = SecondShip.Size * SecondShip.Size;
            float FirstMass = FirstShip.Size * FirstShip.Size;

            Vector2 CentreMomentum = (SecondShip.Velo * SecondMass + FirstShip.Velo * FirstMass) / (SecondMass + FirstMass);
            Vector2 SecondVeloCent = SecondShip.Velo - CentreMomentum;
            Vector2 FirstVeloCent = FirstShip.Velo - CentreMomentum;

            SecondShip.Velo = CentreMomentum + ReflectVec(PointDiff, SecondVeloCent);
            FirstShip.Velo = CentreMomentum + ReflectVec(PointDiff, FirstVeloCent);

            Vector2 Res = PointDiff * ((FirstShip.Size + SecondShip.Size) / 2f / PointDiff.Length() - 1f);

            FirstShip.Pos = FirstShip.Pos - Res * (SecondMass / (FirstMass + SecondMass));
            SecondShip.Pos = SecondShip.Pos + Res * (FirstMass / (FirstMass + SecondMass));

            // Volume follows the relative speed after the bounce.
            PlayBounceSound((SecondShip.Velo - FirstShip.Velo).Length());
        }

        public void PlayBounceSound(float Speed)
        {
            // Silent at speeds up to 0.15 and capped at full volume; a speed of 0.4 plays at 0.25.
            float Volume = Math.Min(Speed - 0.15f, 1f);

            if (Volume > 0f)
            {
                this.BounceSound.Play(Volume, 0f, 0f);
            }
        }

        /// <summary>
        /// Negates TargetVec's component along Mirror and keeps the perpendicular part; Mirror must
        /// be nonzero.
        /// </summary>
        public static Vector2 ReflectVec(Vector2 Mirror, Vector2 TargetVec)
        {
            return TargetVec - 2f * Vector2.Dot(Mirror, TargetVec) / Vector2.Dot(Mirror, Mirror) * Mirror;
        }

        /// <summary>
        /// Uniform position keeping Size clear of every wall.
        /// </summary>
        public Vector2 RandomPosInRoom(float Size)
        {
            return new Vector2(RNG.Float(-RoomSize.X / 2 + Size, RoomSize.X / 2 - Size), RNG.Float(-RoomSize.Y / 2 + Size, RoomSize.Y / 2 - Size));
        }

        /// <summary>
        /// Sprays count bullets in random directions at speeds from 0 to MaxSpeed, added to
        /// CentralVelo, each dying 1 second later.
        /// </summary>
        private void MakeBulletExplosion(Vector2 Pos, Vector2 CentralVelo, float MaxSpeed, int count, Color Color)
        {
            for (int i = 0; i < count; i++)
            {
                double Angle = RNG.Double(0f, 2 * Math.PI);
                Vector2 Velo = CentralVelo + RNG.Float(0f, MaxSpeed) * new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle));
                this.BulletSet.NewBullet(Pos, Velo, 0.015f, false, false, 0f, Color, this.InGameTime + 1f);
            }
        }

		protected override void Draw(GameTime gameTime)
		{
            // Layers go back to front: the shader background, the room, then one batch for bars,
            // ships, bullets, text and cursor.
            this.GraphicsDevice.Clear(Color.DarkBlue);

            this.BackgroundEffect.Parameters["GraphicsTime"].SetValue(this.GraphicsTime);
            this.RoomEffect.Parameters["GraphicsTime"].SetValue(this.GraphicsTime);

            // OnePixelTex stretched over the whole viewport just gives BackgroundEffect a
            // full-screen quad to shade.
            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, this.BackgroundEffect);
            sb.Draw(this.OnePixelTex, new Rectangle(0, 0, this.GraphicsDevice.Viewport.Width, this.GraphicsDevice.Viewport.Height), Color.White);
            sb.End();

            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, this.RoomEffect);
            sb.Draw(this.OnePixelTex, MakeDrawRect(Vector2.Zero, RoomSize), Color.Black);
            sb.End();

            sb.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            // Health
            DrawHealthBar(new Vector2(-RoomSize.X/2, -RoomSize.Y/2 - 0.02f), new Vector2(RoomSize.X/2, -RoomSize.Y/2), this.PlayerShip.Health);

            Color c;
            foreach (Baddy b in Baddies)
            {
                c = b.ShipColor;
                // Before StartTime, alpha is scaled by the cosine of 8 times the time left, so the
                // baddy flickers and reaches full opacity at StartTime.
                if (this.InGameTime < b.StartTime)
                    c.A = (byte)(c.A * Math.Cos(8 * (b.StartTime - this.InGameTime)));

                sb.Draw(b.DefaultTexture, MakeDrawRect(b.Pos, b.Size), c);
                DrawHealthBar(new Vector2(b.Pos.X - b.Size * 0.5f, b.Pos.Y + b.Size * 0.6f), new Vector2(b.Pos.X + b.Size * 0.5f, b.Pos.Y + b.Size * 0.65f), b.Health / b.StartHealth);
            }

            if (this.PlayerShip.Health > 0f)
                sb.Draw(this.Roundy, this.MakeDrawRect(this.PlayerShip.Pos, this.PlayerShip.Size), Color.LightBlue);

            foreach (Bullet B in this.BulletSet.Bullets)
            {
                Color BulletColor = B.Color;

                if (B.DeathTime.HasValue)
                {
                    // Fades over the last second: 255 times the seconds left, and it only ever
                    // lowers alpha. Example: 0.5 s left gives 127.
                    float Alpha = 255f * (B.DeathTime.Value - this.InGameTime);

                    if (Alpha < BulletColor.A)
                        BulletColor.A = (byte)Alpha;
                }

                sb.Draw(this.Roundy, this.MakeDrawRect(B.Pos, B.Size), BulletColor);
            }

            // Displays
            if (this.RoundNumber > 0)
            {
                // pad is 0.432, which keeps the text inside the room's 0.6 half-width.
                float pad = this.RoomSize.X * 0.72f / 2f;
                this.DrawText(sb, "Round", new Vector2(pad, -0.38f), Vector2.One / 2, 0.06f, Color.White);
                this.DrawText(sb, this.RoundNumber.ToString(), new Vector2(pad, -0.28f), Vector2.One / 2, 0.12f, Color.White);
            }

            if (this.EasyMode)
            {
                float pad = this.RoomSize.X * 0.72f / 2f;
                this.DrawText(sb, "Easy Mode", new Vector2(pad, 0.38f), Vector2.One / 2, 0.06f, Color.White);
            }

            if (this.paused)
            {
                // Pausing at EndGameTime also lands here, with health at zero, so it shows DEAD
                // and no continue hint.
                this.DrawText(sb, (this.PlayerShip.Health <= 0f) ? "DEAD" : "PAUSED", new Vector2(0f, -0.05f), Vector2.One / 2, 0.10f, Color.White);
                this.DrawText(sb, "R to restart", new Vector2(0f, 0.05f), Vector2.One / 2, 0.05f, Color.White);

                if (this.PlayerShip.Health > 0f)
                    this.DrawText(sb, "Esc to continue", new Vector2(0f, 0.10f), Vector2.One / 2, 0.05f, Color.White);
            }

            if (PreGameMode == -5)
            {
                sb.Draw(this.TitleCard, MakeDrawRect(Vector2.Zero, new Vector2(0.96f, 0.72f)), Color.White);
            }
            else if (PreGameMode == -4)
            {
                float ShownFraction = 0.25f;
                // ShownFraction 0.25 crops the texture to its top quarter and centres that strip
                // where it sits in the full image at stage -3.
                sb.Draw(this.Instructions, MakeDrawRect(new Vector2(0f, -0.8f * (1f - ShownFraction) / 2f), new Vector2(0.8f, 0.8f * ShownFraction)), new Rectangle(0, 0, this.Instructions.Width, (int)(ShownFraction * this.Instructions.Height)), Color.White);
            }
            else if (PreGameMode == -3)
            {
                // Stage -3 shows the whole instructions texture, 0.8 world units square.
                sb.Draw(this.Instructions, MakeDrawRect(Vector2.Zero, 0.8f * Vector2.One), Color.White);
            }
            else if (PreGameMode == -2)
            {
                this.DrawText(sb, "Protect the Galaxy!", Vector2.Zero, Vector2.One / 2, 0.1f, Color.White);
            }
            else if (PreGameMode == -1)
            {
                this.DrawText(sb, "GO!", Vector2.Zero, Vector2.One / 2, 0.3f, Color.White);

                // Music is started from Draw on the first "GO!" frame and then loops; the flag is
                // never reset, so restarts keep it playing.
                if (!StartedPlayingMusic)
                {
                    StartedPlayingMusic = true;
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(LD24Song);
                }
            }
            // End Displays

            Vector2 CursorPos = ScreenToWorld(new Vector2(this.LastM.X, this.LastM.Y));
            // Uses the mouse position HandleInputs stored, mapped through the current camera.
            sb.Draw(this.Cursor, MakeDrawRect(CursorPos, 0.05f), Color.LightBlue);

            sb.End();
            base.Draw(gameTime);
		}

        /// <summary>
        /// Scales the font so the text is WorldHeight world units tall: WorldHeight over
        /// CameraSize.Y gives the fraction of the screen height, times ResScale.Y gives pixels,
        /// over the measured height gives the scale. Example: 0.1 on a 1.0-tall, 600 px camera is
        /// 60 px, or scale 3 for a 20 px font. Alignment (0.5, 0.5) centres the text on WorldPos.
        /// </summary>
        public void DrawText(SpriteBatch UseSB, string Text, Vector2 WorldPos, Vector2 Alignment, float WorldHeight, Color Color)
        {
            Vector2 TextSize = this.DisplayFont.MeasureString(Text);
            float FMul = WorldHeight / this.CameraSize.Y * this.ResScale.Y / TextSize.Y;
            Vector2 PosCorner = WorldToScreen(WorldPos) - Alignment * FMul * TextSize;
            UseSB.DrawString(this.DisplayFont, Text, PosCorner, Color, 0f, Vector2.Zero, FMul, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws only the filled part, its width scaled by HealthFraction. Colour runs red to
        /// yellow to green: 0 gives (1,0,0), 0.5 gives (1,1,0), 1 gives (0,1,0).
        /// </summary>
        public void DrawHealthBar(Vector2 TopLeft, Vector2 BottomRight, float HealthFraction)
        {
            Vector2 StartPos = this.WorldToScreen(TopLeft);
            Vector2 FinishPos = this.WorldToScreen(BottomRight);
            Vector2 MidPos = new Vector2(StartPos.X + (FinishPos.X - StartPos.X) * HealthFraction, FinishPos.Y);
            Color C = new Color(Math.Min(2f - 2f * HealthFraction, 1f), Math.Min(2f * HealthFraction, 1f), 0f, 1f);

            this.sb.Draw(this.OnePixelTex, new Rectangle((int)StartPos.X, (int)StartPos.Y, (int)(MidPos.X - StartPos.X), (int)(MidPos.Y - StartPos.Y)), C);
        }

        /// <summary>
        /// Example: with CameraSize (1.333, 1) at 800x600, the origin maps to (400, 300) and (0.6,
        /// 0.45) maps to (760, 570).
        /// </summary>
        public Vector2 WorldToScreen(Vector2 WorldCoord)
        {
            return ((WorldCoord - CameraPos) / CameraSize + Vector2.One * 0.5f) * ResScale;
        }

        /// <summary>
        /// Exact inverse of WorldToScreen.
        /// </summary>
        public Vector2 ScreenToWorld(Vector2 ScreenCoord)
        {
            return (ScreenCoord / ResScale - Vector2.One * 0.5f) * CameraSize + CameraPos;
        }

        /// <summary>
        /// Corners are truncated to whole pixels, so sizes may be off by one pixel.
        /// </summary>
        public Rectangle MakeDrawRect(Vector2 Centre, Vector2 Size)
        {
            Vector2 TopLeft = WorldToScreen(Centre - Size / 2f);
            Vector2 BottomRight = WorldToScreen(Centre + Size / 2f);
            return new Rectangle((int)TopLeft.X, (int)TopLeft.Y, (int)(BottomRight.X - TopLeft.X), (int)(BottomRight.Y - TopLeft.Y));
        }

        public Rectangle MakeDrawRect(Vector2 Centre, float Size)
        {
            return MakeDrawRect(Centre, Vector2.One * Size);
        }

        /// <summary>
        /// Moves and fires only while the player lives; restart and pause keys work at any time. R
        /// presses are edge-detected through LastK.
        /// </summary>
        private void HandleInputs(KeyboardState K, MouseState M)
        {   
            if (this.PlayerShip.Health > 0f)
            {
                Vector2 Dir = Vector2.Zero;
                if (K.IsKeyDown(Keys.W) || K.IsKeyDown(Keys.Up)) Dir += new Vector2(0f, -1f);
                if (K.IsKeyDown(Keys.A) || K.IsKeyDown(Keys.Left)) Dir += new Vector2(-1f, 0f);
                if (K.IsKeyDown(Keys.S) || K.IsKeyDown(Keys.Down)) Dir += new Vector2(0f, 1f);
                if (K.IsKeyDown(Keys.D) || K.IsKeyDown(Keys.Right)) Dir += new Vector2(1f, 0f);

                // Opposite keys cancel to zero, and this threshold avoids normalizing a zero
                // vector; diagonals are normalized so they are no faster.
                if (Dir.LengthSquared() >= 0.1f)
                {
                    Dir.Normalize();
                    // The first movement leaves the partial instructions stage.
                    if (this.PreGameMode == -4)
                        this.PreGameMode = -3;
                }

                this.PlayerShip.Force(Dir * 1.5f);

                Vector2 MpWorld = ScreenToWorld(new Vector2(M.X, M.Y));

                if (M.LeftButton == ButtonState.Pressed)
                {
                    this.PlayerShip.FireIfPossible(MpWorld);
                }
            }

            // Ctrl+Alt+R starts an easy-mode game from the instructions or the pause screen.
            // Afterwards PreGameMode is -2 and paused is false, so the plain R check below does
            // nothing on the same press.
            if ((K.IsKeyDown(Keys.LeftControl) || K.IsKeyDown(Keys.RightControl)) && (K.IsKeyDown(Keys.LeftAlt) || K.IsKeyDown(Keys.RightAlt)))
            {
                if (K.IsKeyDown(Keys.R) && LastK.IsKeyDown(Keys.R) == false)
                {
                    if (PreGameMode <= -3 || this.paused)
                    {
                        ResetGame();
                        this.paused = false;
                        PreGameMode = -2;
                        LastPreGameModeTime = InGameTime;
                        Protect.Play();
                        EasyMode = true;
                    }
                }
            }

            if (K.IsKeyDown(Keys.R) == true && LastK.IsKeyDown(Keys.R) == false)
            {
                // From the instructions, R starts a normal game. From pause or death, it resets
                // but returns to the full instructions stage.
                if (PreGameMode <= -3)
                {
                    ResetGame();
                    PreGameMode = -2;
                    LastPreGameModeTime = InGameTime;
                    Protect.Play();
                    EasyMode = false;
                }
                else if (this.paused)
                {
                    ResetGame();
                    PreGameMode = -3;
                    LastPreGameModeTime = InGameTime;
                    EasyMode = false;
                }
            }

            // Pause toggles only during live play once the intro is over.
            if (K.IsKeyDown(Keys.Escape) == true && LastK.IsKeyDown(Keys.Escape) == false && this.PlayerShip.Health > 0f && this.PreGameMode == 0)
                this.paused = !this.paused;

            // Stored only at the end, so every edge check above compares against the previous
            // frame.
            this.LastK = K;
            this.LastM = M;
        }

        private static bool PointInBox(Vector2 Point, Vector2 BoxCentre, Vector2 BoxSize)
        {
            // Strict inequalities, so points on the edge are outside.
            return (Point.X > BoxCentre.X - BoxSize.X / 2f && Point.X < BoxCentre.X + BoxSize.X / 2f && Point.Y > BoxCentre.Y - BoxSize.Y / 2f && Point.Y < BoxCentre.Y + BoxSize.Y / 2f);
        }

        /// <summary>
        /// Sizes are diameters: the circles meet when the distance is at most half their sum,
        /// checked squared to avoid a square root. Returns the unit direction from source to
        /// destination, or null if they don't touch.
        /// </summary>
        public static Vector2? IntersectCircles(Vector2 SourceCentre, float SourceDiameter, Vector2 DestCentre, float DestDiameter)
        {
            Vector2 Disp = DestCentre - SourceCentre;
            float DistSquared = Disp.LengthSquared();
            if (DistSquared > (SourceDiameter + DestDiameter) * (SourceDiameter + DestDiameter) / 4f)
                return null;

            Disp.Normalize();
            return Disp;
        }

		private void SetResolution(int Width, int Height, bool FullScreen)
		{
			// The back buffer size set here is what the viewport, and so ResScale and the camera
			// fit, are based on.
			graphics.PreferredBackBufferWidth = Width;
			graphics.PreferredBackBufferHeight = Height;
			graphics.IsFullScreen = FullScreen;
			graphics.ApplyChanges();
		}
	}
}
