// Stand-in for Revit's API: geometry (points, transforms, planar faces, solids, meshes, instances).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class APIObject : IDisposable
    {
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
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ b) => this + b;
        public XYZ Subtract(XYZ b) => this - b;
        public XYZ Multiply(double d) => this * d;
        public XYZ Negate() => -this;
        public double DotProduct(XYZ b) => X * b.X + Y * b.Y + Z * b.Z;
        public XYZ CrossProduct(XYZ b) => new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize()
        {
            double l = GetLength();
            return l == 0 ? this : this / l;
        }
        public double DistanceTo(XYZ b) => (this - b).GetLength();
        public double AngleTo(XYZ b)
        {
            double c = DotProduct(b) / (GetLength() * b.GetLength());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }
        public bool IsAlmostEqualTo(XYZ b) => DistanceTo(b) < 1e-9;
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
        public static Transform CreateTranslation(XYZ v) => new Transform(v, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public bool IsIdentity => Origin.IsAlmostEqualTo(XYZ.Zero) && BasisX.IsAlmostEqualTo(XYZ.BasisX) && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public Transform Multiply(Transform r) => new Transform(OfPoint(r.Origin), OfVector(r.BasisX), OfVector(r.BasisY), OfVector(r.BasisZ));
        public static Transform operator *(Transform a, Transform b) => a.Multiply(b);
    }

    public class IntersectionResult : APIObject
    {
        public UV UVPoint { get; internal set; }
        public XYZ XYZPoint { get; internal set; }
        public double Distance { get; internal set; }
        public double Parameter { get; internal set; }
    }

    public enum ViewDetailLevel
    {
        Undefined, Coarse, Medium, Fine
    }

    public class Options : APIObject
    {
        public ViewDetailLevel DetailLevel { get; set; }
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public View View { get; set; }
    }

    public abstract class GeometryObject : APIObject
    {
        public ElementId GraphicsStyleId => ElementId.InvalidElementId;
        public bool IsElementGeometry => true;
        internal abstract GeometryObject Xf(Transform t);
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal List<GeometryObject> items;
        internal GeometryElement(IEnumerable<GeometryObject> objs)
        {
            items = objs.ToList();
        }
        public GeometryElement GetTransformed(Transform t) => (GeometryElement)Xf(t);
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
        public GeometryElement GetSymbolGeometry() => symbol;
        public GeometryElement GetSymbolGeometry(Transform t) => symbol.GetTransformed(t);
        public GeometryElement GetInstanceGeometry() => symbol.GetTransformed(Transform);
        public GeometryElement GetInstanceGeometry(Transform t) => symbol.GetTransformed(t.Multiply(Transform));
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
                foreach (Edge e in f.EdgeLoops[0])
                {
                    Edges.Append(e);
                }
            }
        }
        public FaceArray Faces { get; }
        public EdgeArray Edges { get; }
        public double SurfaceArea => Faces.Sum(f => f.Area);
        public double Volume
        {
            get
            {
                double v = 0;
                foreach (Face f in Faces)
                {
                    Mesh m = f.Triangulate();
                    for (int i = 0; i < m.NumTriangles; i++)
                    {
                        MeshTriangle t = m.get_Triangle(i);
                        v += t.get_Vertex(0).DotProduct(t.get_Vertex(1).CrossProduct(t.get_Vertex(2))) / 6;
                    }
                }
                return v;
            }
        }
        internal override GeometryObject Xf(Transform t) => new Solid(Faces.Select(f => (Face)f.Xf(t)));
    }

    public abstract class Face : GeometryObject
    {
        internal List<XYZ> pts;
        internal Face(List<XYZ> p, ElementId mat)
        {
            pts = p; MaterialElementId = mat;
        }
        public ElementId MaterialElementId { get; }
        public bool IsTwoSided => false;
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
        public double Area
        {
            get
            {
                XYZ n = XYZ.Zero;
                for (int i = 0; i < pts.Count; i++)
                {
                    n = n + pts[i].CrossProduct(pts[(i + 1) % pts.Count]);
                }
                return n.GetLength() / 2;
            }
        }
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
        public Mesh Triangulate(double levelOfDetail)
        {
            if (pts.Count < 3)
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
        public IntersectionResult Project(XYZ p)
        {
            double d = (p - pts[0]).DotProduct(Normal);
            return new IntersectionResult { UVPoint = ToUV(p), XYZPoint = p - Normal * d, Distance = Math.Abs(d) };
        }
        public XYZ ComputeNormal(UV uv) => Normal;
        public XYZ Evaluate(UV uv) => pts[0] + XDir * uv.U + Normal.CrossProduct(XDir) * uv.V;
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
        public XYZ FaceNormal => Normal;
        public XYZ Origin => pts[0];
        public XYZ XVector => XDir;
        public XYZ YVector => Normal.CrossProduct(XDir);
        internal override GeometryObject Xf(Transform t) => new PlanarFace(pts.Select(t.OfPoint).ToList(), MaterialElementId);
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
        public Curve AsCurve() => Line.CreateBound(a, b);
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
        public uint get_Index(int i) => (uint)idx[i];
        public XYZ get_Vertex(int i) => m.Vertices[idx[i]];
    }

    public abstract class Curve : GeometryObject
    {
        internal XYZ p0, p1;
        public XYZ GetEndPoint(int i) => i == 0 ? p0 : p1;
        public double Length => p0.DistanceTo(p1);
        public IList<XYZ> Tessellate() => new List<XYZ> { p0, p1 };
    }

    public class Line : Curve
    {
        public static Line CreateBound(XYZ a, XYZ b) => new Line { p0 = a, p1 = b };
        public XYZ Direction => (p1 - p0).Normalize();
        internal override GeometryObject Xf(Transform t) => CreateBound(t.OfPoint(p0), t.OfPoint(p1));
    }

    public class Plane : APIObject
    {
        public Plane(XYZ normal, XYZ origin)
        {
            Normal = normal; Origin = origin;
        }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane(normal, origin);
        public XYZ Normal { get; }
        public XYZ Origin { get; }
    }

    public class ApiArray<T> : APIObject, IEnumerable<T>
    {
        internal List<T> items = new List<T>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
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
