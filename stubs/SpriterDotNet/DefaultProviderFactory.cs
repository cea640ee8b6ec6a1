// Stand-in for SpriterDotNet, the Spriter animation runtime, which no registry serves.
using System.Collections.Generic;

namespace SpriterDotNet.Providers
{
    /// <summary>
    /// Holds the loaded sprites and sounds by folder and file id.
    /// </summary>
    public class DefaultProviderFactory<TSprite, TSound> : IProviderFactory<TSprite, TSound>
    {
        private readonly Dictionary<(int, int), TSprite> sprites = new Dictionary<(int, int), TSprite>();
        private readonly Dictionary<(int, int), TSound> sounds = new Dictionary<(int, int), TSound>();

        public DefaultProviderFactory(Config config, bool cache)
        {
        }

        public void SetSprite(int folderId, int fileId, TSprite sprite) => sprites[(folderId, fileId)] = sprite;
        public void SetSound(int folderId, int fileId, TSound sound) => sounds[(folderId, fileId)] = sound;
        public TSprite GetSprite(int folderId, int fileId) => sprites.GetValueOrDefault((folderId, fileId));
        public TSound GetSound(int folderId, int fileId) => sounds.GetValueOrDefault((folderId, fileId));
    }
}
