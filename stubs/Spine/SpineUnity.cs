// Stand-in for spine-unity (namespace Spine.Unity), the Unity side of the Spine renderer: a plain stand-in.
// SkeletonRenderer/SkeletonAnimation build their Skeleton and AnimationState from the SkeletonDataAsset when the
// component wakes (or starts, if the asset was set after Awake) and advance the animations each frame; nothing is
// drawn. SkeletonDataAsset holds its SkeletonData in the serialized field `skeletonData` (a scene sets it);
// AnimationReferenceAsset names an animation of a SkeletonDataAsset (serialized `skeletonDataAsset`, `animationName`).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAssetBase[] atlasAssets = new AtlasAssetBase[0];

        [SerializeField] private SkeletonData skeletonData;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (skeletonData == null && !quiet) Debug.LogError("SkeletonDataAsset '" + name + "' has no skeleton data.");
            return skeletonData;
        }
    }

    public abstract class AtlasAssetBase : ScriptableObject
    {
        public abstract Material PrimaryMaterial { get; }
    }

    public class AnimationReferenceAsset : ScriptableObject
    {
        [SerializeField] private SkeletonDataAsset skeletonDataAsset;
        [SerializeField] private string animationName;
        private Animation animation;

        /// <summary>The named animation of the skeleton data (looked up once), or null when there is none of that name.</summary>
        public Animation Animation
        {
            get
            {
                if (animation == null && skeletonDataAsset != null && animationName != null)
                {
                    animation = skeletonDataAsset.GetSkeletonData(true)?.FindAnimation(animationName);
                    if (animation == null) Debug.LogWarning("AnimationReferenceAsset '" + name + "': no animation '" + animationName + "'.");
                }
                return animation;
            }
        }

        public static implicit operator Animation(AnimationReferenceAsset asset) => asset?.Animation;
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;

        [NonSerialized] public Skeleton skeleton;

        private readonly Dictionary<Material, Material> customMaterialOverride = new Dictionary<Material, Material>();

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset;

        /// <summary>Materials drawn in place of the atlas ones (original to replacement).</summary>
        public Dictionary<Material, Material> CustomMaterialOverride => customMaterialOverride;

        /// <summary>Builds the skeleton from the data asset once it has one; its setup pose shows the default skin.</summary>
        internal virtual void Initialize()
        {
            if (skeleton != null || skeletonDataAsset == null) return;
            SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
            if (data != null) skeleton = new Skeleton(data);
        }

        private void Awake() => Initialize();

        private void Start() => Initialize();
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        [NonSerialized] public AnimationState state;

        internal override void Initialize()
        {
            base.Initialize();
            if (skeleton != null && state == null) state = new AnimationState();
        }

        private void Update() => Update(Time.deltaTime);

        /// <summary>Advances the animations by deltaTime and applies them to the skeleton.</summary>
        public virtual void Update(float deltaTime)
        {
            Initialize();
            if (state == null) return;
            state.Update(deltaTime);
            state.Apply(skeleton);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSkin : Attribute
    {
        internal readonly string startsWith, dataField;
        internal readonly bool includeNone, fallbackToTextField, defaultAsEmptyString;

        public SpineSkin(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false, bool defaultAsEmptyString = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
            this.defaultAsEmptyString = defaultAsEmptyString;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineSlot : Attribute
    {
        internal readonly string startsWith, dataField;
        internal readonly bool containsBoundingBoxes, includeNone, fallbackToTextField;

        public SpineSlot(string startsWith = "", string dataField = "", bool containsBoundingBoxes = false, bool includeNone = true, bool fallbackToTextField = false)
        {
            this.startsWith = startsWith;
            this.dataField = dataField;
            this.containsBoundingBoxes = containsBoundingBoxes;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAttachment : Attribute
    {
        internal readonly bool currentSkinOnly, returnAttachmentPath, placeholdersOnly, includeNone, fallbackToTextField;
        internal readonly string slotField, dataField, skinField;

        public SpineAttachment(bool currentSkinOnly = true, bool returnAttachmentPath = false, bool placeholdersOnly = false, string slotField = "", string dataField = "", string skinField = "", bool includeNone = true, bool fallbackToTextField = false)
        {
            this.currentSkinOnly = currentSkinOnly;
            this.returnAttachmentPath = returnAttachmentPath;
            this.placeholdersOnly = placeholdersOnly;
            this.slotField = slotField;
            this.dataField = dataField;
            this.skinField = skinField;
            this.includeNone = includeNone;
            this.fallbackToTextField = fallbackToTextField;
        }
    }
}
