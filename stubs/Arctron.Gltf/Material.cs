// Stand-in for the Arctron.Gltf material types: plain glTF-style material data.
namespace Arctron.Gltf
{
    public enum AlphaMode
    {
        OPAQUE,
        MASK,
        BLEND
    }

    public class PbrMetallicRoughness
    {
        public double[] BaseColorFactor { get; set; }
        public double MetallicFactor { get; set; }
        public double RoughnessFactor { get; set; }
    }

    public class Material
    {
        public string Name { get; set; }
        public AlphaMode AlphaMode { get; set; }
        public PbrMetallicRoughness PbrMetallicRoughness { get; set; }
    }
}
