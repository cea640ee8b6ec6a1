/*
 * Runs a fixed-size landscape touch scene: a scaled background with many Spriter-animated
 * touchable assets, a progress counter and, in zoom mode, navigation buttons that pan a magnified
 * view. LoadContent shows a logo and a progress bar while loadingContentAction builds the shared
 * Global content, assets and matrices on a background task; the volatile isLoading flag keeps
 * Update and Draw away from game logic until that task ends. Each frame, taps become asset actions
 * or pans, and asset events can also request a pan. A pan eases moveCurrentPosition from moveStart
 * to moveEnd, and that offset feeds both drawing and touch mapping.
 */
using EldaVan.Nana;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SpriterDotNet;
using SpriterDotNet.MonoGame;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EldaVan.Nana
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class NanaGame1 : Game
    {
        private static readonly string ContentRootDirectory = "Content";
        private static readonly string FontName = "Status";

        /// <summary>
        /// When true, the background is drawn at twice its fitted size and the view pans by buttons
        /// or asset events; when false, no move buttons exist and asset pan requests are ignored.
        /// </summary>
        private bool zoomMode;

        private readonly GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        /// <summary>
        /// Stretches background pixels to the window, times zoomModeScale, so all scene coordinates
        /// are in background pixels.
        /// </summary>
        private Matrix scaleMatrix;
        private List<MoveButton> moveButtons;
        /// <summary>
        /// Current pan offset in background pixels, eased each frame between moveStart and moveEnd
        /// and passed to assets so their events can tell whether the view moved.
        /// </summary>
        private Vector2 moveCurrentPosition;
        private Matrix moveMatrix;
        private Vector2 moveEnd;
        private Vector2 moveStart;
        private Vector2 zoomPosition = Vector2.Zero;
        private float moveProgress;
        private float zoomModeScale;
        private SpriteFont spriteFont;
        private Texture2D background;
        private Texture2D whiteDotTexture;

        private List<TouchableAsset> TouchableAssets;
        /// <summary>
        /// Pan step divisor: each button moves the view by a quarter of the background size, and
        /// the same value is added to the pan limits.
        /// </summary>
        private int screenParts = 4;

        private ProgressManager progressManager;

        private int loadingProgress;
        private ExitGameAction exitAction;
        private Texture2D logo;
        private volatile bool isLoading;

        private readonly Stats stats = new Stats();

        public NanaGame1(ExitGameAction exitAction, bool zoomMode = false)
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            graphics.PreferredBackBufferWidth = Global.WindowWidth;
            graphics.PreferredBackBufferHeight = Global.WindowHeight;
            graphics.ToggleFullScreen();

            Content.RootDirectory = ContentRootDirectory;

            // With a variable time step, Update gets the real elapsed time, which the animation
            // and pan code scale by.
            IsFixedTimeStep = false;

            this.zoomMode = zoomMode;

            this.exitAction = exitAction;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        #region Loading

        private void LoadTouchableAssets()
        {
            TouchableAssets = new List<TouchableAsset>();
            // The list starts at 10 and each of the 33 loads adds 2, reaching 76 before the final
            // jump to 95.
            loadingProgress = 10;
            LoadTouchableAsset("Misc/Hai");
            LoadTouchableAsset("Misc/Delphine");
            LoadTouchableAsset("Misc/Taucher");
            LoadTouchableAsset("Misc/Steine");
            LoadTouchableAsset("Misc/BootInFahrt", 0.8f);
            LoadTouchableAsset("Misc/Schildkroete");
            LoadTouchableAsset("Misc/Rainbow");
            LoadTouchableAsset("Misc/WolkenUndSonne");
            LoadTouchableAsset("Misc/BallonMoving");
            LoadTouchableAsset("Misc/AmeisenUndSo");
            LoadTouchableAsset("Misc/BewegendeMaus");
            LoadTouchableAsset("Misc/BallUmsZelt");
            LoadTouchableAsset("Misc/ZeltUndZ");
            LoadTouchableAsset("Misc/FeuerUndQualm");
            LoadTouchableAsset("Misc/SchneckeUndGras");
            LoadTouchableAsset("Misc/EimerUndFisch");
            LoadTouchableAsset("Misc/RettungsringAnimation");
            LoadTouchableAsset("Misc/LangweilerAmSteg");
            LoadTouchableAsset("Misc/Frosch");
            LoadTouchableAsset("Misc/SeeroseImTeich");
            LoadTouchableAsset("Misc/FischImTeich");
            LoadTouchableAsset("Misc/BankMitPaerchen");
            LoadTouchableAsset("Misc/BallKick");
            LoadTouchableAsset("Misc/PlayKids");
            LoadTouchableAsset("Misc/DrachenPunk");
            LoadTouchableAsset("Misc/BaumUndSpinne");
            LoadTouchableAsset("Misc/BienenImBaum");
            LoadTouchableAsset("Misc/Dekorationen");
            LoadTouchableAsset("Misc/UhuImBaum");
            LoadTouchableAsset("Misc/VogelMitNest");
            LoadTouchableAsset("Misc/BuschSchmetterling");
            LoadTouchableAsset("Misc/MaulwurfAufWiese");
            LoadTouchableAsset("Misc/MusikerZelt");
            loadingProgress = 95;
        }

        /// <summary>
        /// Subscribes to the asset's pan requests before listing it, so events raised in later
        /// updates reach OnTriggeredMove.
        /// </summary>
        private void LoadTouchableAsset(string scmlPath, float speed = 1)
        {
            TouchableAsset asset = new TouchableAsset(scmlPath, speed);
            asset.EventMove += OnTriggeredMove;
            TouchableAssets.Add(asset);
            loadingProgress += 2;
        }

        /// <summary>
        /// Runs on the background task started in LoadContent. Global content and device are set
        /// first because the assets and progress display load through them; isLoading is cleared
        /// only at the end, so the frame loop starts using the fields once all are built.
        /// </summary>
        private void loadingContentAction()
        {
            Global.Content = Content;
            Global.GraphicsDevice = GraphicsDevice;

            spriteFont = Content.Load<SpriteFont>(FontName);
            loadingProgress = 5;

            background = Content.Load<Texture2D>("Background");
            loadingProgress = 10;

            LoadTouchableAssets();

            zoomModeScale = 1;
            if (zoomMode)
            {
                zoomModeScale = 2;
            }

            loadingProgress = 90;
            // Fits the background to the window, then multiplies by the zoom factor; a 2048-wide
            // background in a 1024-wide window gives 2 * 1024 / 2048 = 1, so half the width is
            // visible.
            float scale_x = zoomModeScale * Global.WindowWidth / background.Width;
            float scale_y = zoomModeScale * Global.WindowHeight / background.Height;
            scaleMatrix = Matrix.CreateScale(scale_x, scale_y, 1f);

            moveStart = Vector2.Zero;
            moveEnd = moveStart;
            moveProgress = 1;

            moveButtons = new List<MoveButton>();
            if (zoomMode)
            {
                // Corners of the allowed pan range: from 0 up to background size minus the visible
                // part plus screenParts, e.g. 2048 - 2048 / 2 + 4 = 1028.
                Box box = new Box
                {
                    Point1 = Vector2.Zero,
                    Point2 = new Vector2(background.Width - (background.Width / zoomModeScale) + screenParts, 0),
                    Point3 = new Vector2(background.Width - (background.Width / zoomModeScale) + screenParts, background.Height - (background.Height / zoomModeScale) + screenParts),
                    Point4 = new Vector2(0, background.Height - (background.Height / zoomModeScale) + screenParts)
                };
                MoveButton moveButton = new MoveButton(new Vector2(0, Global.WindowHeight / 2), Content.Load<Texture2D>("NavButtonLeft"), Global.Alignment.Left, box);
                // Integer division gives the step; a 2048-wide background pans 512 pixels per tap.
                moveButton.moveVector = new Vector2(-(background.Width / screenParts), 0);
                moveButtons.Add(moveButton);

                moveButton = new MoveButton(new Vector2(Global.WindowWidth, Global.WindowHeight / 2), Content.Load<Texture2D>("NavButtonRight"), Global.Alignment.Right, box);
                moveButton.moveVector = new Vector2((background.Width / screenParts), 0);
                moveButtons.Add(moveButton);

                moveButton = new MoveButton(new Vector2(Global.WindowWidth / 2, 0), Content.Load<Texture2D>("NavButtonUp"), Global.Alignment.Top, box);
                moveButton.moveVector = new Vector2(0, -(background.Height / screenParts));
                moveButtons.Add(moveButton);

                moveButton = new MoveButton(new Vector2(Global.WindowWidth / 2, Global.WindowHeight), Content.Load<Texture2D>("NavButtonDown"), Global.Alignment.Bottom, box);
                moveButton.moveVector = new Vector2(0, (background.Height / screenParts));
                moveButtons.Add(moveButton);

                moveStart = new Vector2(background.Width / screenParts, background.Height / screenParts);
                moveEnd = moveStart;
            }
            loadingProgress = 95;
            // Built after the assets because it counts the relevant ones once, at construction.
            progressManager = new ProgressManager(TouchableAssets);
            loadingProgress = 100;
            isLoading = false;
        }

        /// <summary>
        /// Loads only what the loading screen needs on the game thread, then hands the rest to a
        /// background task so the loading screen can be drawn meanwhile.
        /// </summary>
        protected override void LoadContent()
        {
            isLoading = true;
            loadingProgress = 0;
            logo = Content.Load<Texture2D>("Logo");
            whiteDotTexture = new Texture2D(GraphicsDevice, 1, 1);
            Color[] data = new Color[1];
            for (int i = 0; i < data.Length; i++)
                data[i] = Color.White;
            whiteDotTexture.SetData(data);

            Task loadingTask = new Task(loadingContentAction);
            loadingTask.Start();
        }

        #endregion

        #region Update

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                exitAction.Exit();
            }
            base.Update(gameTime);

            if (isLoading) return;
            // Elapsed time in milliseconds as a float, e.g. 166667 ticks give about 16.67.
            float deltaTime = gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerMillisecond;

            stats.OnUpdate(deltaTime);

            foreach (TouchableAsset asset in TouchableAssets)
            {
                asset.Update(deltaTime, moveCurrentPosition);
            }
            // Progress is counted before input, so a tap handled in CheckInput shows up in the
            // next frame's count.
            progressManager.Update(deltaTime);
            CheckInput();
            UpdateZoomPosition(deltaTime);
        }

        #endregion

        #region Draw

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Loading screen: the logo is centred horizontally with its bottom at the window's
            // middle, above a bar showing loadingProgress.
            if (isLoading)
            {
                Color color = new Color(169, 226, 243);
                GraphicsDevice.Clear(color);
                spriteBatch.Begin();
                spriteBatch.Draw(logo, new Vector2((Global.WindowWidth - logo.Width) / 2, (Global.WindowHeight / 2 - logo.Height)),
                    new Rectangle(0, 0, logo.Width, logo.Height), Color.White);
                Rectangle loadingRectangle = new Rectangle();
                loadingRectangle.X = 80;
                loadingRectangle.Y = Global.WindowHeight / 2 + 60;
                loadingRectangle.Width = Global.WindowWidth - 2 * 80;
                loadingRectangle.Height = 80;
                DrawRectangle(spriteBatch, loadingRectangle, new Color(Color.White, 0.85f));
                loadingRectangle.X = loadingRectangle.X + 5;
                loadingRectangle.Y = loadingRectangle.Y + 5;
                // Full width is the window less 85 pixels per side, scaled by the percentage with
                // integer math; in a 1280-wide window, 50 gives (1280 - 170) * 50 / 100 = 555.
                loadingRectangle.Width = (Global.WindowWidth - 2 * loadingRectangle.X) * loadingProgress / 100;
                loadingRectangle.Height = loadingRectangle.Height - 10;
                DrawRectangle(spriteBatch, loadingRectangle, color);
                spriteBatch.End();
                return;
            }
            stats.OnDraw();
            GraphicsDevice.Clear(Color.CornflowerBlue);
            // Scene pixels are shifted by the pan offset and then scaled; with scale 1 and offset
            // (512, 0), background pixel (612, 50) lands at screen (100, 50).
            Matrix viewMatrix = moveMatrix * scaleMatrix;
            spriteBatch.Begin(transformMatrix: viewMatrix);
            spriteBatch.Draw(background, Vector2.Zero, new Rectangle(0, 0, background.Width, background.Height), Color.White);

            foreach (TouchableAsset asset in TouchableAssets)
            {
                asset.Draw(spriteBatch);
            }

            spriteBatch.End();

            // Overlay batch without a transform, so the counter and move buttons keep fixed screen
            // positions.
            spriteBatch.Begin();
            progressManager.Draw(spriteBatch, spriteFont);
            foreach (MoveButton moveButton in moveButtons)
            {
                moveButton.Draw(spriteBatch);
            }
            spriteBatch.End();
        }

        private void DrawText(string text, Vector2 position, float size, Color color)
        {
            spriteBatch.DrawString(spriteFont, text, position, color, 0, Vector2.Zero, size, SpriteEffects.None, 0);
        }

        private void DrawRectangle(SpriteBatch batch, Rectangle rect, Color color)
        {
            batch.Draw(whiteDotTexture, rect, null, color, 0, Vector2.Zero, SpriteEffects.None, 0);
        }
        #endregion Draw

        #region Zoom Mode

        /// <summary>
        /// Sine ease-out: progress 0.5 gives sin(π/4) ≈ 0.707, so the result is already about 71%
        /// of the way to end.
        /// </summary>
        private Vector2 ease(Vector2 start, Vector2 end, float progress) // easing
        {
            float easedProgress = (float)Math.Sin(progress * Math.PI / 2);
            Vector2 startPart = start * (1f - easedProgress);
            Vector2 endPart = end * easedProgress;

            return startPart + endPart;
        }

        private void UpdateZoomPosition(float deltaTime)
        {
            // Progress grows by elapsed milliseconds over 800, so a pan lasts 800 ms and then
            // stays at 1.
            moveProgress = Math.Min(1, moveProgress + (deltaTime / 800));
            moveCurrentPosition = ease(moveStart, moveEnd, moveProgress);
            foreach (MoveButton moveButton in moveButtons)
            {
                moveButton.Update(deltaTime, moveCurrentPosition);
                // While a pan is under way, each button is forced inactive after its own update.
                if (moveProgress < 1)
                {
                    moveButton.Active = false;
                }
            }
            moveMatrix = Matrix.CreateTranslation(-moveCurrentPosition.X, -moveCurrentPosition.Y, 0);
        }

        /// <summary>
        /// Handles only touches that just went down. Move buttons are hit-tested in screen
        /// coordinates because they are drawn untransformed; the first one hit starts a pan and
        /// ends input handling for the frame, so no asset gets that tap. Otherwise each asset gets
        /// the tap mapped back into background pixels.
        /// </summary>
        private void CheckInput()
        {
            var touches = TouchPanel.GetState();
            foreach (var touch in touches)
            {
                if (touch.State == TouchLocationState.Pressed)
                {
                    // Inverse of the draw transform: with scale 1 and offset (512, 0), a tap at
                    // (100, 50) becomes (612, 50).
                    Vector2 correctedPosition = Vector2.Transform(touch.Position, Matrix.Invert(moveMatrix * scaleMatrix));
                    foreach (MoveButton moveButton in moveButtons)
                    {
                        if (moveButton.CheckAction(touch.Position))
                        {
                            changeZoomPosition(moveButton.moveVector);
                            return;
                        }
                    }
                    foreach (TouchableAsset asset in TouchableAssets)
                    {
                        asset.Action(correctedPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Honoured only in zoom mode and only if the view hasn't moved since the asset's animation
        /// started; the target is an absolute offset, so it becomes a move relative to the current
        /// position.
        /// </summary>
        private void OnTriggeredMove(TouchableAssetEvent touchableAssetEvent)
        {
            if (zoomMode && touchableAssetEvent.screenShouldBeMoved())
            {
                changeZoomPosition(touchableAssetEvent.targetPosition - moveCurrentPosition);
            }
        }

        /// <summary>
        /// Restarts the ease from wherever the view is now, so a new pan can begin mid-pan without
        /// a jump.
        /// </summary>
        private void changeZoomPosition(Vector2 moveVector)
        {
            moveProgress = 0;
            moveStart = moveCurrentPosition;
            moveEnd = moveStart + moveVector;
            // Clamps into the same range as the move buttons' box: 0 up to background size minus
            // the visible part plus screenParts.
            moveEnd.X = Math.Min(moveEnd.X, background.Width - background.Width / zoomModeScale + screenParts);
            moveEnd.Y = Math.Min(moveEnd.Y, background.Height - background.Height / zoomModeScale + screenParts);

            moveEnd.X = Math.Max(moveEnd.X, 0);
            moveEnd.Y = Math.Max(moveEnd.Y, 0);
        }
        #endregion Zoom Mode
    }
}
