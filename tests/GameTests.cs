/*
 * Runs the game through TestGame's Run, in normal mode or, with true, in zoom mode, and passes
 * each test a handle whose Tap and Step send a touch and advance time. Results are read from
 * private fields through Get. The tests cover start-up, tapping through animations, the progress
 * star, panning by arrows and by animation events, sound repeats, the draw rate, hit boxes and
 * move button placement. AddFigure writes an SCML file and loads it through the game's own private
 * loader, so a test can cover a case that no shipped figure has.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpriterDotNet;
using SpriterDotNet.MonoGame;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;
using static EldaVan.Nana.Tests.TestGame;

namespace EldaVan.Nana.Tests
{
    /// <summary>
    /// Window points of the figures in src/Content/Misc: the scene is drawn at half size, and in
    /// zoom mode at full size from (400, 300).
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Figure indices as game.Asset takes them; each test pairs one with a window point over
        /// it, such as (56, 66) for Hai and (606, 286) for Frosch.
        /// </summary>
        private const int Hai = 0, Taucher = 2, BootInFahrt = 4, Frosch = 18;

        private static MonoGameAnimatorAdvanced Animator(TestGame game, int figure)
        {
            // Reads the figure's private animator field, so the test sees the animation the game
            // itself runs.
            return Get<MonoGameAnimatorAdvanced>(game.Asset(figure), "animator");
        }

        /// <summary>
        /// Loads a figure as the game loads its own: a 64 px box at background point (1070, 640), in
        /// an idle animation and the given ones. Its index is 33.
        /// </summary>
        private static void AddFigure(TestGame game, string name, string animations)
        {
            // Spriter's Y grows upward and the animator negates it on screen, so y=-640 is
            // background row 640. The object sets no pivot, so it takes obj_info's 0, 1, which
            // makes (1070, 640) the box's top-left corner.
            string box = "<timeline name=\"\" object_type=\"box\"><key><object x=\"1070\" y=\"-640\"/></key></timeline>";
            // The path Misc/name passed below finds this file under the build's Content folder.
            // Each BOX in the given animations becomes the same box timeline, so every animation
            // keeps the hit box.
            File.WriteAllText(Path.Combine(System.AppContext.BaseDirectory, "Content", "Misc", name + ".scml"),
                "<spriter_data><entity name=\"" + name + "\"><obj_info name=\"\" type=\"box\" w=\"64\" h=\"64\"/><animation name=\"idle\" length=\"1000\">" + box
                + "</animation>" + animations.Replace("BOX", box) + "</entity></spriter_data>");
            // The private loader is called with the argument 1f; the 33 figures loaded at start
            // fill indices 0 to 32, so the new one is 33.
            typeof(NanaGame1).GetMethod("LoadTouchableAsset", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game.Game, new object[] { "Misc/" + name, 1f });
        }

        [Fact]
        public void StartLoadsAndLeavesTheLoadingScreen()
        {
            Run(false, game =>
            {
                // 33 figures load but only 32 count toward progress, and none is touched yet.
                Assert.Equal(33, Get<List<TouchableAsset>>(game.Game, "TouchableAssets").Count);
                var progress = Get<ProgressManager>(game.Game, "progressManager");
                Assert.Equal(0, Get<int>(progress, "touchedAssetsCount"));
                Assert.Equal(32, Get<int>(progress, "relevantTouchableAssetCount"));
            });
        }

        [Fact]
        public void TapPlaysTheNextAnimationAndCyclesBack()
        {
            Run(false, game =>
            {
                var hai = Animator(game, Hai);
                game.Tap(56, 66);
                Assert.Equal("play", hai.CurrentAnimation.Name);
                // Within 600 ms Hai's play animation ends and it is back in idle.
                game.Step(600);
                Assert.Equal("idle", hai.CurrentAnimation.Name);

                var boot = Animator(game, BootInFahrt);
                game.Tap(386, 66);
                Assert.Equal("play", boot.CurrentAnimation.Name);
                // A tap while play is still running does not move on to the next animation.
                game.Tap(386, 66);
                Assert.Equal("play", boot.CurrentAnimation.Name);
                game.Step(750);
                // After play has run 750 ms the next tap starts sail, and sail in turn ends in
                // idle.
                game.Tap(386, 66);
                Assert.Equal("sail", boot.CurrentAnimation.Name);
                game.Step(750);
                Assert.Equal("idle", boot.CurrentAnimation.Name);

                // (5, 5) hits no figure, and every figure is idle.
                game.Tap(5, 5);
                for (int figure = 0; figure < 33; figure++)
                {
                    Assert.Equal("idle", Animator(game, figure).CurrentAnimation.Name);
                }

                // A figure with a single animation plays it again.
                AddFigure(game, "OneAnimation", "");
                game.Step(500);
                // (551, 336) is the centre of the new box at half size: (1070 + 32) / 2 and (640 +
                // 32) / 2.
                game.Tap(551, 336);
                // Without a restart, idle would be past 500 ms after the step; a Time of 16 shows
                // it started again from 0.
                Assert.Equal(16, Animator(game, 33).Time);
            });
        }

        [Fact]
        public void ProgressCountsExploredFiguresAndFinishes()
        {
            Run(false, game =>
            {
                var progress = Get<ProgressManager>(game.Game, "progressManager");
                var star = Get<MonoGameAnimatorAdvanced>(progress, "animator");
                game.Tap(56, 66);
                Assert.Equal(1, Get<int>(progress, "touchedAssetsCount"));
                Assert.Equal("1_star", star.CurrentAnimation.Name);

                // A 7 by 5 grid of taps 110 points apart, from x 56 to 716 and y 66 to 506; its 35
                // taps raise the count only from 1 to 31.
                for (int column = 0; column < 7; column++)
                {
                    for (int row = 0; row < 5; row++)
                    {
                        game.Tap(56 + 110 * column, 66 + 110 * row);
                    }
                }
                game.Step(1100);
                Assert.Equal(31, Get<int>(progress, "touchedAssetsCount"));
                Assert.Equal("1_star", star.CurrentAnimation.Name);

                // (386, 66) is BootInFahrt, already tapped once by the grid; only this later tap
                // brings the count to 32, the relevant total.
                game.Tap(386, 66);
                Assert.Equal(32, Get<int>(progress, "touchedAssetsCount"));
                // With all 32 counted, the star reaches its fade-in within a second and its finish
                // a second later.
                game.Step(1000);
                Assert.Equal("2_finishFadeIn", star.CurrentAnimation.Name);
                game.Step(1000);
                Assert.Equal("3_finish", star.CurrentAnimation.Name);
            });
        }

        [Fact]
        public void ZoomArrowsPanTheView()
        {
            Run(true, game =>
            {
                var arrows = Get<List<MoveButton>>(game.Game, "moveButtons");
                // Zoom mode starts with the view at (400, 300) and every arrow active.
                Assert.Equal(new Vector2(400, 300), game.View);
                Assert.All(arrows, arrow => Assert.True(arrow.Active));

                // The right arrow lies over Frosch.
                game.Tap(790, 290);
                // The arrow takes the tap, so Frosch under it stays idle, and every arrow is
                // inactive while the view pans.
                Assert.Equal("idle", Animator(game, Frosch).CurrentAnimation.Name);
                Assert.All(arrows, arrow => Assert.False(arrow.Active));
                game.Step(368);
                // 400 * sin(pi / 4) is about 282.84, so 368 ms into the 400-point move the view is
                // near X 682.84.
                Assert.Equal(400 + 400 * System.Math.Sin(System.Math.PI / 4), game.View.X, 0.01);
                game.Step(400);
                // By 768 ms the pan has ended at (800, 300), where arrows[1] stays inactive and
                // arrows[0] is active again.
                Assert.Equal(new Vector2(800, 300), game.View);
                Assert.False(arrows[1].Active);
                Assert.True(arrows[0].Active);

                // The same tap now leaves the view at (800, 300).
                game.Tap(790, 290);
                game.Step(800);
                Assert.Equal(new Vector2(800, 300), game.View);
            });
        }

        [Fact]
        public void AnimationPansTheZoomedViewOnlyWhenItHasNotMoved()
        {
            Run(true, game =>
            {
                // At view (400, 300) the window point (372, 272) is background (772, 572); that
                // figure's animation pans the view to (700, 500).
                game.Tap(372, 272);
                game.Step(1200);
                Assert.Equal(new Vector2(700, 500), game.View);

                // At view (700, 500), (72, 72) is again background (772, 572), so the same figure
                // starts. The tap at (16, 300) then moves the view 400 points left, and the
                // animation's own pan is skipped, so the view ends at (300, 500).
                game.Tap(72, 72);
                game.Step(50);
                game.Tap(16, 300);
                game.Step(1200);
                Assert.Equal(new Vector2(300, 500), game.View);
            });
            Run(false, game =>
            {
                // Outside zoom mode Taucher's animation starts, yet the view stays at zero.
                game.Tap(386, 286);
                Assert.Equal("play", Animator(game, Taucher).CurrentAnimation.Name);
                game.Step(1200);
                Assert.Equal(Vector2.Zero, game.View);
            });
            // An event with no X and Y variables pans to the view's origin.
            Run(true, game =>
            {
                AddFigure(game, "EventWithoutVars", "<animation name=\"play\" length=\"600\" looping=\"false\">BOX<eventline name=\"move\"><key time=\"300\"/></eventline></animation>");
                // (702, 372) is the new box's centre in zoom mode: background (1102, 672) minus
                // the view (400, 300).
                game.Tap(702, 372);
                game.Step(1200);
                Assert.Equal(Vector2.Zero, game.View);
            });
        }

        [Fact]
        public void SoundPlaysOncePerKeyOfItsFile()
        {
            Run(false, game =>
            {
                var frosch = Animator(game, Frosch);
                // soundsPlayed is read as a plain IList. The local Play calls PlaySound directly
                // with a 20 ms clip (882 bytes of 16-bit mono at 22050 Hz) under the given name.
                var played = Get<IList>(frosch, "soundsPlayed");
                MethodInfo playSound = typeof(MonoGameAnimatorAdvanced).GetMethod("PlaySound", BindingFlags.Instance | BindingFlags.NonPublic);
                void Play(string name, SpriterSound info) => playSound.Invoke(frosch, new object[] { new SoundEffect(new byte[882], 22050, AudioChannels.Mono) { Name = name }, info });

                game.Tap(606, 286);
                // At the tap the sound key is not yet reached; 100 ms later it has played once.
                Assert.Empty(played);
                game.Step(100);
                Assert.Single(played);
                SpriterSound key = frosch.CurrentAnimation.Soundlines[0].Keys[0].SoundObject;
                // A clip named Blank.wav for the same key adds nothing while Other.wav adds an
                // entry, so a repeat is judged by the clip's Name.
                Play("Blank.wav", key);
                Assert.Single(played);
                Play("Other.wav", key);
                Assert.Equal(2, played.Count);
                // By 300 ms later another sound has been added.
                game.Step(300);
                Assert.Equal(3, played.Count);

                // Play restarts the animation and empties the list.
                frosch.Play("play");
                Assert.Empty(played);
            });
        }

        [Fact]
        public void DrawRateCountsTheDrawsOfTheLastSecond()
        {
            // Five draws, each followed by 240 ms, bring the clock to 1200 ms; the draws at 0 to
            // 960 fall in the first second, so DrawRate is 5.
            var stats = new Stats();
            for (int i = 0; i < 5; i++)
            {
                stats.OnDraw();
                stats.OnUpdate(240);
            }
            Assert.Equal(5, stats.DrawRate);
            for (int i = 0; i < 3; i++)
            {
                stats.OnDraw();
            }
            // Three draws and 700 ms reach 1900 ms, still inside the second second, so the rate
            // stays 5; 200 ms more passes 2000 ms, and the rate becomes that second's 3 draws.
            stats.OnUpdate(700);
            Assert.Equal(5, stats.DrawRate);
            stats.OnUpdate(200);
            Assert.Equal(3, stats.DrawRate);
        }

        [Fact]
        public void HitTestTakesEdgesAndAnswersNextForAnUnnamedBox()
        {
            Run(false, game =>
            {
                var hai = Animator(game, Hai);
                // (80, 100) and (144, 164) are opposite corners of Hai's box and both hit it. Half
                // a point past either gives an empty name, and the unnamed box answers NEXT.
                Assert.Equal("NEXT", hai.getCollisionBoxName(new Vector2(80, 100)));
                Assert.Equal("NEXT", hai.getCollisionBoxName(new Vector2(144, 164)));
                Assert.Equal("", hai.getCollisionBoxName(new Vector2(144.5f, 164)));
                Assert.Equal("", hai.getCollisionBoxName(new Vector2(80, 99.5f)));
            });
        }

        [Fact]
        public void MoveButtonIsPlacedByItsAlignment()
        {
            Run(false, game =>
            {
                var texture = new Texture2D(game.Game.GraphicsDevice, 64, 32);
                var screen = new Box { Point1 = new Vector2(-1, -1), Point2 = new Vector2(-1, 1), Point3 = new Vector2(1, 1), Point4 = new Vector2(1, -1) };
                // The position (100, 100) is the point of the 64 by 32 texture that the alignment
                // names. TopRight puts the top-right corner there, so left is 100 - 64 = 36;
                // Center puts the middle there, giving (68, 84).
                var expected = new (Global.Alignment, int left, int top)[]
                {
                    (Global.Alignment.TopLeft, 100, 100), (Global.Alignment.Top, 68, 100), (Global.Alignment.TopRight, 36, 100),
                    (Global.Alignment.Left, 100, 84), (Global.Alignment.Center, 68, 84), (Global.Alignment.Right, 36, 84),
                    (Global.Alignment.BottomLeft, 100, 68), (Global.Alignment.Bottom, 68, 68), (Global.Alignment.BottomRight, 36, 68)
                };
                foreach (var (alignment, left, top) in expected)
                {
                    var button = new MoveButton(new Vector2(100, 100), texture, alignment, screen);
                    button.Update(0, Vector2.Zero);
                    // Both the top-left corner and the far corner at left + 64, top + 32 hit,
                    // while one point left of or above the button misses.
                    Assert.True(button.CheckAction(new Vector2(left, top)), alignment.ToString());
                    Assert.True(button.CheckAction(new Vector2(left + 64, top + 32)), alignment.ToString());
                    Assert.False(button.CheckAction(new Vector2(left - 1, top)), alignment.ToString());
                    Assert.False(button.CheckAction(new Vector2(left, top - 1)), alignment.ToString());
                }
            });
        }
    }
}
