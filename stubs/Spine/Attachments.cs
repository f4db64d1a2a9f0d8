// Stand-in for the skeletal-animation runtime's attachments (namespace Spine): the attachment kinds that
// src/SpineSerialized copies field by field (names and types match its serialized copies), and the
// AttachmentLoader that creates them. There are no textures here: an attachment only holds its numbers.
namespace Spine
{
    public abstract class Attachment
    {
        protected Attachment(string name)
        {
            if (name == null) throw new System.ArgumentNullException("name");
            Name = name;
        }

        public string Name { get; set; }

        public override string ToString() { return Name; }
    }

    public class RegionAttachment : Attachment
    {
        public string Path { get; set; }
        public float x, y, rotation, width, height;
        public float scaleX = 1, scaleY = 1;
        public float r = 1, g = 1, b = 1, a = 1;
        public float[] offset = new float[8];

        public RegionAttachment(string name) : base(name) { }
    }

    public class MeshAttachment : Attachment
    {
        public string Path { get; set; }
        public float[] vertices, uvs, regionUVs;
        public int[] triangles;
        public int[] Edges { get; set; }
        public float regionOffsetX, regionOffsetY, regionWidth, regionHeight, regionOriginalWidth, regionOriginalHeight;
        public int HullLength { get; set; }
        public float r = 1, g = 1, b = 1, a = 1;

        public MeshAttachment(string name) : base(name) { }

        // Without an atlas region the texture coordinates are the region's own.
        public void UpdateUVs()
        {
            if (regionUVs != null) uvs = (float[])regionUVs.Clone();
        }
    }

    public class WeightedMeshAttachment : Attachment
    {
        public string Path { get; set; }
        public int[] bones;
        public float[] weights, uvs, regionUVs;
        public int[] triangles;
        public int[] Edges { get; set; }
        public float regionOffsetX, regionOffsetY, regionWidth, regionHeight, regionOriginalWidth, regionOriginalHeight;
        public int HullLength { get; set; }
        public float r = 1, g = 1, b = 1, a = 1;

        public WeightedMeshAttachment(string name) : base(name) { }

        /// <summary>
        /// The runtime maps regionUVs into the atlas region's texture bounds to make uvs; this stub
        /// copies regionUVs unchanged, and leaves uvs as they were when regionUVs is null.
        /// </summary>
        public void UpdateUVs()
        {
            if (regionUVs != null) uvs = (float[])regionUVs.Clone();
        }
    }

    public class BoundingBoxAttachment : Attachment
    {
        public float[] vertices;

        public BoundingBoxAttachment(string name) : base(name) { }
    }

    public interface AttachmentLoader
    {
        RegionAttachment NewRegionAttachment(Skin skin, string name, string path);
        MeshAttachment NewMeshAttachment(Skin skin, string name, string path);
        WeightedMeshAttachment NewWeightedMeshAttachment(Skin skin, string name, string path);
        BoundingBoxAttachment NewBoundingBoxAttachment(Skin skin, string name);
    }
}
