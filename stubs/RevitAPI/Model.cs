// Stand-in for Revit's API: documents, views and the application, read from and saved to a plain JSON model.
/*
 Model file (lengths in feet, ids are integers):
 { "title": "x.rvt" (optional, default the file name),
   "categories": [ { "id", "name", "type": "Model"|"Annotation"|"Internal", "bound": true (allows bound parameters), "material": id } ],
   "selection": [ ids ],
   "bindings": [ { "name", "guid", "type": "Text", "group": "PG_DATA", "categories": [ ids ] } ] (instance bindings, written by SaveAs),
   "elements": [ {
     "id", "class": "Wall"|"FamilyInstance"|"FamilySymbol"|"Material"|"AppearanceAssetElement"|"Level"|"View"|... (any class name here),
     "name", "category": id, "type": id, "level": id, "group": id, "uniqueId", "hidden": true,
     "transform": [ ox,oy,oz, xx,xy,xz, yx,yy,yz, zx,zy,zz ] (origin, basis X, Y, Z; instances),
     "params": [ { "name", "group": "PG_GENERAL", "storage": "String"|"Integer"|"Double"|"ElementId"|"None",
                   "value", "display": value string, "readonly": true, "builtin": "ALL_MODEL_MODEL" } ],
     "geometry": [ { "box": [x0,y0,z0, x1,y1,z1], "material": id },
                   { "faces": [ { "pts": [[x,y,z], ...], "material": id, "minDetail": level below which Triangulate fails } ] },
                   { "mesh": [[x,y,z], ...], "tris": [i,j,k, ...], "material": id },
                   { "instance": [12 numbers as "transform"], "geometry": [ ... ] } ]
       (a FamilyInstance's geometry is in its family's coordinates; its "transform" places it),
     Material: "color": [r,g,b], "transparency", "shininess", "smoothness", "appearance": id,
     AppearanceAssetElement: "asset": { "name", "library", "props": [ { "name", "type": "String"|"Boolean"|"Double4"|"Asset",
                   "value", "props" (of an Asset), "connected": [ props ] } ] },
     ParameterFilterElement: "rules": [ { "param", "equals"|"contains": text } ],
     View: "active": true, "filters": [ { "id", "color": [r,g,b], "transparency" } ], FamilySymbol: "family": family name } ] }
*/
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public class Document : APIObject
    {
        internal JObject root;
        internal List<Element> elements = new List<Element>();
        internal Dictionary<int, Category> cats = new Dictionary<int, Category>();
        internal List<ElementId> selection = new List<ElementId>();

        public Autodesk.Revit.ApplicationServices.Application Application { get; internal set; }
        public string Title { get; internal set; }
        public string PathName { get; internal set; }
        /// <summary>
        /// This is fixed to false because the stub loads only project models, whereas Revit gives
        /// true for a family document.
        /// </summary>
        public bool IsFamilyDocument => false;
        public View ActiveView { get; internal set; }
        public BindingMap ParameterBindings { get; } = new BindingMap();
        /// <summary>
        /// A new object is built on each read, with an invalid id and the title as its name. In
        /// Revit this is the project information element, which has a real id.
        /// </summary>
        public ProjectInfo ProjectInformation => new ProjectInfo { Document = this, Id = ElementId.InvalidElementId, Name = Title };
        public Autodesk.Revit.Creation.Document Create => new Autodesk.Revit.Creation.Document { doc = this };
        public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate => Create;
        public Element GetElement(ElementId id) => id == null ? null : elements.FirstOrDefault(e => e.Id == id);
        public Element GetElement(string uniqueId) => elements.FirstOrDefault(e => e.UniqueId == uniqueId);
        public Element GetElement(Reference r) => GetElement(r.ElementId);

        internal static Document Load(string path)
        {
            var d = new Document { root = JObject.Parse(File.ReadAllText(path)), PathName = Path.GetFullPath(path) };
            d.ParameterBindings.doc = d;
            d.Title = (string)d.root["title"] ?? Path.GetFileName(path);
            foreach (var c in d.root["categories"] ?? new JArray())
            {
                CategoryType ct;
                Enum.TryParse((string)c["type"] ?? "Model", out ct);
                d.cats[(int)c["id"]] = new Category { doc = d, Id = new ElementId((int)c["id"]), Name = (string)c["name"], CategoryType = ct, AllowsBoundParameters = (bool?)c["bound"] ?? false, materialId = (int?)c["material"] ?? -1 };
            }
            var types = typeof(Element).Assembly.GetTypes().Where(t => typeof(Element).IsAssignableFrom(t)).ToList();
            foreach (JObject j in d.root["elements"] ?? new JArray())
            {
                string cls = (string)j["class"] ?? "Element";
                var e = (Element)Activator.CreateInstance(types.First(t => t.Name == cls || t.Name == "Element" && !types.Any(u => u.Name == cls)), true);
                e.json = j; e.Document = d;
                e.Id = Id(j["id"]);
                e.Name = (string)j["name"] ?? "";
                e.UniqueId = (string)j["uniqueId"] ?? new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(d.Title))) + "-" + e.Id.IntegerValue.ToString("x8");
                e.Category = j["category"] == null ? null : d.cats[(int)j["category"]];
                e.typeId = Id(j["type"]);
                e.LevelId = Id(j["level"]);
                e.GroupId = Id(j["group"]);
                e.hidden = (bool?)j["hidden"] ?? false;
                if (e is Instance i && j["transform"] != null)
                {
                    i.xf = Xf(j["transform"]);
                }
                e.geom = Geom(j["geometry"]);
                foreach (var p in j["params"] ?? new JArray())
                {
                    e.parms.Add(Param(e, p));
                }
                d.elements.Add(e);
                if (e is View v && (d.ActiveView == null || ((bool?)j["active"] ?? false)))
                {
                    d.ActiveView = v;
                }
            }
            foreach (var b in d.root["bindings"] ?? new JArray())
            {
                var cs = new CategorySet();
                foreach (var c in b["categories"])
                {
                    cs.Insert(d.cats[(int)c]);
                }
                ParameterType pt;
                Enum.TryParse((string)b["type"] ?? "Text", out pt);
                var def = new ExternalDefinition { Name = (string)b["name"], GUID = Guid.Parse((string)b["guid"]), ParameterType = pt };
                BuiltInParameterGroup g;
                Enum.TryParse((string)b["group"] ?? "INVALID", out g);
                d.ParameterBindings.items.Add(Tuple.Create((Definition)def, (Binding)new InstanceBinding(cs), g));
            }
            d.selection = (d.root["selection"] ?? new JArray()).Select(Id).ToList();
            return d;
        }

        static ElementId Id(JToken t) => new ElementId(t == null ? -1 : (int)t);
        static XYZ P(JToken t, int i = 0) => new XYZ((double)t[i], (double)t[i + 1], (double)t[i + 2]);
        static Transform Xf(JToken t) => new Transform(P(t), P(t, 3), P(t, 6), P(t, 9));

        static List<GeometryObject> Geom(JToken g)
        {
            var l = new List<GeometryObject>();
            foreach (var o in g ?? new JArray())
            {
                var mat = Id(o["material"]);
                if (o["box"] != null)
                {
                    XYZ a = P(o["box"]), b = P(o["box"], 3);
                    Func<int, XYZ> c = i => new XYZ((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z);
                    var q = new[] { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 };
                    l.Add(new Solid(Enumerable.Range(0, 6).Select(f => new PlanarFace(Enumerable.Range(0, 4).Select(k => c(q[f * 4 + k])).ToList(), mat))));
                }
                else if (o["faces"] != null)
                {
                    l.Add(new Solid(o["faces"].Select(f => new PlanarFace(f["pts"].Select(p => P(p)).ToList(), f["material"] == null ? mat : Id(f["material"])) { minDetail = (double?)f["minDetail"] ?? 0 })));
                }
                else if (o["mesh"] != null)
                {
                    l.Add(new Mesh(o["mesh"].Select(p => P(p)).ToList(), o["tris"].Select(i => (int)i).ToList(), mat));
                }
                else if (o["instance"] != null)
                {
                    l.Add(new GeometryInstance(Xf(o["instance"]), new GeometryElement(Geom(o["geometry"]))));
                }
            }
            return l;
        }

        static Parameter Param(Element e, JToken p)
        {
            var v = p["value"];
            StorageType st;
            if (!Enum.TryParse((string)p["storage"] ?? "", out st))
            {
                st = v == null ? StorageType.String : v.Type == JTokenType.Integer ? StorageType.Integer : v.Type == JTokenType.Float ? StorageType.Double : StorageType.String;
            }
            BuiltInParameterGroup g;
            Enum.TryParse((string)p["group"] ?? "INVALID", out g);
            BuiltInParameter bip;
            Enum.TryParse((string)p["builtin"] ?? "INVALID", out bip);
            Definition def = p["guid"] != null ? new ExternalDefinition { GUID = Guid.Parse((string)p["guid"]) } : (Definition)new InternalDefinition { BuiltInParameter = bip };
            def.Name = (string)p["name"]; def.ParameterGroup = g;
            object val = v == null || v.Type == JTokenType.Null ? null : st == StorageType.String ? (string)v : st == StorageType.Double ? (double)v : (object)(int)v;
            return new Parameter { Element = e, Definition = def, StorageType = st, value = val, display = (string)p["display"], IsReadOnly = (bool?)p["readonly"] ?? false };
        }

        /// <summary>
        /// This writes the JSON model and leaves PathName and Title unchanged. Revit writes a
        /// project file and then points the document at the new path.
        /// </summary>
        public void SaveAs(string path)
        {
            foreach (var e in elements)
            {
                e.json["params"] = new JArray(e.parms.Select(p =>
                {
                    var j = new JObject { ["name"] = p.Definition.Name, ["group"] = p.Definition.ParameterGroup.ToString(), ["storage"] = p.StorageType.ToString(), ["value"] = p.value == null ? null : JToken.FromObject(p.value) };
                    if (p.display != null) j["display"] = p.display;
                    if (p.IsReadOnly) j["readonly"] = true;
                    if (p.Definition is InternalDefinition i && i.BuiltInParameter != BuiltInParameter.INVALID) j["builtin"] = i.BuiltInParameter.ToString();
                    if (p.Definition is ExternalDefinition x) j["guid"] = x.GUID.ToString();
                    return j;
                }));
            }
            root["bindings"] = new JArray(ParameterBindings.items.Select(t => new JObject
            {
                ["name"] = t.Item1.Name, ["guid"] = ((t.Item1 as ExternalDefinition)?.GUID ?? Guid.Empty).ToString(), ["type"] = t.Item1.ParameterType.ToString(),
                ["group"] = t.Item3.ToString(),
                ["categories"] = new JArray((t.Item2 as ElementBinding).Categories.Select(c => c.Id.IntegerValue))
            }));
            root["selection"] = new JArray(selection.Select(i => i.IntegerValue));
            File.WriteAllText(path, root.ToString(Formatting.Indented));
        }

        // Revit's FBX exporter: here a text file listing each visible model element's id, name and triangle count.
        public bool Export(string folder, string name, ViewSet views, FBXExportOptions options)
        {
            var lines = new List<string> { "FBX stand-in: " + Title };
            // The views and options are ignored and the result is always true, so every visible
            // element in a model category is listed. Revit exports what the given 3D views show.
            foreach (var e in elements.Where(x => !x.hidden && x.Category != null && x.Category.CategoryType == CategoryType.Model))
            {
                var g = e.get_Geometry(new Options());
                if (g != null)
                {
                    lines.Add(e.Id + "\t" + e.Name + "\t" + Triangles(g));
                }
            }
            File.WriteAllLines(Path.Combine(folder, Path.HasExtension(name) ? name : name + ".fbx"), lines);
            return true;
        }

        static int Triangles(IEnumerable<GeometryObject> g) => g.Sum(o => o is Solid s ? s.Faces.Sum(f => f.Triangulate().NumTriangles) : o is Mesh m ? m.NumTriangles :
            o is GeometryInstance i ? Triangles(i.GetInstanceGeometry()) : o is GeometryElement ge ? Triangles(ge) : 0);
    }

    public class View : Element
    {
        JToken F(ElementId id) => (json["filters"] ?? new JArray()).FirstOrDefault(f => (int)f["id"] == id.IntegerValue);
        public ICollection<ElementId> GetFilters() => (json["filters"] ?? new JArray()).Select(f => new ElementId((int)f["id"])).ToList();
        public OverrideGraphicSettings GetFilterOverrides(ElementId id)
        {
            var f = F(id);
            var o = new OverrideGraphicSettings();
            if (f?["color"] is JArray c)
            {
                o.ProjectionFillColor = new Color((byte)c[0], (byte)c[1], (byte)c[2]);
            }
            o.Transparency = (int?)f?["transparency"] ?? 0;
            return o;
        }
    }

    public class View3D : View
    {
    }

    public class OverrideGraphicSettings : APIObject
    {
        public Color ProjectionFillColor { get; set; } = new Color();
        public int Transparency { get; set; }
    }

    public class ViewSet : ApiArray<View>
    {
        public bool Insert(View v)
        {
            items.Add(v);
            return true;
        }
    }

    public class FBXExportOptions : APIObject
    {
    }

    public class DocumentSet : IEnumerable
    {
        internal List<Document> items = new List<Document>();
        public int Size => items.Count;
        public void Insert(Document d) => items.Add(d);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public DocumentSet Documents { get; } = new DocumentSet();
        public string SharedParametersFilename { get; set; } = "";
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>
        /// This reads the JSON model described at the top of this file, not a Revit project file.
        /// </summary>
        public Document OpenDocumentFile(string path)
        {
            var d = Document.Load(path);
            d.Application = this;
            Documents.Insert(d);
            return d;
        }

        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename))
            {
                return null;
            }
            if (!File.Exists(SharedParametersFilename))
            {
                File.WriteAllText(SharedParametersFilename, "");
            }
            return new DefinitionFile(SharedParametersFilename);
        }

        /// <summary>
        /// The asset type is ignored, and the assets come from the appearance asset elements of the
        /// open documents. Revit takes them from its material library.
        /// </summary>
        public Autodesk.Revit.Utility.AssetSet get_Assets(Autodesk.Revit.Utility.AssetType t)
        {
            var s = new Autodesk.Revit.Utility.AssetSet();
            foreach (Document d in Documents)
            {
                s.items.AddRange(d.elements.OfType<AppearanceAssetElement>().Select(a => a.GetRenderingAsset()));
            }
            return s;
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet c) => new InstanceBinding(c);
        public Options NewGeometryOptions() => new Options();
    }

    public class FamilyItemFactory
    {
        internal Autodesk.Revit.DB.Document doc;
        /// <summary>
        /// The sketch plane is ignored and no open transaction is needed. Revit throws when the
        /// curve does not lie in the plane or when no transaction is open. The new id is one more
        /// than the highest existing id.
        /// </summary>
        public ModelCurve NewModelCurve(Curve c, SketchPlane p)
        {
            var m = new ModelCurve { Document = doc, Id = new ElementId(doc.elements.Max(e => e.Id.IntegerValue) + 1), Name = "模型线", json = new JObject() };
            m.UniqueId = Guid.NewGuid().ToString();
            m.geom.Add(c);
            doc.elements.Add(m);
            return m;
        }
    }

    public class Document : FamilyItemFactory
    {
    }
}
