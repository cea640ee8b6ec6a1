// Stand-in for SpriterDotNet, the Spriter animation runtime, which no registry serves: plays an
// SCML animation with linear keys, without mainline, curves, bones, tags, character maps or
// transitions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace SpriterDotNet.MonoGame
{
    /// <summary>
    /// Corners on screen, Y down: Point1 top-left, Point2 bottom-left, Point3 bottom-right, Point4
    /// top-right.
    /// </summary>
    public struct Box
    {
        public Vector2 Point1;
        public Vector2 Point2;
        public Vector2 Point3;
        public Vector2 Point4;
    }

    public interface ISprite
    {
        /// <summary>
        /// The pivot is Spriter's: x from the left, y from the bottom, as fractions of the size.
        /// </summary>
        void Draw(SpriteBatch spriteBatch, Vector2 position, Vector2 pivot, float rotation, Vector2 scale, Color color);
    }

    public class TextureSprite : ISprite
    {
        private readonly Texture2D texture;

        public TextureSprite(Texture2D texture)
        {
            this.texture = texture;
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, Vector2 pivot, float rotation, Vector2 scale, Color color)
        {
            Vector2 origin = new Vector2(pivot.X * texture.Width, (1 - pivot.Y) * texture.Height);
            spriteBatch.Draw(texture, position, null, color, rotation, origin, scale, SpriteEffects.None, 0);
        }
    }

    public class SpriteDrawInfo
    {
        public ISprite Drawable;
        public SpriterObject Info;
    }

    public class MonoGameAnimator
    {
        private readonly SpriterEntity entity;
        private readonly IProviderFactory<ISprite, SoundEffect> providerFactory;
        private readonly Stack<SpriteDrawInfo> drawInfoPool;
        private readonly List<SpriteDrawInfo> drawInfos = new List<SpriteDrawInfo>();
        /// <summary>
        /// Time at the last update; -1 after Play, so that keys at 0 are passed too.
        /// </summary>
        private float lastTime;

        public Vector2 Position { get; set; }
        public float Speed { get; set; }
        /// <summary>Milliseconds into the current animation.</summary>
        public float Time { get; set; }
        public SpriterAnimation CurrentAnimation { get; private set; }
        public FrameData FrameData { get; } = new FrameData();

        public float Progress
        {
            get { return Time / CurrentAnimation.Length; }
            set { Time = value * CurrentAnimation.Length; }
        }

        public event Action<string> AnimationFinished = delegate { };
        public event Action<string> EventTriggered = delegate { };

        public MonoGameAnimator(SpriterEntity entity, IProviderFactory<ISprite, SoundEffect> providerFactory = null, Stack<SpriteDrawInfo> drawInfoPool = null)
        {
            this.entity = entity;
            this.providerFactory = providerFactory;
            this.drawInfoPool = drawInfoPool ?? new Stack<SpriteDrawInfo>();
            Speed = 1;
            Play(entity.Animations[0]);
        }

        public IEnumerable<string> GetAnimations()
        {
            return entity.Animations.Select(animation => animation.Name);
        }

        public virtual void Play(string name)
        {
            Play(entity.Animations.First(animation => animation.Name == name));
        }

        public virtual void Play(SpriterAnimation animation)
        {
            CurrentAnimation = animation;
            Time = 0;
            lastTime = -1;
        }

        public virtual void Update(float deltaTime)
        {
            SpriterAnimation animation = CurrentAnimation;
            float from = lastTime;
            float now = Time + deltaTime * Speed;
            bool ended = now >= animation.Length && from < animation.Length;
            bool wrapped = ended && animation.Looping;
            if (now >= animation.Length)
            {
                now = animation.Looping ? now % animation.Length : animation.Length;
            }
            Time = lastTime = now;
            bool Passed(SpriterKey key) => wrapped ? key.Time > from || key.Time <= now : key.Time > from && key.Time <= now;

            var frame = animation.Timelines.Select(timeline => (timeline, info: GetObject(timeline, now))).ToList();

            FrameData.AnimationVars.Clear();
            foreach (SpriterVarline varline in animation.Varlines)
            {
                SpriterVarDef def = entity.Variables.First(variable => variable.Id == varline.Def);
                SpriterVarlineKey key = varline.Keys.LastOrDefault(k => k.Time <= now);
                // Each value goes through int.Parse, so a float or string variable throws a
                // FormatException here; SpriterDotNet also reads float and string variables.
                FrameData.AnimationVars[def.Name] = new SpriterVarValue { IntValue = int.Parse(key?.Value ?? def.Default, CultureInfo.InvariantCulture) };
            }

            foreach (var (timeline, info) in frame.Where(f => f.timeline.ObjectType == "box"))
            {
                SpriterObjectInfo objInfo = entity.ObjectInfos.First(o => o.Name == timeline.Name);
                SetPivot(info, objInfo.PivotX, objInfo.PivotY);
                ApplyBoxTransform(objInfo, info);
            }

            foreach (SpriteDrawInfo drawInfo in drawInfos)
            {
                drawInfoPool.Push(drawInfo);
            }
            drawInfos.Clear();
            foreach (var (timeline, info) in frame.Where(f => f.timeline.ObjectType != "box"))
            {
                SpriterFile file = entity.Spriter.Folders[info.FolderId].Files[info.FileId];
                SetPivot(info, file.PivotX, file.PivotY);
                SpriteDrawInfo drawInfo = drawInfoPool.Count > 0 ? drawInfoPool.Pop() : new SpriteDrawInfo();
                drawInfo.Drawable = providerFactory?.GetSprite(info.FolderId, info.FileId);
                drawInfo.Info = info;
                drawInfos.Add(drawInfo);
            }

            foreach (SpriterSoundline soundline in animation.Soundlines)
            {
                foreach (SpriterSoundlineKey key in soundline.Keys.Where(Passed))
                {
                    PlaySound(providerFactory.GetSound(key.SoundObject.FolderId, key.SoundObject.FileId), key.SoundObject);
                }
            }
            foreach (SpriterEventline eventline in animation.Eventlines)
            {
                foreach (SpriterKey key in eventline.Keys.Where(Passed))
                {
                    EventTriggered(eventline.Name);
                }
            }
            if (ended)
            {
                AnimationFinished(animation.Name);
            }
        }

        /// <summary>
        /// The timeline's object at the time: linear between a key and the next, the first key
        /// before it and the last key after it.
        /// </summary>
        private static SpriterObject GetObject(SpriterTimeline timeline, float time)
        {
            List<SpriterTimelineKey> keys = timeline.Keys;
            int next = keys.FindIndex(key => key.Time > time);
            SpriterTimelineKey a = keys[next < 0 ? keys.Count - 1 : Math.Max(0, next - 1)];
            SpriterTimelineKey b = next > 0 ? keys[next] : a;
            float f = b == a ? 0 : (time - a.Time) / (b.Time - a.Time);
            SpriterObject p = a.ObjectInfo, q = b.ObjectInfo;
            // Angle is lerped as a plain number, so keys of 350 and 10 degrees at f = 0.5 give
            // 180, turning back through half a circle. SpriterDotNet follows each key's spin and
            // would turn 20 degrees, through 0.
            return new SpriterObject
            {
                FolderId = p.FolderId,
                FileId = p.FileId,
                X = MathHelper.Lerp(p.X, q.X, f),
                Y = MathHelper.Lerp(p.Y, q.Y, f),
                Angle = MathHelper.Lerp(p.Angle, q.Angle, f),
                ScaleX = MathHelper.Lerp(p.ScaleX, q.ScaleX, f),
                ScaleY = MathHelper.Lerp(p.ScaleY, q.ScaleY, f),
                PivotX = MathHelper.Lerp(p.PivotX, q.PivotX, f),
                PivotY = MathHelper.Lerp(p.PivotY, q.PivotY, f),
                Alpha = MathHelper.Lerp(p.Alpha, q.Alpha, f)
            };
        }

        private static void SetPivot(SpriterObject info, float pivotX, float pivotY)
        {
            if (float.IsNaN(info.PivotX))
            {
                info.PivotX = pivotX;
                info.PivotY = pivotY;
            }
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            foreach (SpriteDrawInfo drawInfo in drawInfos)
            {
                SpriterObject info = drawInfo.Info;
                drawInfo.Drawable?.Draw(spriteBatch, Position + new Vector2(info.X, -info.Y), new Vector2(info.PivotX, info.PivotY),
                    -MathHelper.ToRadians(info.Angle), new Vector2(info.ScaleX, info.ScaleY), Color.White * info.Alpha);
            }
        }

        protected virtual void ApplyBoxTransform(SpriterObjectInfo objInfo, SpriterObject info)
        {
        }

        protected virtual void PlaySound(SoundEffect sound, SpriterSound info)
        {
            sound.Play(info.Volume, 0, info.Panning);
        }

        /// <summary>
        /// The width x height rectangle around the object's pivot, scaled, turned by its angle and
        /// placed at its point, in screen points as Draw places them.
        /// </summary>
        public Box GetBoundingBox(SpriterObject info, float width, float height)
        {
            float left = -info.PivotX * width;
            float right = (1 - info.PivotX) * width;
            float bottom = -info.PivotY * height;
            float top = (1 - info.PivotY) * height;
            return new Box
            {
                Point1 = ToScreen(info, left, top),
                Point2 = ToScreen(info, left, bottom),
                Point3 = ToScreen(info, right, bottom),
                Point4 = ToScreen(info, right, top)
            };
        }

        private Vector2 ToScreen(SpriterObject info, float x, float y)
        {
            Vector2 turned = Vector2.Transform(new Vector2(x * info.ScaleX, y * info.ScaleY), Matrix.CreateRotationZ(MathHelper.ToRadians(info.Angle)));
            return Position + new Vector2(info.X + turned.X, -(info.Y + turned.Y));
        }
    }
}
