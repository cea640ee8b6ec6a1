// Stand-in for SpriterDotNet, the Spriter animation runtime, which no registry serves.
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriterDotNet.MonoGame.Content
{
    /// <summary>
    /// Reads &lt;RootDirectory&gt;/&lt;path&gt;.scml, and with Fill the files it names, relative to its folder.
    /// </summary>
    public class SpriterContentLoader
    {
        private readonly ContentManager content;
        private readonly string folder;

        public Spriter Spriter { get; }

        public SpriterContentLoader(ContentManager content, string path)
        {
            this.content = content;
            string scmlPath = Path.Combine(content.RootDirectory, path);
            folder = Path.GetDirectoryName(scmlPath);
            using (Stream stream = TitleContainer.OpenStream(scmlPath + ".scml"))
            {
                Spriter = (Spriter)new XmlSerializer(typeof(Spriter)).Deserialize(stream);
            }
            foreach (SpriterEntity entity in Spriter.Entities)
            {
                entity.Spriter = Spriter;
            }
        }

        public void Fill(IProviderFactory<ISprite, SoundEffect> factory)
        {
            var graphics = (IGraphicsDeviceService)content.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            foreach (SpriterFolder spriterFolder in Spriter.Folders)
            {
                foreach (SpriterFile file in spriterFolder.Files)
                {
                    using (Stream stream = TitleContainer.OpenStream(Path.Combine(folder, file.Name)))
                    {
                        if (file.Type == "sound")
                        {
                            // A sound read from a stream has no name of its own.
                            SoundEffect sound = SoundEffect.FromStream(stream);
                            sound.Name = file.Name;
                            factory.SetSound(spriterFolder.Id, file.Id, sound);
                        }
                        else
                        {
                            factory.SetSprite(spriterFolder.Id, file.Id, new TextureSprite(Texture2D.FromStream(graphics.GraphicsDevice, stream)));
                        }
                    }
                }
            }
        }
    }
}
