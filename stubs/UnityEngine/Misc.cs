// Stands in for the small UnityEngine sub-namespaces the code names: U2D (SpriteAtlas: hands blank sprites by
// name, cached), Profiling (Profiler settings, no profiling). The code only names UnityEngine.Assertions and
// UnityEngine.Analytics in using directives; each holds one type so that the namespace exists.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        internal SpriteAtlas() { }
        public Sprite GetSprite(string name)
        {
            if (name == null) return null;
            if (!sprites.TryGetValue(name, out var s) || !s) sprites[name] = s = (Sprite)Engine.NewAsset(typeof(Sprite), name);
            return s;
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static int maxNumberOfSamplesPerFrame { get; set; }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled }
}
