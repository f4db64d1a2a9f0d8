/*
 * Checks that a Spine skeleton, copied into the SpineSerialized form one element at a time, is
 * rebuilt with the same bones, slots, skins, attachments, constraints, events and animation
 * timelines. Source builds one skeleton touching every kind of element, Copy turns it into a
 * SerializedSkeletonData, and the tests rebuild it with a Loader that makes attachments without an
 * atlas. The other tests cover finding parents and slot bones by name and the errors for missing
 * ones, the caching of built data, and the storage of timeline curves as runs of equal values, NaN
 * included.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Spine;
using UnityEngine;
using Xunit;
using S = SpineSerialized;

[Collection("Engine")]
public class SpineSerializedTests
{
    // Creates the attachments by name and path, as the runtime's loader does (no atlas here).
    class Loader : AttachmentLoader
    {
        public RegionAttachment NewRegionAttachment(Spine.Skin skin, string name, string path) { return new RegionAttachment(name) { Path = path }; }
        public MeshAttachment NewMeshAttachment(Spine.Skin skin, string name, string path) { return new MeshAttachment(name) { Path = path }; }
        public WeightedMeshAttachment NewWeightedMeshAttachment(Spine.Skin skin, string name, string path) { return new WeightedMeshAttachment(name) { Path = path }; }
        public BoundingBoxAttachment NewBoundingBoxAttachment(Spine.Skin skin, string name) { return new BoundingBoxAttachment(name); }
    }

    /// <summary>
    /// Shared by the rotate, scale, FFD and IK timelines; its runs are one 1, three 0s, one 2, two
    /// 0.25s and one 0.5.
    /// </summary>
    static readonly float[] Curve = { 1, 0, 0, 0, 2, 0.25f, 0.25f, 0.5f };

    static SkeletonData Source()
    {
        var d = new SkeletonData { name = "hero" };
        var root = new Spine.BoneData("root", null);
        var hip = new Spine.BoneData("hip", root) { x = 2, rotation = 30 };
        var arm = new Spine.BoneData("arm", hip) { length = 5, scaleX = 2, inheritRotation = false };
        d.bones.Add(root); d.bones.Add(arm); d.bones.Add(hip); // the child comes before its parent
        d.slots.Add(new Spine.SlotData("body", hip) { attachmentName = "body", blendMode = BlendMode.additive, a = 0.5f });
        d.slots.Add(new Spine.SlotData("hand", arm));

        var skin = new Spine.Skin("default");
        skin.AddAttachment(0, "body", new RegionAttachment("body") { Path = "img/body", x = 1, width = 10, r = 0.2f });
        // Vertices and region UVs hold the same numbers, so the rebuilt uvs can be checked against
        // the same array.
        skin.AddAttachment(0, "cloth", new MeshAttachment("cloth") { Path = "img/cloth", vertices = new float[] { 0, 0, 1, 0, 1, 1 }, regionUVs = new float[] { 0, 0, 1, 0, 1, 1 }, triangles = new[] { 0, 1, 2 }, HullLength = 6, regionWidth = 8, g = 0.3f });
        skin.AddAttachment(1, "hand", new WeightedMeshAttachment("hand") { Path = "img/hand", bones = new[] { 1, 1, 1, 2 }, weights = new float[] { 1, 2, 1 }, regionUVs = new float[] { 0, 1 }, Edges = new[] { 0, 2 }, HullLength = 2 });
        skin.AddAttachment(1, "hit", new BoundingBoxAttachment("hit") { vertices = new float[] { 0, 0, 3, 0, 3, 3 } });
        d.skins.Add(skin);
        d.defaultSkin = skin;

        var step = new Spine.EventData("step") { Int = 3, String = "s" };
        d.events.Add(step);
        // Hip, arm and the root target must all come back as the rebuilt BoneData objects, not as
        // copies.
        d.ikConstraints.Add(new Spine.IkConstraintData("reach") { bones = { hip, arm }, target = root, bendDirection = -1, mix = 0.5f });
        d.transformConstraints.Add(new Spine.TransformConstraintData("follow") { bone = arm, target = hip, translateMix = 0.7f, x = 1 });

        var timelines = new ExposedList<Timeline>();
        timelines.Add(new RotateTimeline { boneIndex = 2, frames = new float[] { 0, 0, 1, 90 }, curves = Curve });
        timelines.Add(new TranslateTimeline { boneIndex = 1, frames = new float[] { 0, 1, 2 } });
        timelines.Add(new ScaleTimeline { boneIndex = 0, frames = new float[] { 0, 2, 2 }, curves = Curve });
        timelines.Add(new ColorTimeline { slotIndex = 1, frames = new float[] { 0, 1, 0, 0, 1 } });
        timelines.Add(new AttachmentTimeline { slotIndex = 1, frames = new float[] { 0 }, attachmentNames = new[] { "hit" } });
        // The event's Int of 7 differs from the data's 3, so the rebuilt event must keep its own
        // value.
        timelines.Add(new EventTimeline { frames = new float[] { 0.5f }, Events = new[] { new Spine.Event(0.5f, step) { Int = 7 } } });
        timelines.Add(new DrawOrderTimeline { frames = new float[] { 0 }, DrawOrders = new[] { new[] { 1, 0 } } });
        timelines.Add(new FFDTimeline { slotIndex = 0, frames = new float[] { 0 }, frameVertices = new[] { new float[] { 1, 2 } }, attachment = "cloth", curves = Curve });
        // Built with curves, constraint index 0 and frames.
        timelines.Add(new IkConstraintTimeline(Curve, 0, new float[] { 0, 1, 1 }));
        d.animations.Add(new Spine.Animation("walk", timelines, 1.5f));
        return d;
    }

    // What the editor's export does: one serialized copy per element.
    static S.SerializedSkeletonData Copy(SkeletonData d)
    {
        // Each element goes through its type's static Create, which fills the given new instance
        // from the runtime object.
        var s = ScriptableObject.CreateInstance<S.SerializedSkeletonData>();
        s.name = d.name;
        s.bones = d.bones.Select(x => S.BoneData.Create(new S.BoneData(), x)).ToArray();
        s.slots = d.slots.Select(x => S.SlotData.Create(new S.SlotData(), x)).ToArray();
        s.skins = d.skins.Select(x => S.Skin.Create(new S.Skin(), x)).ToArray();
        // The default skin is kept by name only.
        s.defaultSkin = d.defaultSkin.name;
        s.events = d.events.Select(x => S.EventData.Create(new S.EventData(), x)).ToArray();
        s.animations = d.animations.Select(x => S.Animation.Create(new S.Animation(), x)).ToArray();
        s.ikConstraints = d.ikConstraints.Select(x => S.IkConstraintData.Create(new S.IkConstraintData(), x)).ToArray();
        s.transformConstraints = d.transformConstraints.Select(x => S.TransformConstraintData.Create(new S.TransformConstraintData(), x)).ToArray();
        return s;
    }

    [Fact]
    public void Skeleton_data_comes_back_whole_from_its_serialized_copy()
    {
        EngineHost.Reset();
        var s = Copy(Source());

        // Builds with the loader and caches the result.
        SkeletonData d = s.CreateOrGetFromCatchSpineSkeletonData(new Loader());

        Assert.Equal("hero", d.name);
        // The serialized bone keeps its parent as a name.
        Assert.Equal("hip", s.GetBoneData("arm").parentBone);
        // Bones keep the order they were added in, child before parent, yet the parents below
        // resolve to the right objects.
        Assert.Equal(new[] { "root", "arm", "hip" }, d.bones.Select(b => b.name));
        Spine.BoneData arm = d.bones.Items[1], hip = d.bones.Items[2];
        Assert.Same(hip, arm.parent);
        Assert.Same(d.bones.Items[0], hip.parent);
        // Mixed field types are boxed into object arrays so one assert covers several fields.
        Assert.Equal(new object[] { 5f, 2f, false, 30f }, new object[] { arm.length, arm.scaleX, arm.inheritRotation, hip.rotation });
        Assert.Same(hip, d.slots.Items[0].boneData);
        Assert.Same(arm, d.slots.Items[1].boneData);
        Assert.Equal(new object[] { "body", BlendMode.additive, 0.5f }, new object[] { d.slots.Items[0].attachmentName, d.slots.Items[0].blendMode, d.slots.Items[0].a });

        Assert.Same(d.skins.Items[0], d.defaultSkin);
        Assert.NotNull(s.GetSkin("default"));
        var region = (RegionAttachment)d.defaultSkin.GetAttachment(0, "body");
        Assert.Equal(new object[] { "img/body", 1f, 10f, 0.2f }, new object[] { region.Path, region.x, region.width, region.r });
        var mesh = (MeshAttachment)d.defaultSkin.GetAttachment(0, "cloth");
        Assert.Equal(new object[] { "img/cloth", 6, 8f, 0.3f }, new object[] { mesh.Path, mesh.HullLength, mesh.regionWidth, mesh.g });
        Assert.Equal(new float[] { 0, 0, 1, 0, 1, 1 }, mesh.vertices);
        // The stored region UVs come back as the mesh's uvs.
        Assert.Equal(new float[] { 0, 0, 1, 0, 1, 1 }, mesh.uvs);
        Assert.Equal(new[] { 0, 1, 2 }, mesh.triangles);
        var weighted = (WeightedMeshAttachment)d.defaultSkin.GetAttachment(1, "hand");
        Assert.Equal(new object[] { "img/hand", 2 }, new object[] { weighted.Path, weighted.HullLength });
        Assert.Equal(new[] { 1, 1, 1, 2 }, weighted.bones);
        Assert.Equal(new float[] { 1, 2, 1 }, weighted.weights);
        Assert.Equal(new[] { 0, 2 }, weighted.Edges);
        var box = (BoundingBoxAttachment)d.defaultSkin.GetAttachment(1, "hit");
        Assert.Equal(new float[] { 0, 0, 3, 0, 3, 3 }, box.vertices);

        Assert.Equal(new object[] { "step", 3, "s" }, new object[] { d.events.Items[0].name, d.events.Items[0].Int, d.events.Items[0].String });
        Spine.IkConstraintData ik = d.ikConstraints.Items[0];
        Assert.Equal(new[] { hip, arm }, ik.bones);
        Assert.Equal(new object[] { d.bones.Items[0], -1, 0.5f }, new object[] { ik.target, ik.bendDirection, ik.mix });
        Spine.TransformConstraintData follow = d.transformConstraints.Items[0];
        Assert.Equal(new object[] { arm, hip, 0.7f, 1f }, new object[] { follow.bone, follow.target, follow.translateMix, follow.x });

        Spine.Animation walk = d.animations.Items[0];
        Assert.Equal(new object[] { "walk", 1.5f }, new object[] { walk.name, walk.duration });
        // Timelines keep their order and their concrete types.
        Assert.Equal(new[] { typeof(RotateTimeline), typeof(TranslateTimeline), typeof(ScaleTimeline), typeof(ColorTimeline), typeof(AttachmentTimeline),
            typeof(EventTimeline), typeof(DrawOrderTimeline), typeof(FFDTimeline), typeof(IkConstraintTimeline) }, walk.timelines.Select(t => t.GetType()));
        var rotate = (RotateTimeline)walk.timelines.Items[0];
        Assert.Equal(new object[] { 2, 90f }, new object[] { rotate.boneIndex, rotate.frames[3] });
        Assert.Equal(Curve, rotate.curves);
        Assert.Equal(Curve, ((ScaleTimeline)walk.timelines.Items[2]).curves);
        Assert.Equal(new float[] { 0, 1, 0, 0, 1 }, ((ColorTimeline)walk.timelines.Items[3]).frames);
        Assert.Equal(new[] { "hit" }, ((AttachmentTimeline)walk.timelines.Items[4]).attachmentNames);
        Spine.Event ev = ((EventTimeline)walk.timelines.Items[5]).Events[0];
        Assert.Equal(new object[] { "step", 0.5f, 7 }, new object[] { ev.Data.name, ev.Time, ev.Int });
        Assert.Equal(new[] { 1, 0 }, ((DrawOrderTimeline)walk.timelines.Items[6]).DrawOrders[0]);
        var ffd = (FFDTimeline)walk.timelines.Items[7];
        Assert.Equal(new object[] { "cloth", 2f, Curve }, new object[] { ffd.attachment, ffd.frameVertices[0][1], ffd.curves });
        var ikTimeline = (IkConstraintTimeline)walk.timelines.Items[8];
        Assert.Equal(new object[] { 0, Curve }, new object[] { ikTimeline.ikConstraintIndex, ikTimeline.curves });
    }

    [Fact]
    public void Parents_and_slot_bones_are_found_by_name_and_a_missing_one_throws()
    {
        EngineHost.Reset();
        var s = Copy(Source());
        // Changing names in the serialized copy changes what the rebuilt data links to.
        s.GetBoneData("arm").parentBone = "root";
        s.slots[1].boneName = "root";
        SkeletonData d = s.CreateSpineSkeletonData(new Loader());
        Assert.Same(d.bones.Items[0], d.bones.Items[1].parent);
        Assert.Same(d.bones.Items[0], d.slots.Items[1].boneData);

        s.slots[1].boneName = "tail";
        // A slot bone name not among the bones throws a plain Exception naming both the bone and
        // the slot.
        Assert.Equal("Slot bone not found: tail Slot: hand", Assert.Throws<Exception>(() => s.CreateSpineSkeletonData(new Loader())).Message);

        s.GetBoneData("arm").parentBone = "shoulder";
        // An unknown parent name throws with that name.
        Assert.Equal("Parent bone not found: shoulder", Assert.Throws<Exception>(() => s.CreateSpineSkeletonData(new Loader())).Message);
    }

    [Fact]
    public void Built_data_is_cached_until_it_is_built_again()
    {
        EngineHost.Reset();
        var s = Copy(Source());
        // A null loader gives null and leaves the cache empty.
        Assert.Null(s.CreateOrGetFromCatchSpineSkeletonData(null));
        Assert.Null(s.getSpineSkeletonData);

        SkeletonData first = s.CreateOrGetFromCatchSpineSkeletonData(new Loader());
        // A second get returns the cached object, even with a new loader.
        Assert.Same(first, s.CreateOrGetFromCatchSpineSkeletonData(new Loader()));
        // A null loader on an explicit build gives null but keeps the earlier cache.
        Assert.Null(s.CreateSpineSkeletonData(null));
        Assert.Same(first, s.getSpineSkeletonData);

        // A successful rebuild replaces the cache.
        SkeletonData second = s.CreateSpineSkeletonData(new Loader());
        Assert.NotSame(first, second);
        Assert.Same(second, s.CreateOrGetFromCatchSpineSkeletonData(new Loader()));
    }

    [Fact]
    public void Curves_are_stored_as_runs_of_equal_values_and_expand_back()
    {
        EngineHost.Reset();
        S.Animation walk = Copy(Source()).animations[0];

        S.ValueRange[] runs = walk.rotateTimeLines[0].curvesValues;
        // Worked example: 1,0,0,0,2,0.25,0.25,0.5 becomes (1,1),(0,3),(2,1),(0.25,2),(0.5,1),
        // eight values in five runs of value and count.
        Assert.Equal(new object[] { 1f, (short)1, 0f, (short)3, 2f, (short)1, 0.25f, (short)2, 0.5f, (short)1 }, runs.SelectMany(r => new object[] { r.value, r.lenght }));
        // A timeline without curves stores no runs.
        Assert.Empty(walk.translateTimeLines[0].curvesValues);

        // The serialized animation converts implicitly to a Spine.Animation, expanding the runs
        // back into curve arrays.
        Spine.Animation back = walk;
        Assert.Equal(Curve, ((RotateTimeline)back.timelines.Items[0]).curves);
        Assert.Empty(((TranslateTimeline)back.timelines.Items[1]).curves);

        // NaN values make runs like any other value.
        float[] nan = { 1, float.NaN, float.NaN, 0 };
        var fall = new ExposedList<Timeline>();
        fall.Add(new RotateTimeline { frames = new float[] { 0, 0 }, curves = nan });
        S.Animation copy = null;
        // Task.Wait(2000) returns false if Create takes over two seconds, so a run scan that never
        // finishes fails the test instead of hanging it.
        Assert.True(Task.Run(() => copy = S.Animation.Create(new S.Animation(), new Spine.Animation("fall", fall, 1f))).Wait(2000));
        Assert.Equal(new short[] { 1, 2, 1 }, copy.rotateTimeLines[0].curvesValues.Select(r => r.lenght));
        back = copy;
        // float.Equals counts NaN as equal to NaN, so the expanded array can match with its NaNs
        // in place.
        Assert.Equal(nan, ((RotateTimeline)back.timelines.Items[0]).curves);
    }
}
