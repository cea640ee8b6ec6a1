using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Linq;
using System.Reflection;

namespace EldaVan.Nana
{
    /// <summary>
    /// The start: does the host's part. It hands in the exit action and feeds the mouse to the
    /// touch panel; `--zoom` starts zoom mode.
    /// </summary>
    public static class Program
    {
        private class ProgramExitAction : ExitGameAction
        {
            public override void Exit()
            {
                Environment.Exit(0);
            }
        }

        [STAThread]
        private static void Main(string[] args)
        {
            using (var game = new NanaGame1(new ProgramExitAction(), args.Contains("--zoom")))
            {
                game.Components.Add(new MouseTouch(game));
                // With no window manager, as under Xvfb, a full-screen window keeps the size it had:
                // give it the game's size first.
                game.Window.BeginScreenDeviceChange(false);
                game.Window.EndScreenDeviceChange(string.Empty, Global.WindowWidth, Global.WindowHeight);
                game.Run();
            }
        }
    }

    /// <summary>
    /// Stands in for the platform's touch input, which MonoGame's DesktopGL never fills: passes the
    /// left mouse button's press, move and release to the touch panel.
    /// </summary>
    internal class MouseTouch : GameComponent
    {
        private static readonly MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) });
        private MouseState last;

        public MouseTouch(Game game) : base(game)
        {
            TouchPanel.EnableMouseTouchPoint = true;
        }

        public static void Touch(TouchLocationState state, Vector2 position)
        {
            AddEvent.Invoke(null, new object[] { 0, state, position, true });
        }

        public override void Update(GameTime gameTime)
        {
            MouseState mouse = Mouse.GetState();
            bool down = mouse.LeftButton == ButtonState.Pressed;
            bool wasDown = last.LeftButton == ButtonState.Pressed;
            if (down != wasDown || (down && mouse.Position != last.Position))
            {
                Touch(!wasDown ? TouchLocationState.Pressed : down ? TouchLocationState.Moved : TouchLocationState.Released, mouse.Position.ToVector2());
            }
            last = mouse;
        }
    }
}
