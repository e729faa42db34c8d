/*
 * Drives one AstronomicalAffray game through its private methods and fields to check the title and
 * start sequence, ship control, shooting, each kind of baddy, bullets, bounces, pausing, death,
 * easy mode and mutation between rounds. GameFixture gives every test in the class the same game
 * and runs each game step on one worker thread, so GameTests reaches it only through On, or
 * through Call and Step, which use On. Because the game is shared, tests begin with Reset.
 * FixedRandom replaces the game's generator when a test needs a chosen draw.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using ld24.BaddyTypes;
using Xunit;

namespace ld24.Tests
{
    /// <summary>
    /// One game, created as Program creates it, and started on a thread of its own that holds its
    /// OpenGL context; every step of it runs there.
    /// </summary>
    public class GameFixture
    {
        /// <summary>
        /// Jobs queued from the test thread are taken in order by the single worker, so no two game
        /// steps ever overlap.
        /// </summary>
        private readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        public AstronomicalAffray Game;

        public GameFixture()
        {
            // The loop blocks while the queue is empty, and the thread is a background one, so it
            // does not keep the test process alive.
            new Thread(() => { foreach (var Job in Work.GetConsumingEnumerable()) Job(); }) { IsBackground = true }.Start();
            // RunOneFrame goes through Initialize, LoadContent, one Update and one Draw.
            On(() => { Game = new AstronomicalAffray(); Game.RunOneFrame(); });
        }

        /// <summary>
        /// Blocks the caller until Job has run on the worker. A job that called On itself would
        /// wait on its own thread and never finish.
        /// </summary>
        public void On(Action Job)
        {
            // Carries the job's outcome back from the worker to the waiting caller.
            var Done = new TaskCompletionSource();
            Work.Add(() =>
            {
                try
                {
                    Job();
                    Done.SetResult();
                }
                catch (TargetInvocationException E)
                {
                    // Invoke wraps whatever the called method throws. Unwrapping it lets
                    // Assert.Throws<Exception> see the game's own exception, which must be exactly
                    // Exception to pass.
                    Done.SetException(E.InnerException);
                }
                catch (Exception E)
                {
                    Done.SetException(E);
                }
            });
            // GetResult rethrows a stored exception on the test thread, so a failure inside the
            // game fails the test.
            Done.Task.GetAwaiter().GetResult();
        }
    }

    public class GameTests : IClassFixture<GameFixture>
    {
        /// <summary>
        /// Private instance members, as used by Call, Get and Set and by the Sprayer field lookups.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        private readonly GameFixture Fixture;
        private AstronomicalAffray Game => Fixture.Game;

        public GameTests(GameFixture Fixture)
        {
            this.Fixture = Fixture;
        }

        /// <summary>
        /// Hands out the same value for every draw, so the game's chances come out as chosen.
        /// </summary>
        private class FixedRandom : Random
        {
            /// <summary>
            /// Only NextDouble is overridden, so only draws the game takes through it are pinned.
            /// </summary>
            private readonly double Value;

            public FixedRandom(double Value)
            {
                this.Value = Value;
            }

            public override double NextDouble() => Value;
        }

        private void Call(string Name, params object[] Args)
        {
            // GetMethod returns null for an unknown name, and the resulting NullReferenceException
            // reaches the test through On.
            Fixture.On(() => typeof(AstronomicalAffray).GetMethod(Name, Private).Invoke(Game, Args));
        }

        /// <summary>
        /// Get and Set touch the game from the test thread. On returns only after its job ends, so
        /// no step is running while they do.
        /// </summary>
        private T Get<T>(string Name) => (T)typeof(AstronomicalAffray).GetField(Name, Private).GetValue(Game);

        private void Set(string Name, object Value) => typeof(AstronomicalAffray).GetField(Name, Private).SetValue(Game, Value);

        /// <summary>
        /// One pass of the game loop, as Game.Tick makes it: sounds are recycled, then Update.
        /// </summary>
        private void Step(float Seconds)
        {
            // Passed as a method group, so it also runs on the game thread.
            Fixture.On(FrameworkDispatcher.Update);
            // Total time stays at zero; only the elapsed span carries the step length.
            Call("Update", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(Seconds)));
        }

        private void Run(float Seconds)
        {
            // Takes steps of 1/60 s until Seconds is reached. For example, Run(0.45f) takes about
            // 27 steps, and because T adds up in float, one more step can occur near a whole
            // count.
            for (float T = 0f; T < Seconds; T += 1f / 60f)
                Step(1f / 60f);
        }

        /// <summary>
        /// A default mouse state has no button pressed.
        /// </summary>
        private void Press(params Keys[] Held) => Press(default(MouseState), Held);

        /// <summary>
        /// Each call feeds one snapshot of held keys and mouse state to HandleInputs.
        /// </summary>
        private void Press(MouseState Mouse, params Keys[] Held) => Call("HandleInputs", new KeyboardState(Held), Mouse);

        private void Reset(int Mode)
        {
            Call("ResetGame");
            Game.PreGameMode = Mode;
            // Mode timers count from the present, so a test can time a mode from the Reset onward.
            Game.LastPreGameModeTime = Game.InGameTime;
            Set("EasyMode", false);
            // Undoes easy mode and any FixedRandom left by an earlier test.
            Game.RNG.Random = new Random();
        }

        private T Add<T>(T Baddy) where T : Baddy
        {
            // Marks the baddy as started now. DoPhysics throws for a baddy whose start lies in the
            // future.
            Baddy.StartTime = Game.InGameTime;
            // Order matters: bullets scan Baddies from the front.
            Game.Baddies.AddLast(Baddy);
            return Baddy;
        }

        [Fact]
        public void StartedGameDrawsEveryStageIntoPlay()
        {
            Reset(-5);
            // R at frame 250 (about 4.2 s) comes after the title card has turned into
            // instructions. The 200 frames that follow outlast the protect and go stages, so round
            // one is in play. Draw runs on every frame, in every mode passed.
            for (int i = 0; i < 450; i++)
            {
                if (i == 250)
                    Press(Keys.R);
                Step(1f / 60f);
                Call("Draw", new GameTime());
            }
            Assert.Equal(0, Game.PreGameMode);
            Assert.Equal(5, Game.Baddies.Count);
        }

        [Fact]
        public void TitleCardGivesWayToInstructionsThatMovingOpens()
        {
            Reset(-5);
            // The title card holds through 3.9 s and has given way by 4.1 s.
            Run(3.9f);
            Assert.Equal(-5, Game.PreGameMode);
            Run(0.2f);
            Assert.Equal(-4, Game.PreGameMode);
            Press(Keys.Left);
            Assert.Equal(-3, Game.PreGameMode);
        }

        [Fact]
        public void RStartsProtectThenGoThenRoundOne()
        {
            Reset(-4);
            // Lets some in-game time pass, so the zero check below shows R resets the clock.
            Step(1f);
            var OldShip = Game.PlayerShip;
            Press(Keys.R);
            Assert.Equal(-2, Game.PreGameMode);
            Assert.NotSame(OldShip, Game.PlayerShip);
            Assert.Equal(0f, Game.InGameTime);
            Step(0.01f);
            // At 1.91 s into -2 the mode still holds, and at 2.11 s it has moved on.
            Step(1.9f);
            Assert.Equal(-2, Game.PreGameMode);
            Step(0.2f);
            Assert.Equal(-1, Game.PreGameMode);
            // -1 lasts between 0.9 s and 1.1 s.
            Step(0.9f);
            Assert.Equal(-1, Game.PreGameMode);
            Step(0.2f);
            Assert.Equal(0, Game.PreGameMode);
            Assert.Equal(1, Get<int>("RoundNumber"));
            Assert.Equal(5, Game.Baddies.Count);
            // Round one's baddies are set to start 1.5 to 2 s in the future, so they are still
            // warping in.
            Assert.All(Game.Baddies, B => Assert.InRange(B.StartTime - Game.InGameTime, 1.5f, 2f));
        }

        [Fact]
        public void KeysPushTheShipDragSlowsItAndWallsTurnItBack()
        {
            Reset(-3);
            var Ship = Game.PlayerShip;
            Press(Keys.D);
            Step(0.1f);
            Assert.True(Ship.Velo.X > 0f && Ship.Velo.Y == 0f);
            float Pushed = Ship.Velo.X;
            // A and D together cancel, so only drag acts. It slows the ship but does not reverse
            // it.
            Press(Keys.A, Keys.D);
            Step(0.1f);
            Assert.InRange(Ship.Velo.X, 0f, Pushed - 0.01f);
            // Unchecked, 0.01 s at speed 1 would carry the ship to 0.6. The wall holds it at 0.575
            // and turns it back.
            Ship.Pos = new Vector2(0.59f, 0f);
            Ship.Velo = new Vector2(1f, 0f);
            Step(0.01f);
            Assert.Equal(0.575f, Ship.Pos.X, 4);
            Assert.True(Ship.Velo.X < 0f);
        }

        [Fact]
        public void LeftButtonFiresTowardTheCursorTenTimesASecond()
        {
            Reset(-3);
            Step(0.2f);
            // Places the cursor on a world point along +X from the ship, so the shot's velocity
            // points that way.
            var Aim = Game.WorldToScreen(new Vector2(0.3f, 0f));
            var Mouse = new MouseState((int)Aim.X, (int)Aim.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            Press(Mouse);
            Step(0.05f);
            // A second press 0.05 s after the first does not fire again.
            Press(Mouse);
            var Shot = Assert.Single(Game.BulletSet.Bullets);
            Assert.True(Shot.KillsBaddy && Shot.Velo.X > 0.99f);
            // At 0.11 s after the first shot, the next one fires.
            Step(0.06f);
            Press(Mouse);
            Assert.Equal(2, Game.BulletSet.Bullets.Count);
        }

        [Fact]
        public void ChaserHuntsAndShootsThePlayerAndContactHurts()
        {
            // Past the first 0.5 s, so the Chaser may fire at once.
            Reset(-3);
            // Too soon for a Chaser to fire.
            Step(0.6f);
            var Hunter = Add(new Chaser(Game, new Vector2(0.3f, 0f), Vector2.Zero));
            Step(0.01f);
            Assert.True(Hunter.Velo.X < 0f);
            var Shot = Assert.Single(Game.BulletSet.Bullets);
            Assert.True(Shot.KillsPlayer && Shot.Velo.X < 0f);
            // Within 0.45 s the Chaser's shot reaches the ship, deals 0.05 and is gone. Another
            // 0.1 s brings the next shot.
            Run(0.45f);
            Assert.Empty(Game.BulletSet.Bullets);
            Assert.Equal(0.95f, Game.PlayerShip.Health, 4);
            Assert.Equal(0.05f, Hunter.DamageDealt, 4);
            Run(0.1f);
            Assert.Single(Game.BulletSet.Bullets);

            Reset(-3);
            Step(0.01f);
            // 0.04 apart with sizes of 0.05, the two already overlap.
            var Rammer = Add(new Baddy(Game, new Vector2(0.04f, 0f), new Vector2(-0.5f, 0f), 0.05f, 1f) { CollideDamage = 0.2f });
            Step(0.001f);
            Assert.Equal(0.8f, Game.PlayerShip.Health, 4);
            Assert.Equal(0.2f, Rammer.DamageDealt, 4);
            // Equal sizes, so the bounce hands the Rammer's velocity to the ship.
            Assert.Equal(0f, Rammer.Velo.X, 4);
            Assert.True(Game.PlayerShip.Velo.X < 0f);
        }

        [Fact]
        public void SprayerTravelsThenSpraysThenPicksANewDestination()
        {
            Reset(-3);
            Step(0.01f);
            var Spray = Add(new Sprayer(Game, new Vector2(-0.5f, 0.3f), Vector2.Zero));
            // Private Sprayer fields: where it heads, and when its current spray began (null while
            // travelling).
            FieldInfo Destination = typeof(Sprayer).GetField("Destination", Private), SprayStart = typeof(Sprayer).GetField("LastSprayStart", Private);
            // A destination to its right, so it must travel before spraying.
            Destination.SetValue(Spray, new Vector2(0.5f, 0.3f));
            Step(0.01f);
            Assert.True(Spray.Velo.X > 0f);
            Assert.Null(SprayStart.GetValue(Spray));
            Assert.Empty(Game.BulletSet.Bullets);
            // Arrival starts a spray at the current in-game time.
            Spray.Pos = new Vector2(0.5f, 0.3f);
            Step(0.01f);
            Assert.Equal(Game.InGameTime, (float?)SprayStart.GetValue(Spray));
            Step(0.1f);
            Assert.True(Assert.Single(Game.BulletSet.Bullets).KillsPlayer);
            // After 4 s the spray is over and a new destination has been drawn.
            Step(4f);
            Assert.Null(SprayStart.GetValue(Spray));
            Assert.NotEqual(new Vector2(0.5f, 0.3f), (Vector2)Destination.GetValue(Spray));
        }

        [Fact]
        public void KilledBaddiesAreWeighedAndTheNextRoundMutatesThem()
        {
            Reset(0);
            Step(0.01f);
            // 2.11 s in, round one has begun.
            Step(2.1f);
            Assert.Equal(1, Get<int>("RoundNumber"));
            foreach (var B in Game.Baddies)
            {
                // Every baddy started, dead and red, with the first credited 0.1 damage.
                B.StartTime = 0f;
                B.Health = 0f;
                B.ShipColor = Color.Red;
            }
            Game.Baddies.First.Value.DamageDealt = 0.1f;
            // This step removes the dead baddies.
            Step(0.01f);
            Assert.Empty(Game.Baddies);
            Step(0.01f);
            // Weights are running totals. The first entry is its 0.1 damage plus 0.005, and the
            // four others add 0.02 between them, for a total of 0.125.
            Assert.Equal(0.105f, Get<List<Tuple<float, Baddy>>>("BaddyCumulatives")[0].Item1, 4);
            Assert.Equal(0.125f, Get<float>("TotalBaddyCumulatives"), 4);
            // Draws of 0.5 make no slot fresh and shift no colour.
            Game.RNG.Random = new FixedRandom(0.5);
            // The next round begins after about 2 s: not at 1.91 s, but by 2.11 s.
            Step(1.9f);
            Assert.Equal(1, Get<int>("RoundNumber"));
            Step(0.2f);
            Assert.Equal(2, Get<int>("RoundNumber"));
            Assert.Equal(5, Game.Baddies.Count);
            // Each is a mutation of a red parent, and no colour shift keeps it red.
            Assert.All(Game.Baddies, B => Assert.Equal(Color.Red, B.ShipColor));
        }

        [Fact]
        public void EscPausesAndResumesAndRWhilePausedReturnsToInstructions()
        {
            Reset(0);
            Step(0.1f);
            Press(Keys.Escape);
            Assert.True(Get<bool>("paused"));
            float Time = Game.InGameTime;
            // While paused, in-game time does not advance.
            Step(1f);
            Assert.Equal(Time, Game.InGameTime);
            Press(Keys.Escape);
            Assert.False(Get<bool>("paused"));
            Step(0.01f);
            // Pauses again, so R below acts on a paused game.
            Press(Keys.Escape);
            Press(Keys.R);
            Assert.Equal(-3, Game.PreGameMode);
            Assert.False(Get<bool>("paused"));
        }

        [Fact]
        public void DeathExplodesThenHoldsTheDeadPauseUntilR()
        {
            Reset(0);
            Step(0.01f);
            Game.PlayerShip.Health = 0f;
            // The death step fills the bullet set with 400 explosion bullets.
            Step(0.01f);
            Assert.Equal(400, Game.BulletSet.Bullets.Count);
            // The dead pause arrives between 2.91 s and 3.11 s after death.
            Step(2.9f);
            Assert.False(Get<bool>("paused"));
            Step(0.2f);
            Assert.True(Get<bool>("paused"));
            // Escape cannot lift the dead pause; only R does.
            Press(Keys.Escape);
            Assert.True(Get<bool>("paused"));
            Press(Keys.R);
            Assert.Equal(-3, Game.PreGameMode);
        }

        [Fact]
        public void CtrlAltRStartsEasyModeWithWeakerFreshBaddies()
        {
            Reset(-5);
            // Works from the title card and skips straight to -2.
            Press(Keys.LeftControl, Keys.LeftAlt, Keys.R);
            Assert.Equal(-2, Game.PreGameMode);
            Assert.True(Get<bool>("EasyMode"));
            // A draw of 0.1 makes a Sprayer, one of 0.9 a Chaser.
            Game.RNG.Random = new FixedRandom(0.1);
            Call("MakeFreshBaddy");
            Game.RNG.Random = new FixedRandom(0.9);
            Call("MakeFreshBaddy");
            var Spray = (Sprayer)Game.Baddies.First.Value;
            var Hunter = (Chaser)Game.Baddies.Last.Value;
            // The easy-mode values of each fresh baddy.
            Assert.Equal((0.2f, 0.01f), (Spray.TimeBetweenShots, Spray.BulletDamage));
            Assert.Equal((0.6f, 0.01f), (Hunter.InternalForce, Hunter.BulletDamage));

            Step(0.01f);
            Game.PreGameMode = -3;
            // A plain R from instructions turns easy mode off again.
            Press(Keys.R);
            Assert.False(Get<bool>("EasyMode"));

            Step(0.01f);
            Game.PreGameMode = 0;
            Set("paused", true);
            // Right-hand modifiers work too, even mid-play and paused, and they unpause.
            Press(Keys.RightControl, Keys.RightAlt, Keys.R);
            Assert.Equal(-2, Game.PreGameMode);
            Assert.True(Get<bool>("EasyMode"));
            Assert.False(Get<bool>("paused"));
        }

        [Fact]
        public void BulletsExpireLeaveTheRoomAndHitOnlyTheFirstStartedBaddy()
        {
            Reset(-3);
            var Bullets = Game.BulletSet;
            var First = Add(new Baddy(Game, new Vector2(0.3f, 0f), Vector2.Zero, 0.05f, 1f));
            var Second = Add(new Baddy(Game, new Vector2(0.3f, 0.03f), Vector2.Zero, 0.05f, 1f));
            // Hits nothing; it only carries a last time of 0.5.
            Bullets.NewBullet(new Vector2(0f, 0.3f), Vector2.Zero, 0.02f, false, false, 0f, Color.White, 0.5f);
            // Moving right from 0.59, it leaves the room within the 0.02 s update.
            Bullets.NewBullet(new Vector2(0.59f, 0f), new Vector2(1f, 0f), 0.02f, false, true, 0.1f, Color.White);
            // Sits 0.015 from each baddy, touching both, and credits the player ship with the
            // damage it deals.
            Bullets.NewBullet(new Vector2(0.3f, 0.015f), Vector2.Zero, 0.02f, false, true, 0.1f, Color.White, null, Game.PlayerShip);
            Bullets.Update(0.02f);
            // Only the bullet with the last time survives.
            Assert.Equal(0.5f, Assert.Single(Bullets.Bullets).DeathTime);
            Assert.Equal(0.9f, First.Health, 4);
            Assert.Equal(1f, Second.Health);
            Assert.Equal(0.1f, Game.PlayerShip.DamageDealt, 4);
            // Past its last time of 0.5, so the next update drops it.
            Game.InGameTime = 0.6f;
            Bullets.Update(0f);
            Assert.Empty(Bullets.Bullets);

            // A baddy still warping in ends the scan, so the one after it is not hit either.
            First.StartTime = 1f;
            // Placed on Second, which has started, behind the unstarted First.
            Bullets.NewBullet(Second.Pos, Vector2.Zero, 0.02f, false, true, 0.1f, Color.White);
            Bullets.Update(0f);
            Assert.Single(Bullets.Bullets);
            Assert.Equal(1f, Second.Health);
        }

        [Fact]
        public void PhysicsThrowsBeforeStartAndACornerBouncePlaysOneSound()
        {
            Reset(-3);
            var Ship = new Baddy(Game, new Vector2(0.59f, 0.44f), new Vector2(1f, 1f), 0.05f, 1f) { StartTime = 1f };
            // Runs on the test thread because it throws before any sound or state is touched.
            Assert.Throws<Exception>(() => Ship.DoPhysics(0.01f));
            Ship.StartTime = 0f;
            // MonoGame's private list of sound instances now playing, counted before and after to
            // see how many sounds one bounce starts.
            var Playing = (IList)typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool")
                .GetField("_playingInstances", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            int Before = Playing.Count;
            // Moving into the corner, both walls are hit in one step, yet the count rises by one.
            Fixture.On(() => Ship.DoPhysics(0.01f));
            Assert.Equal(Before + 1, Playing.Count);
            Assert.True(Ship.Velo.X < 0f && Ship.Velo.Y < 0f);
        }

        [Fact]
        public void CirclesTouchByDiametersAndBouncesKeepMomentumAndPartExactly()
        {
            // Sizes are diameters: centres 0.5 apart touch at sizes of 0.5, and 0.51 apart do not.
            Assert.NotNull(AstronomicalAffray.IntersectCircles(Vector2.Zero, 0.5f, new Vector2(0.5f, 0f), 0.5f));
            Assert.Null(AstronomicalAffray.IntersectCircles(Vector2.Zero, 0.5f, new Vector2(0.51f, 0f), 0.5f));
            // Flips the component along the normal (1, 0), so (2, 3) becomes (-2, 3).
            Assert.Equal(new Vector2(-2f, 3f), AstronomicalAffray.ReflectVec(new Vector2(1f, 0f), new Vector2(2f, 3f)));

            Reset(-3);
            var Light = new Baddy(Game, Vector2.Zero, new Vector2(1f, 0f), 0.1f, 1f);
            var Heavy = new Baddy(Game, new Vector2(0.05f, 0.02f), new Vector2(-0.5f, 0f), 0.2f, 1f);
            // Mass goes as size squared: 0.1² = 0.01 and 0.2² = 0.04.
            Vector2 Momentum = Light.Velo * 0.01f + Heavy.Velo * 0.04f;
            Game.BounceShips(Light, Heavy);
            // The bounce parts them to exactly the mean of their sizes, (0.1 + 0.2) / 2.
            Assert.Equal(0.15f, (Heavy.Pos - Light.Pos).Length(), 5);
            Vector2 After = Light.Velo * 0.01f + Heavy.Velo * 0.04f;
            Assert.Equal(Momentum.X, After.X, 5);
            Assert.Equal(Momentum.Y, After.Y, 5);
            Assert.True(Light.Velo.X < 0f);

            // Two baddies meeting in the arena part once a frame, not bounce back into each other.
            var Left = Add(new Baddy(Game, new Vector2(0f, 0.3f), new Vector2(1f, 0f), 0.05f, 1f));
            var Right = Add(new Baddy(Game, new Vector2(0.04f, 0.3f), new Vector2(-1f, 0f), 0.05f, 1f));
            Step(0.001f);
            Assert.True(Left.Velo.X < 0f && Right.Velo.X > 0f);
        }

        [Fact]
        public void MutationParentIsPickedByRunningTotalsAndSomeSlotsStayFresh()
        {
            Reset(-3);
            var Small = new Baddy(Game, Vector2.Zero, Vector2.Zero, 0.01f, 1f);
            var Large = new Baddy(Game, Vector2.Zero, Vector2.Zero, 0.03f, 1f);
            // Running totals: Small covers up to 0.005 and Large covers up to 0.11.
            var Totals = new List<Tuple<float, Baddy>> { Tuple.Create(0.005f, Small), Tuple.Create(0.11f, Large) };
            Set("BaddyCumulatives", Totals);
            Set("TotalBaddyCumulatives", 0.11f);
            // The example in MakeMutatedBaddy's comment: a sample of 0.05 picks the second.
            Game.RNG.Random = new FixedRandom(0.05 / 0.11);
            Call("MakeMutatedBaddy");
            // A sample of 0.05 lies past 0.005, so Large, of size 0.03, is the parent.
            Assert.Equal(0.03f, Assert.Single(Game.Baddies).Size);

            // A draw of 0.1 falls under the 0.2 chance of a fresh baddy, a Sprayer at that draw.
            Game.RNG.Random = new FixedRandom(0.1);
            Call("NewRound");
            // NewRound adds five fresh Sprayers after the one mutated baddy already in the list.
            Assert.Equal(6, Game.Baddies.Count);
            Assert.All(Game.Baddies.Skip(1), B => Assert.IsType<Sprayer>(B));

            Set("BaddyCumulatives", Totals);
            Set("TotalBaddyCumulatives", 1f);
            Game.RNG.Random = new FixedRandom(0.5);
            // A total of 1 makes the sample 0.5, past the last running total of 0.11, so no parent
            // is found.
            Assert.Throws<Exception>(() => Call("MakeMutatedBaddy"));
        }

        [Fact]
        public void MutationsCopyScaleAndKeepTheirBounds()
        {
            Reset(-3);
            // Draws of 0 give every factor its lowest, 1/1.2, and every colour shift -50.
            Game.RNG.Random = new FixedRandom(0.0);
            var Parent = new Chaser(Game, Vector2.Zero, Vector2.Zero) { Size = 0.021f, BulletDamage = 0.07f, ShipColor = new Color(200, 100, 50) };
            var Child = (Chaser)Parent.MakeMutation(Vector2.Zero, Vector2.Zero);
            // Size is floored at 0.02, so the real factor is 0.02/0.021, not 1/1.2.
            float Floor = 0.02f / 0.021f;
            Assert.Equal(0.021f, Parent.Size);
            Assert.Equal(0.02f, Child.Size, 5);
            // Health scales by the square of the size factor that was actually applied.
            Assert.Equal(Parent.StartHealth * Floor * Floor, Child.Health, 5);
            // At a draw of 0, the bullet damage of 0.07 comes through unchanged.
            Assert.Equal(0.07f, Child.BulletDamage);
            Assert.Equal(Parent.Inaccuracy / 1.2f, Child.Inaccuracy, 5);
            // Force and air resistance change together, keeping their ratio.
            Assert.Equal(Parent.InternalForce / Parent.AirResistanceFactor, Child.InternalForce / Child.AirResistanceFactor, 5);
            // (150, 50, -50) over its largest channel.
            Assert.Equal(new Color(255, 85, 0), Child.ShipColor);

            // At a draw of 1, every factor is at its highest, 1.2.
            Game.RNG.Random = new FixedRandom(1.0);
            var Spray = new Sprayer(Game, Vector2.Zero, Vector2.Zero) { TimeBetweenShots = 0.3f };
            var Offspring = (Sprayer)Spray.MakeMutation(Vector2.Zero, Vector2.Zero);
            Assert.Equal(0.3f, Offspring.TimeBetweenShots);
            // 1.2 squared, 1.44, applied to health.
            Assert.Equal(Spray.StartHealth * 1.44f, Offspring.Health, 5);
            // Damage goes the other way, divided by 1.2 at the top draw.
            Assert.Equal(Spray.BulletDamage / 1.2f, Offspring.BulletDamage, 5);
        }

        [Fact]
        public void EscBeforePlayAndRDuringGoChangeNothing()
        {
            Reset(-3);
            // Escape does nothing before play starts.
            Press(Keys.Escape);
            Assert.False(Get<bool>("paused"));
            Game.PreGameMode = -1;
            var Ship = Game.PlayerShip;
            Step(0.01f);
            // R during Go neither restarts nor replaces the ship.
            Press(Keys.R);
            Assert.Equal(-1, Game.PreGameMode);
            Assert.Same(Ship, Game.PlayerShip);
        }
    }
}
