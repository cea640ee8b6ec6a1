/*
 * Extends the MonoGame Spriter animator to keep per-frame collision boxes and to stop the same
 * sound from replaying. Update empties the box list before the base update, and the overridden
 * ApplyBoxTransform appends each box with its object data, so getCollisionBoxName tests points
 * against what was collected since the last Update. PlaySound checks soundsPlayed, which both Play
 * overloads clear, and lets a sound with an already recorded Name through only once a later key
 * for the recorded file has been reached.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpriterDotNet;
using SpriterDotNet.MonoGame;

namespace EldaVan.Nana
{
    public class MonoGameAnimatorAdvanced : MonoGameAnimator
    {
        /// <summary>
        /// Refilled each update; insertion order decides which box wins a hit test.
        /// </summary>
        private List<CollisionObject> collisionObjects;        
        private List<SoundInfo> soundsPlayed = new List<SoundInfo>();

        /// <summary>
        /// Remembers one played sound and the latest sound key for its file that had been reached
        /// when it played.
        /// </summary>
        private class SoundInfo
        {
            private SoundEffect sound;
            private SpriterSound info;
            private MonoGameAnimatorAdvanced animator;
            private int maxTriggeredFrame;

            public SoundInfo(MonoGameAnimatorAdvanced animator, SoundEffect sound, SpriterSound info)
            {
                this.sound = sound;
                this.info = info;
                this.animator = animator;
                maxTriggeredFrame = getMaxTriggeredFrame((int)animator.Time);
            }

            /// <summary>
            /// Scans every soundline of the current animation for keys of this file at or before
            /// currentFrame and returns the largest key time. Example: keys at 0 and 500 give 0 at
            /// time 300 and 500 at time 500.
            /// </summary>
            private int getMaxTriggeredFrame(int currentFrame)
            {
                int toReturn = 0;
                foreach (var soundLine in animator.CurrentAnimation.Soundlines)
                {
                    foreach (var key in soundLine.Keys)
                    {
                        // Only keys up to currentFrame count, with time truncated to int; with
                        // none the result is 0.
                        if (key.SoundObject.FileId == info.FileId && key.Time <= currentFrame)
                        {
                            toReturn = Math.Max(toReturn, (int)key.Time);
                        }
                    }
                }
                return toReturn;
            }

            public bool allowAnotherPlay(SoundEffect sound)
            {
                if(sound.Name != this.sound.Name)
                {
                    return true;
                }                
                // Same Name: allow only if a newer key has been passed since recording, e.g.
                // recorded at 0, blocked at 300, allowed at 500.
                int maxFrame = getMaxTriggeredFrame((int)animator.Time);
                if(maxFrame > maxTriggeredFrame)
                {
                    return true;
                }
                return false;
            }

        }

        private struct CollisionObject
        {
            public Box bounds;
            public SpriterObjectInfo objInfo;
            public SpriterObject info;
        }
             
        public MonoGameAnimatorAdvanced(SpriterEntity entity, IProviderFactory<ISprite, SoundEffect> providerFactory = null, Stack<SpriteDrawInfo> drawInfoPool = null) : base(entity, providerFactory, drawInfoPool)
        {
            collisionObjects = new List<CollisionObject>();
        }

        public override void Update(float deltaTime)
        {
            // Cleared first so boxes from earlier updates never linger in hit tests.
            collisionObjects.Clear();           
            base.Update(deltaTime);
        }

        protected override void ApplyBoxTransform(SpriterObjectInfo objInfo, SpriterObject info)
        {
            CollisionObject collisionObject;
            collisionObject.bounds = GetBoundingBox(info, objInfo.Width, objInfo.Height);
            collisionObject.objInfo = objInfo;
            collisionObject.info = info;
            collisionObjects.Add(collisionObject);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {            
            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Starting an animation forgets played sounds, so the new animation's sounds are not
        /// blocked by the old one's.
        /// </summary>
        public override void Play(string name)
        {
            soundsPlayed.Clear();
            base.Play(name);
        }

        public override void Play(SpriterAnimation animation)
        {
            soundsPlayed.Clear();
            base.Play(animation);
        }

        protected override void PlaySound(SoundEffect sound, SpriterSound info)
        {            
            // Any single entry refusing is enough to skip the sound.
            foreach(SoundInfo si in soundsPlayed)
            {
                if(!si.allowAnotherPlay(sound))
                {
                    return;
                }
            }

            base.PlaySound(sound, info);
            soundsPlayed.Add(new SoundInfo(this, sound, info));
        }

        /// <summary>
        /// Returns the Name of the first box containing position, NEXT for a box with an empty
        /// Name, or an empty string when no box contains it.
        /// </summary>
        public string getCollisionBoxName(Vector2 position)
        {
            foreach (CollisionObject co in collisionObjects)
            {
                if(isPointInBox(position, co.bounds))
                {
                    if(co.objInfo.Name.Equals(""))
                    {
                        return "NEXT";
                    }
                    else
                    {
                        return co.objInfo.Name;
                    }
                }
            }
            return "";
        }

        private bool isPointInBox(Vector2 point, Box b)
        {
            Vector2 BC = b.Point1 - b.Point2;
            Vector2 BD = b.Point4 - b.Point1;
            Vector2 BM = point - b.Point2;
            Vector2 BP = point - b.Point1;
            return (0 <= Vector2.Dot(BC, BM) && Vector2.Dot(BC, BM) <= (Vector2.Dot(BC, BC)) && 0 <= Vector2.Dot(BD, BP) && Vector2.Dot(BD, BP) <= Vector2.Dot(BD, BD));
        }
    }    
}
