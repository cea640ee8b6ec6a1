// Stand-in for SpriterDotNet, the Spriter animation runtime, which no registry serves: the SCML
// model as the game and this stand-in read it.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SpriterDotNet
{
    public class Config
    {
        public bool MetadataEnabled { get; set; }
        public bool EventsEnabled { get; set; }
        public bool PoolingEnabled { get; set; }
        public bool TagsEnabled { get; set; }
        public bool VarsEnabled { get; set; }
        public bool SoundsEnabled { get; set; }
    }

    public interface IProviderFactory<TSprite, TSound>
    {
        void SetSprite(int folderId, int fileId, TSprite sprite);
        void SetSound(int folderId, int fileId, TSound sound);
        TSprite GetSprite(int folderId, int fileId);
        TSound GetSound(int folderId, int fileId);
    }

    [XmlRoot("spriter_data")]
    public class Spriter
    {
        [XmlElement("folder")] public List<SpriterFolder> Folders = new List<SpriterFolder>();
        [XmlElement("entity")] public List<SpriterEntity> Entities = new List<SpriterEntity>();
    }

    public class SpriterFolder
    {
        [XmlAttribute("id")] public int Id;
        [XmlElement("file")] public List<SpriterFile> Files = new List<SpriterFile>();
    }

    public class SpriterFile
    {
        [XmlAttribute("id")] public int Id;
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("pivot_x")] public float PivotX = 0;
        [XmlAttribute("pivot_y")] public float PivotY = 1;
        /// <summary>"sound", or null for an image.</summary>
        [XmlAttribute("type")] public string Type;
    }

    public class SpriterEntity
    {
        [XmlAttribute("name")] public string Name;
        [XmlElement("obj_info")] public List<SpriterObjectInfo> ObjectInfos = new List<SpriterObjectInfo>();
        [XmlArray("var_defs"), XmlArrayItem("i")] public List<SpriterVarDef> Variables = new List<SpriterVarDef>();
        [XmlElement("animation")] public List<SpriterAnimation> Animations = new List<SpriterAnimation>();
        /// <summary>The file this entity was read from, for its folders.</summary>
        [XmlIgnore] public Spriter Spriter;
    }

    public class SpriterObjectInfo
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("w")] public float Width;
        [XmlAttribute("h")] public float Height;
        [XmlAttribute("pivot_x")] public float PivotX = 0;
        [XmlAttribute("pivot_y")] public float PivotY = 1;
    }

    /// <summary>
    /// The def's type attribute is not read here, and values are taken as ints only; SpriterDotNet
    /// keeps the type, and its SpriterVarValue also holds float and string values.
    /// </summary>
    public class SpriterVarDef
    {
        [XmlAttribute("id")] public int Id;
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("default")] public string Default;
    }

    public class SpriterVarValue
    {
        public int IntValue { get; set; }
    }

    public class SpriterAnimation
    {
        [XmlAttribute("name")] public string Name;
        [XmlAttribute("length")] public float Length;
        [XmlAttribute("looping")] public bool Looping = true;
        [XmlElement("timeline")] public List<SpriterTimeline> Timelines = new List<SpriterTimeline>();
        [XmlElement("eventline")] public List<SpriterEventline> Eventlines = new List<SpriterEventline>();
        [XmlElement("soundline")] public List<SpriterSoundline> Soundlines = new List<SpriterSoundline>();
        [XmlArray("meta"), XmlArrayItem("varline")] public List<SpriterVarline> Varlines = new List<SpriterVarline>();
    }

    public class SpriterKey
    {
        [XmlAttribute("time")] public float Time;
    }

    public class SpriterTimeline
    {
        [XmlAttribute("name")] public string Name;
        /// <summary>"box", or null for a sprite.</summary>
        [XmlAttribute("object_type")] public string ObjectType;
        [XmlElement("key")] public List<SpriterTimelineKey> Keys = new List<SpriterTimelineKey>();
    }

    public class SpriterTimelineKey : SpriterKey
    {
        [XmlElement("object")] public SpriterObject ObjectInfo;
    }

    /// <summary>One object of a timeline key; the animator's frame holds copies at the current time.</summary>
    public class SpriterObject
    {
        [XmlAttribute("folder")] public int FolderId;
        [XmlAttribute("file")] public int FileId;
        [XmlAttribute("x")] public float X;
        [XmlAttribute("y")] public float Y;
        [XmlAttribute("angle")] public float Angle;
        [XmlAttribute("scale_x")] public float ScaleX = 1;
        [XmlAttribute("scale_y")] public float ScaleY = 1;
        /// <summary>NaN where the file or the obj_info gives the pivot.</summary>
        [XmlAttribute("pivot_x")] public float PivotX = float.NaN;
        [XmlAttribute("pivot_y")] public float PivotY = float.NaN;
        [XmlAttribute("a")] public float Alpha = 1;
    }

    public class SpriterEventline
    {
        [XmlAttribute("name")] public string Name;
        [XmlElement("key")] public List<SpriterKey> Keys = new List<SpriterKey>();
    }

    public class SpriterSoundline
    {
        [XmlElement("key")] public List<SpriterSoundlineKey> Keys = new List<SpriterSoundlineKey>();
    }

    public class SpriterSoundlineKey : SpriterKey
    {
        [XmlElement("object")] public SpriterSound SoundObject;
    }

    public class SpriterSound
    {
        [XmlAttribute("folder")] public int FolderId;
        [XmlAttribute("file")] public int FileId;
        [XmlAttribute("volume")] public float Volume = 1;
        [XmlAttribute("panning")] public float Panning;
    }

    public class SpriterVarline
    {
        [XmlAttribute("def")] public int Def;
        [XmlElement("key")] public List<SpriterVarlineKey> Keys = new List<SpriterVarlineKey>();
    }

    public class SpriterVarlineKey : SpriterKey
    {
        [XmlAttribute("val")] public string Value;
    }

    public class FrameData
    {
        public Dictionary<string, SpriterVarValue> AnimationVars = new Dictionary<string, SpriterVarValue>();
    }
}
