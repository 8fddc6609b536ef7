// Stand-in for the Spine runtime (namespace Spine), a skeletal animation renderer's runtime: a plain stand-in.
// Nothing is drawn. It keeps the look the code builds: slots and their attachments, skins, the skin set on the
// skeleton, and the animations playing per track with their time. Tests build data with the plain constructors
// (SkeletonData, SlotData, Attachment, Animation, Skin) and read the state back (ToString gives names; the fields
// skeleton.skin, skeleton.slots[i].attachment, state.tracks[i].animation are internal).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spine
{
    /// <summary>An animation of a skeleton: a name and a length in seconds.</summary>
    public class Animation
    {
        internal readonly string name;

        public Animation(string name, float duration)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
            Duration = duration;
        }

        public float Duration { get; set; }

        public override string ToString() => name;
    }

    /// <summary>Something a slot can show (an image region, a mesh...), known by its name.</summary>
    public class Attachment
    {
        internal readonly string name;

        public Attachment(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public override string ToString() => name;
    }

    /// <summary>Setup data of a slot: its index in the skeleton, its name and the attachment it shows in the setup pose.</summary>
    public class SlotData
    {
        internal readonly string name;
        internal readonly string attachmentName;

        public SlotData(int index, string name, string attachmentName = null)
        {
            if (index < 0) throw new ArgumentException("index must be >= 0.", nameof(index));
            Index = index;
            this.name = name ?? throw new ArgumentNullException(nameof(name));
            this.attachmentName = attachmentName;
        }

        public int Index { get; }

        public override string ToString() => name;
    }

    /// <summary>A slot of a live skeleton and the attachment it shows.</summary>
    public class Slot
    {
        internal Attachment attachment;

        internal Slot(SlotData data) { Data = data; }

        public SlotData Data { get; }

        public override string ToString() => Data.name;
    }

    /// <summary>A named set of attachments, keyed by slot index and attachment name.</summary>
    public class Skin
    {
        internal readonly string name;
        private readonly Dictionary<(int, string), SkinEntry> entries = new Dictionary<(int, string), SkinEntry>();

        public Skin(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name), "name cannot be null.");
        }

        public ICollection<SkinEntry> Attachments => entries.Values;

        public void SetAttachment(int slotIndex, string name, Attachment attachment)
        {
            if (slotIndex < 0) throw new ArgumentException("slotIndex must be >= 0.", nameof(slotIndex));
            if (attachment == null) throw new ArgumentNullException(nameof(attachment), "attachment cannot be null.");
            entries[(slotIndex, name)] = new SkinEntry(slotIndex, name, attachment);
        }

        internal Attachment GetAttachment(int slotIndex, string name) =>
            entries.TryGetValue((slotIndex, name), out SkinEntry e) ? e.attachment : null;

        /// <summary>Where the old skin's attachment is showing, shows this skin's one of the same key.</summary>
        internal void AttachAll(Skeleton skeleton, Skin oldSkin)
        {
            foreach (SkinEntry e in oldSkin.entries.Values)
            {
                if (e.slotIndex >= skeleton.slots.Count) continue;
                Slot slot = skeleton.slots[e.slotIndex];
                if (slot.attachment != e.attachment) continue;
                Attachment replacement = GetAttachment(e.slotIndex, e.name);
                if (replacement != null) slot.attachment = replacement;
            }
        }

        public override string ToString() => name;

        public class SkinEntry
        {
            internal readonly int slotIndex;
            internal readonly string name;
            internal readonly Attachment attachment;

            internal SkinEntry(int slotIndex, string name, Attachment attachment)
            {
                this.slotIndex = slotIndex;
                this.name = name;
                this.attachment = attachment;
            }

            public int SlotIndex => slotIndex;
            public string Name => name;
            public Attachment Attachment => attachment;

            public override string ToString() => slotIndex + ":" + name + "=" + attachment;
        }
    }

    /// <summary>Setup data of a skeleton: its slots, skins (the one named "default" is the default skin) and animations.</summary>
    public class SkeletonData
    {
        internal readonly List<SlotData> slots;
        internal readonly List<Skin> skins;
        internal readonly List<Animation> animations;

        public SkeletonData(IEnumerable<SlotData> slots, IEnumerable<Skin> skins, IEnumerable<Animation> animations = null)
        {
            this.slots = slots.OrderBy(s => s.Index).ToList();
            this.skins = skins?.ToList() ?? new List<Skin>();
            this.animations = animations?.ToList() ?? new List<Animation>();
            for (int i = 0; i < this.slots.Count; i++)
            {
                if (this.slots[i].Index != i) throw new ArgumentException("slot indices must run from 0 without gaps.", nameof(slots));
            }
        }

        internal Skin DefaultSkin => skins.FirstOrDefault(s => s.name == "default");

        public Skin FindSkin(string skinName)
        {
            if (skinName == null) throw new ArgumentNullException(nameof(skinName), "skinName cannot be null.");
            return skins.FirstOrDefault(s => s.name == skinName);
        }

        internal Animation FindAnimation(string animationName) => animations.FirstOrDefault(a => a.name == animationName);
    }

    /// <summary>A live skeleton built from its data: one slot per slot data, and the skin set on it.</summary>
    public class Skeleton
    {
        internal readonly SkeletonData data;
        internal readonly List<Slot> slots;
        internal Skin skin;
        /// <summary>The track entries last applied to this skeleton by AnimationState.Apply.</summary>
        internal List<TrackEntry> applied = new List<TrackEntry>();

        internal Skeleton(SkeletonData data)
        {
            this.data = data ?? throw new ArgumentNullException(nameof(data));
            slots = data.slots.Select(d => new Slot(d)).ToList();
            SetSlotsToSetupPose();
        }

        public Slot FindSlot(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException(nameof(slotName), "slotName cannot be null.");
            return slots.FirstOrDefault(s => s.Data.name == slotName);
        }

        /// <summary>The attachment of that name for the slot, from the skeleton's skin, else from the default skin.</summary>
        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            if (attachmentName == null) throw new ArgumentNullException(nameof(attachmentName), "attachmentName cannot be null.");
            Attachment found = skin?.GetAttachment(slotIndex, attachmentName);
            return found ?? data.DefaultSkin?.GetAttachment(slotIndex, attachmentName);
        }

        /// <summary>Sets the skin. With no skin before, each slot shows its setup attachment from the new skin; otherwise
        /// the new skin's attachments replace the old skin's ones that are showing.</summary>
        public void SetSkin(Skin newSkin)
        {
            if (newSkin == skin) return;
            if (newSkin != null)
            {
                if (skin != null)
                {
                    newSkin.AttachAll(this, skin);
                }
                else
                {
                    foreach (Slot slot in slots)
                    {
                        if (slot.Data.attachmentName == null) continue;
                        Attachment a = newSkin.GetAttachment(slot.Data.Index, slot.Data.attachmentName);
                        if (a != null) slot.attachment = a;
                    }
                }
            }
            skin = newSkin;
        }

        /// <summary>Each slot shows its setup attachment, looked up through GetAttachment (skin, then default skin).</summary>
        public void SetSlotsToSetupPose()
        {
            foreach (Slot slot in slots)
            {
                string name = slot.Data.attachmentName;
                slot.attachment = name == null ? null : GetAttachment(slot.Data.Index, name);
            }
        }
    }

    /// <summary>An animation playing on a track of an AnimationState.</summary>
    public class TrackEntry
    {
        internal readonly int trackIndex;
        internal readonly Animation animation;
        internal readonly bool loop;
        internal float trackTime;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            this.trackIndex = trackIndex;
            this.animation = animation;
            this.loop = loop;
        }

        public float TimeScale { get; set; } = 1f;

        public override string ToString() => animation.name;
    }

    /// <summary>The animations playing, one entry per track, advanced in time by Update and applied to a skeleton.</summary>
    public class AnimationState
    {
        internal readonly List<TrackEntry> tracks = new List<TrackEntry>();

        internal AnimationState() { }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (trackIndex < 0) throw new ArgumentOutOfRangeException(nameof(trackIndex), "trackIndex must be >= 0.");
            if (animation == null) throw new ArgumentNullException(nameof(animation), "animation cannot be null.");
            while (tracks.Count <= trackIndex) tracks.Add(null);
            var entry = new TrackEntry(trackIndex, animation, loop);
            tracks[trackIndex] = entry;
            return entry;
        }

        internal void Update(float delta)
        {
            foreach (TrackEntry e in tracks)
            {
                if (e != null) e.trackTime += delta * e.TimeScale;
            }
        }

        /// <summary>Poses the skeleton with the current track entries; true when any track has an animation.</summary>
        public bool Apply(Skeleton skeleton)
        {
            if (skeleton == null) throw new ArgumentNullException(nameof(skeleton), "skeleton cannot be null.");
            skeleton.applied = tracks.Where(e => e != null).ToList();
            return skeleton.applied.Count > 0;
        }
    }
}
