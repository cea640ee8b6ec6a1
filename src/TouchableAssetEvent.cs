/*
 * Carries an asset's requested pan target and asks for a pan only if the view didn't move during
 * the animation.
 */
using Microsoft.Xna.Framework;

namespace EldaVan.Nana
{
    class TouchableAssetEvent
    {
        public Vector2 targetPosition;
        public Vector2 screenPositionAtAnimationStart;
        public Vector2 screenPositionAtEvent;

        public bool screenShouldBeMoved() {
            return this.screenPositionAtAnimationStart == this.screenPositionAtEvent;
        }
    }
}
