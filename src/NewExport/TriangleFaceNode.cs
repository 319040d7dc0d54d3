/*
 * Holds one triangle as three integer vertex indices. It can be created only inside the assembly
 * and is read-only afterwards.
 */
namespace IXRONO.NewExport
{
    public sealed class TriangleFaceNode
    {
        internal TriangleFaceNode(int v1, int v2, int v3)
        {
            this.V1 = v1;
            this.V2 = v2;
            this.V3 = v3;
        }
        public int V1 { get; private set; }
        public int V2 { get; private set; }
        public int V3 { get; private set; }
    }
}
