/*
 * Holds a single shared SpriterDotNet Config with metadata, events, pooling, tags, vars and sounds
 * all enabled.
 */
using SpriterDotNet;

namespace EldaVan.Nana
{
    public static class Constants
    {
        public static readonly Config Config = new Config()
        {
            MetadataEnabled = true,
            EventsEnabled = true,
            PoolingEnabled = true,
            TagsEnabled = true,
            VarsEnabled = true,
            SoundsEnabled = true
        };
    }
}
