// Stand-in for the Spine runtime (Spine and Spine.Unity): skeletons that keep their alpha and skin; skins are the names a host lists.
using System.Collections.Generic;

namespace Spine
{
    public class Skin
    {
        public string Name { get; }

        public Skin(string name) { Name = name; }
    }

    public class SkeletonData
    {
        /// <summary>The skin names every skeleton has (set by the host, as a skeleton asset would).</summary>
        public static readonly List<string> SkinNames = new List<string> { "default" };

        public Skin FindSkin(string skinName) => SkinNames.Contains(skinName) ? new Skin(skinName) : null;
    }

    public class Skeleton
    {
        public SkeletonData Data { get; } = new SkeletonData();
        public Skin Skin { get; private set; }
        public float A { get; set; } = 1;

        /// <summary>Sets the skin by name; an unknown name throws, as the runtime does.</summary>
        public void SetSkin(string skinName)
        {
            Skin = Data.FindSkin(skinName) ?? throw new System.ArgumentException("Skin not found: " + skinName, nameof(skinName));
        }

        public void SetSlotsToSetupPose() { }
    }
}

namespace Spine.Unity
{
    public class SkeletonAnimator : UnityEngine.MonoBehaviour
    {
        public Skeleton Skeleton { get; } = new Skeleton();
    }

    public class SkeletonGraphic : UnityEngine.MonoBehaviour
    {
        public Skeleton Skeleton { get; } = new Skeleton();
    }
}
