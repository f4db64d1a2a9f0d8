// Stand-in for the skeletal-animation runtime's AnimationState, TrackEntry and AnimationStateData
// (namespace Spine): tracks of queued animations moved on by Update(delta), with the callbacks the game
// relies on, in this order:
// - SetAnimation drops the track's queue, fires End for the current entry (GetCurrent still answers it),
//   then makes the new entry current and fires Start and CycleStart.
// - AddAnimation queues after the last entry of the track: delay <= 0 means at that entry's end plus
//   delay, delay > 0 means that long after it started; on an empty track the entry starts at once.
// - Update(delta): per track, first the entry whose end (or queued start) was reached on an earlier update
//   gives way: the queued entry starts (End, Start, CycleStart), or a finished non-looping track is
//   cleared (End, then GetCurrent answers null). Then the current entry moves on, Event fires for each
//   event key crossed (keys at 0 included on the entry's first update), and Complete fires once when
//   the end of the animation or of a loop is crossed, while the entry is still current; a looping entry
//   that is still current afterwards and goes on looping then fires CycleStart (the game's own event:
//   start of each loop; it also fires right after Start).
// - ClearTrack/ClearTracks fire End for each current entry, then empty the track.
// Mixing between animations is not modelled: a new entry replaces the pose at once.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationStateData
    {
        public SkeletonData skeletonData;
        public float defaultMix;

        public AnimationStateData(SkeletonData skeletonData)
        {
            if (skeletonData == null) throw new ArgumentNullException("skeletonData");
            this.skeletonData = skeletonData;
        }

        public SkeletonData SkeletonData { get { return skeletonData; } }
        public float DefaultMix { get { return defaultMix; } set { defaultMix = value; } }

        // Kept for the callers; the stand-in does not blend.
        public void SetMix(string fromName, string toName, float duration) { }
    }

    public class TrackEntry
    {
        public int trackIndex;
        public Animation animation;
        public bool loop;
        public float time, lastTime = -1, endTime, delay, timeScale = 1;
        public TrackEntry next;
        internal bool fresh = true;

        public int TrackIndex { get { return trackIndex; } }
        public Animation Animation { get { return animation; } }
        public bool Loop { get { return loop; } set { loop = value; } }
        public float Time { get { return time; } set { time = value; } }
        public float LastTime { get { return lastTime; } }
        public float EndTime { get { return endTime; } set { endTime = value; } }
        public float Delay { get { return delay; } set { delay = value; } }
        public float TimeScale { get { return timeScale; } set { timeScale = value; } }
        public TrackEntry Next { get { return next; } }

        public override string ToString() { return animation == null ? "<none>" : animation.name; }
    }

    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);
        public delegate void EventDelegate(AnimationState state, int trackIndex, Spine.Event e);
        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public event StartEndDelegate Start;
        public event StartEndDelegate End;
        public event StartEndDelegate CycleStart;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        readonly AnimationStateData data;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();
        readonly List<Spine.Event> firedEvents = new List<Spine.Event>();
        public float timeScale = 1;
        // The skeleton this state poses (set by SkeletonAnimation); used by SetToStartAnimationPose.
        public Skeleton skeleton;

        public AnimationState(AnimationStateData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
        }

        public AnimationStateData Data { get { return data; } }
        public float TimeScale { get { return timeScale; } set { timeScale = value; } }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        // The game's own addition: the entry queued right after the current one, or null.
        public TrackEntry GetNext(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            return current == null ? null : current.next;
        }

        // The game's own addition.
        public bool IsThisAnimationPlayingOnAnyTrack(string animationName)
        {
            foreach (TrackEntry entry in tracks)
                if (entry != null && entry.animation.name == animationName) return true;
            return false;
        }

        // The game's own addition: drops every Complete handler.
        public void ClearOnCompleteEvents()
        {
            Complete = null;
        }

        // The game's own addition: poses the skeleton with the first frame of the animation.
        public void SetToStartAnimationPose(string animationName, int trackIndex)
        {
            if (skeleton == null) return;
            data.skeletonData.FindAnimation(animationName).Apply(skeleton, 0, false);
            skeleton.UpdateWorldTransform();
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, data.skeletonData.FindAnimation(animationName), loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null) throw new ArgumentNullException("animation");
            TrackEntry current = GetCurrent(trackIndex);
            if (current != null) current.next = null;
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, data.skeletonData.FindAnimation(animationName), loop, delay);
        }

        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null) throw new ArgumentNullException("animation");
            TrackEntry entry = NewEntry(trackIndex, animation, loop);
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                return entry;
            }
            while (last.next != null) last = last.next;
            last.next = entry;
            entry.delay = delay <= 0 ? last.endTime + delay : delay;
            return entry;
        }

        public void ClearTracks()
        {
            for (int i = 0; i < tracks.Count; i++) ClearTrack(i);
            tracks.Clear();
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null) return;
            current.next = null;
            if (End != null) End(this, trackIndex);
            if (GetCurrent(trackIndex) == current) tracks[trackIndex] = null;
        }

        public void Update(float delta)
        {
            delta *= timeScale;
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks[i];
                if (current == null) continue;
                TrackEntry next = current.next;
                if (next != null)
                {
                    if (!current.fresh && current.time >= next.delay)
                    {
                        next.time = current.time - next.delay;
                        SetCurrent(i, next);
                        if (GetCurrent(i) != next) continue;
                        current = next;
                    }
                }
                else if (!current.fresh && !current.loop && current.time >= current.endTime)
                {
                    ClearTrack(i);
                    continue;
                }
                Advance(i, current, delta);
            }
        }

        // Poses the skeleton with each track's current entry.
        public void Apply(Skeleton skeleton)
        {
            foreach (TrackEntry entry in tracks)
            {
                if (entry == null) continue;
                float time = entry.time;
                if (!entry.loop && time > entry.endTime) time = entry.endTime;
                entry.animation.Apply(skeleton, time, entry.loop);
            }
        }

        TrackEntry NewEntry(int trackIndex, Animation animation, bool loop)
        {
            return new TrackEntry { trackIndex = trackIndex, animation = animation, loop = loop, endTime = animation.duration };
        }

        void SetCurrent(int index, TrackEntry entry)
        {
            TrackEntry current = GetCurrent(index);
            if (current != null && End != null) End(this, index);
            while (tracks.Count <= index) tracks.Add(null);
            tracks[index] = entry;
            if (Start != null) Start(this, index);
            if (GetCurrent(index) == entry && CycleStart != null) CycleStart(this, index);
        }

        void Advance(int index, TrackEntry entry, float delta)
        {
            float from = entry.fresh ? -1 : entry.time;
            entry.fresh = false;
            entry.lastTime = entry.time;
            entry.time += delta * entry.timeScale;
            float to = entry.time, duration = entry.endTime;

            firedEvents.Clear();
            if (entry.loop && duration > 0)
            {
                for (int n = (int)(Math.Max(from, 0) / duration); n <= (int)(to / duration); n++)
                    entry.animation.CollectEvents(from - n * duration, to - n * duration, firedEvents);
            }
            else
                entry.animation.CollectEvents(from, to, firedEvents);
            foreach (Spine.Event e in firedEvents.ToArray())
            {
                if (GetCurrent(index) != entry) return;
                if (Event != null) Event(this, index, e);
            }
            if (GetCurrent(index) != entry) return;

            bool completed;
            if (entry.loop)
                completed = duration > 0 ? (int)(to / duration) > (int)(Math.Max(from, 0) / duration) : true;
            else
                completed = from < duration && to >= duration;
            if (!completed) return;
            if (Complete != null) Complete(this, index, duration > 0 ? (int)(to / duration) : 1);
            bool nextStarts = entry.next != null && entry.time >= entry.next.delay;
            if (entry.loop && !nextStarts && GetCurrent(index) == entry && CycleStart != null) CycleStart(this, index);
        }
    }
}
