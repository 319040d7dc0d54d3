// Stand-in for Revit's API: geometry (points, transforms, planar faces, solids, meshes, instances).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class APIObject : IDisposable
    {
        /// <summary>
        /// This does nothing in the stub. In Revit, Dispose releases the native object behind the
        /// wrapper, and the object can no longer be used afterwards.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0), BasisX = new XYZ(1, 0, 0), BasisY = new XYZ(0, 1, 0), BasisZ = new XYZ(0, 0, 1);
        public XYZ() : this(0, 0, 0)
        {
        }
        public XYZ(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ b) => this + b;
        public XYZ Subtract(XYZ b) => this - b;
        public XYZ Multiply(double d) => this * d;
        public double DotProduct(XYZ b) => X * b.X + Y * b.Y + Z * b.Z;
        public XYZ CrossProduct(XYZ b) => new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize()
        {
            double l = GetLength();
            return l == 0 ? this : this / l;
        }
        public double AngleTo(XYZ b)
        {
            double c = DotProduct(b) / (GetLength() * b.GetLength());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }
        public override string ToString() => "(" + X + ", " + Y + ", " + Z + ")";
    }

    public class UV
    {
        public UV(double u, double v)
        {
            U = u; V = v;
        }
        public double U { get; }
        public double V { get; }
        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public static UV operator -(UV a, UV b) => new UV(a.U - b.U, a.V - b.V);
        public override string ToString() => "(" + U + ", " + V + ")";
    }

    public class BoundingBoxUV
    {
        public UV Min { get; set; }
        public UV Max { get; set; }
        public UV get_Bounds(int i) => i == 0 ? Min : Max;
    }

    public class Transform : APIObject
    {
        public Transform(Transform t)
        {
            Origin = t.Origin; BasisX = t.BasisX; BasisY = t.BasisY; BasisZ = t.BasisZ;
        }
        internal Transform(XYZ o, XYZ x, XYZ y, XYZ z)
        {
            Origin = o; BasisX = x; BasisY = y; BasisZ = z;
        }
        public static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public Transform Multiply(Transform r) => new Transform(OfPoint(r.Origin), OfVector(r.BasisX), OfVector(r.BasisY), OfVector(r.BasisZ));
    }

    public class IntersectionResult : APIObject
    {
        public UV UVPoint { get; internal set; }
    }

    public enum ViewDetailLevel
    {
        Undefined, Coarse, Medium, Fine
    }

    public class Options : APIObject
    {
        public ViewDetailLevel DetailLevel { get; set; }
        public bool ComputeReferences { get; set; }
    }

    public abstract class GeometryObject : APIObject
    {
        internal abstract GeometryObject Xf(Transform t);
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal List<GeometryObject> items;
        internal GeometryElement(IEnumerable<GeometryObject> objs)
        {
            items = objs.ToList();
        }
        internal override GeometryObject Xf(Transform t) => new GeometryElement(items.Select(o => o.Xf(t)));
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        GeometryElement symbol;
        internal GeometryInstance(Transform t, GeometryElement g)
        {
            Transform = t; symbol = g;
        }
        public Transform Transform { get; }
        public GeometryElement GetInstanceGeometry() => (GeometryElement)symbol.Xf(Transform);
        internal override GeometryObject Xf(Transform t) => new GeometryInstance(t.Multiply(Transform), symbol);
    }

    public class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Face> faces)
        {
            Faces = new FaceArray();
            Edges = new EdgeArray();
            foreach (Face f in faces)
            {
                Faces.Append(f);
                // Only the first loop of each face is read, and its edges are added per face, so
                // an edge shared by two faces appears twice here. Revit lists each edge of a solid
                // once.
                foreach (Edge e in f.EdgeLoops[0])
                {
                    Edges.Append(e);
                }
            }
        }
        public FaceArray Faces { get; }
        public EdgeArray Edges { get; }
        internal override GeometryObject Xf(Transform t) => new Solid(Faces.Select(f => (Face)f.Xf(t)));
    }

    public abstract class Face : GeometryObject
    {
        internal List<XYZ> pts;
        // Triangulate gives null below this level of detail, as Revit does for some faces
        internal double minDetail;
        internal Face(List<XYZ> p, ElementId mat)
        {
            pts = p; MaterialElementId = mat;
        }
        public ElementId MaterialElementId { get; }
        internal XYZ Normal
        {
            get
            {
                XYZ n = XYZ.Zero;
                for (int i = 0; i < pts.Count; i++)
                {
                    n = n + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
                }
                return n.Normalize();
            }
        }
        internal XYZ XDir => (pts[1] - pts[0]).Normalize();
        internal UV ToUV(XYZ p) => new UV((p - pts[0]).DotProduct(XDir), (p - pts[0]).DotProduct(Normal.CrossProduct(XDir)));
        /// <summary>
        /// The loop is rebuilt on each read as a single outer loop through the points, so faces
        /// here never have holes or inner loops, unlike Revit faces.
        /// </summary>
        public EdgeArrayArray EdgeLoops
        {
            get
            {
                var loop = new EdgeArray();
                for (int i = 0; i < pts.Count; i++)
                {
                    loop.Append(new Edge(pts[i], pts[(i + 1) % pts.Count]));
                }
                var a = new EdgeArrayArray();
                a.Append(loop);
                return a;
            }
        }
        public Mesh Triangulate() => Triangulate(0.5);
        /// <summary>
        /// This fans triangles (0, i, i+1) out from the first point, which is correct only for
        /// convex faces; Revit triangulates any face. A square with points 0 to 3 gives triangles
        /// (0,1,2) and (0,2,3). The stub also gives null for fewer than three points.
        /// </summary>
        public Mesh Triangulate(double levelOfDetail)
        {
            if (pts.Count < 3 || levelOfDetail < minDetail)
            {
                return null;
            }
            var tris = new List<int>();
            for (int i = 1; i + 1 < pts.Count; i++)
            {
                tris.AddRange(new[] { 0, i, i + 1 });
            }
            return new Mesh(pts, tris, MaterialElementId);
        }
        /// <summary>
        /// This always gives a UV in the face's plane, even for a point outside the face. Revit
        /// returns null when the nearest point lies outside the face.
        /// </summary>
        public IntersectionResult Project(XYZ p)
        {
            return new IntersectionResult { UVPoint = ToUV(p) };
        }
        public BoundingBoxUV GetBoundingBox()
        {
            var uvs = pts.Select(ToUV).ToList();
            return new BoundingBoxUV { Min = new UV(uvs.Min(u => u.U), uvs.Min(u => u.V)), Max = new UV(uvs.Max(u => u.U), uvs.Max(u => u.V)) };
        }
    }

    public class PlanarFace : Face
    {
        internal PlanarFace(List<XYZ> p, ElementId mat) : base(p, mat)
        {
        }
        internal override GeometryObject Xf(Transform t) => new PlanarFace(pts.Select(t.OfPoint).ToList(), MaterialElementId) { minDetail = minDetail };
    }

    public class Edge : GeometryObject
    {
        XYZ a, b;
        internal Edge(XYZ a, XYZ b)
        {
            this.a = a; this.b = b;
        }
        public IList<XYZ> Tessellate() => new List<XYZ> { a, b };
        public IList<UV> TessellateOnFace(Face f) => Tessellate().Select(f.ToUV).ToList();
        internal override GeometryObject Xf(Transform t) => new Edge(t.OfPoint(a), t.OfPoint(b));
    }

    public class Mesh : GeometryObject
    {
        List<int> tris;
        internal Mesh(IList<XYZ> v, List<int> t, ElementId mat)
        {
            Vertices = v; tris = t; MaterialElementId = mat;
        }
        public IList<XYZ> Vertices { get; }
        public ElementId MaterialElementId { get; }
        public int NumTriangles => tris.Count / 3;
        public MeshTriangle get_Triangle(int i) => new MeshTriangle(this, tris[i * 3], tris[i * 3 + 1], tris[i * 3 + 2]);
        public Mesh get_Transformed(Transform t) => (Mesh)Xf(t);
        internal override GeometryObject Xf(Transform t) => new Mesh(Vertices.Select(t.OfPoint).ToList(), tris, MaterialElementId);
    }

    public class MeshTriangle : APIObject
    {
        Mesh m;
        int[] idx;
        internal MeshTriangle(Mesh m, params int[] idx)
        {
            this.m = m; this.idx = idx;
        }
        public XYZ get_Vertex(int i) => m.Vertices[idx[i]];
    }

    public abstract class Curve : GeometryObject
    {
        internal XYZ p0, p1;
    }

    public class Line : Curve
    {
        public static Line CreateBound(XYZ a, XYZ b) => new Line { p0 = a, p1 = b };
        internal override GeometryObject Xf(Transform t) => CreateBound(t.OfPoint(p0), t.OfPoint(p1));
    }

    public class Plane : APIObject
    {
        public Plane(XYZ normal, XYZ origin)
        {
            Normal = normal; Origin = origin;
        }
        public XYZ Normal { get; }
        public XYZ Origin { get; }
    }

    public class ApiArray<T> : APIObject, IEnumerable<T>
    {
        internal List<T> items = new List<T>();
        public int Size => items.Count;
        public T this[int i] => items[i];
        public void Append(T x) => items.Add(x);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class FaceArray : ApiArray<Face>
    {
    }

    public class EdgeArray : ApiArray<Edge>
    {
    }

    public class EdgeArrayArray : ApiArray<EdgeArray>
    {
    }
}
