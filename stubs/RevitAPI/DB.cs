// Stand-in for Revit's API: elements, parameters, categories, collectors, filters, transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Elements are built from a model's JSON and held by the Document. A FilteredElementCollector
    /// copies the document's element list, and each filter call narrows that copy in place.
    /// Parameters keep a stored value plus an optional display string, and setting a value clears
    /// that string.
    /// </summary>
    public class ElementId
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id)
        {
            IntegerValue = id;
        }
        public int IntegerValue { get; }
        public override bool Equals(object o) => o is ElementId e && e.IntegerValue == IntegerValue;
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Element : APIObject
    {
        internal Newtonsoft.Json.Linq.JObject json;
        internal List<Parameter> parms = new List<Parameter>();
        internal List<GeometryObject> geom = new List<GeometryObject>();
        internal ElementId typeId = ElementId.InvalidElementId;
        internal bool hidden;
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public virtual string Name { get; set; }
        public Category Category { get; internal set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GetTypeId() => typeId;
        public ParameterSet Parameters
        {
            get
            {
                var s = new ParameterSet();
                s.items.AddRange(parms);
                return s;
            }
        }
        public Parameter LookupParameter(string name) => parms.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => parms.Where(p => p.Definition.Name == name).ToList();
        public Parameter get_Parameter(BuiltInParameter b) => parms.FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == b);
        /// <summary>
        /// The view is ignored, so an element is hidden in every view or in none, unlike Revit,
        /// where hiding is per view.
        /// </summary>
        public bool IsHidden(View view) => hidden;
        /// <summary>
        /// The Options argument is ignored here, so detail level and view settings have no effect,
        /// unlike Revit.
        /// </summary>
        public virtual GeometryElement get_Geometry(Options o) => geom.Count == 0 ? null : new GeometryElement(geom);
        /// <summary>
        /// The paint flag is ignored: this always gives the face materials of the element's solids,
        /// while Revit returns painted materials when it is true.
        /// </summary>
        public ICollection<ElementId> GetMaterialIds(bool paint)
        {
            var ids = new HashSet<ElementId>();
            foreach (var f in geom.OfType<Solid>().SelectMany(s => s.Faces))
            {
                ids.Add(f.MaterialElementId);
            }
            ids.Remove(ElementId.InvalidElementId);
            return ids;
        }
    }

    public class ElementType : Element
    {
        public string FamilyName => json?.Value<string>("family") ?? "";
    }

    public class Family : Element
    {
    }

    public class Level : Element
    {
    }

    public class Group : Element
    {
    }

    public class FamilySymbol : ElementType
    {
        Family fam;
        /// <summary>
        /// A detached Family with an invalid id, named after the type's family, unlike Revit, where
        /// this is the family element stored in the document.
        /// </summary>
        public Family Family => fam ?? (fam = new Family { Document = Document, Id = ElementId.InvalidElementId, Name = FamilyName });
    }

    public class Instance : Element
    {
        internal Transform xf = Transform.Identity;
        public Transform GetTransform() => xf;
    }

    public class FamilyInstance : Instance
    {
        public FamilySymbol Symbol => Document.GetElement(typeId) as FamilySymbol;
        public GeometryElement GetOriginalGeometry(Options o) => base.get_Geometry(o);
        public override GeometryElement get_Geometry(Options o) => geom.Count == 0 ? null : new GeometryElement(new[] { new GeometryInstance(xf, new GeometryElement(geom)) });
    }

    public class HostObject : Element
    {
    }

    public class HostObjAttributes : ElementType
    {
        /// <summary>
        /// Always a new structure with no layers, unlike Revit, which returns the type's layers or
        /// null when the type has no compound structure.
        /// </summary>
        public CompoundStructure GetCompoundStructure() => new CompoundStructure();
    }

    public class WallType : HostObjAttributes
    {
    }

    public class Wall : HostObject
    {
        public WallType WallType => Document.GetElement(typeId) as WallType;
    }

    public class CompoundStructure : APIObject
    {
        public IList<CompoundStructureLayer> GetLayers() => new List<CompoundStructureLayer>();
    }

    public class CompoundStructureLayer : APIObject
    {
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    public class CeilingAndFloor : HostObject
    {
    }

    public class Floor : CeilingAndFloor
    {
    }

    public class Ceiling : CeilingAndFloor
    {
    }

    public class RoofBase : HostObject
    {
    }

    public class FaceWall : HostObject
    {
    }

    public class CurtainSystem : HostObject
    {
    }

    public class HostedSweep : HostObject
    {
    }



    public class Material : Element
    {
        public Color Color => json["color"] is Newtonsoft.Json.Linq.JArray a ? new Color((byte)a[0], (byte)a[1], (byte)a[2]) : new Color();
        public int Transparency => json.Value<int?>("transparency") ?? 0;
        public int Shininess => json.Value<int?>("shininess") ?? 0;
        public int Smoothness => json.Value<int?>("smoothness") ?? 0;
        public ElementId AppearanceAssetId => new ElementId(json.Value<int?>("appearance") ?? -1);
    }

    public class CurveElement : Element
    {
    }

    public class ModelCurve : CurveElement
    {
    }

    public class SketchPlane : Element
    {
        /// <summary>
        /// The plane is ignored and nothing is added to the document; the result has an invalid id,
        /// whereas Revit creates a new element in the document.
        /// </summary>
        public static SketchPlane Create(Document doc, Plane p) => new SketchPlane { Document = doc, Id = ElementId.InvalidElementId };
    }

    public class ProjectInfo : Element
    {
    }

    public class AreaScheme : Element
    {
    }

    public class AssemblyInstance : Element
    {
    }

    public class BeamSystem : Element
    {
    }

    public class FilledRegion : Element
    {
    }

    public class Grid : Element
    {
    }

    public class Part : Element
    {
    }

    public class SpatialElement : Element
    {
    }

    public class TextNote : Element
    {
    }

    public class WallSweep : Element
    {
    }

    public class Zone : Element
    {
    }

    public class ModelText : Element
    {
    }

    public class InsulationLiningBase : Element
    {
    }

    public class Color : APIObject
    {
        public Color(byte r, byte g, byte b)
        {
            Red = r; Green = g; Blue = b; IsValid = true;
        }
        internal Color()
        {
        }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
        public bool IsValid { get; }
    }

    public enum CategoryType
    {
        Invalid, Model, Annotation, Internal, AnalyticalModel
    }

    public class Category : APIObject
    {
        internal Document doc;
        internal int materialId;
        public ElementId Id { get; internal set; }
        public string Name { get; internal set; }
        public CategoryType CategoryType { get; internal set; }
        public bool AllowsBoundParameters { get; internal set; }
        public Material Material => doc.GetElement(new ElementId(materialId)) as Material;
    }

    public class CategorySet : ApiArray<Category>
    {
        public bool Insert(Category c)
        {
            if (Contains(c))
            {
                return false;
            }
            items.Add(c);
            return true;
        }
        public bool Contains(Category c) => items.Any(x => x.Id == c.Id);
    }

    public class ElementSet : IEnumerable
    {
        List<Element> items = new List<Element>();
        public int Size => items.Count;
        /// <summary>
        /// Adds duplicates and always returns true, while Revit's set reports false for an element
        /// it already holds.
        /// </summary>
        public bool Insert(Element e)
        {
            items.Add(e);
            return true;
        }
        public bool Contains(Element e) => items.Contains(e);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ParameterSet : ApiArray<Parameter>
    {
    }

    public enum StorageType
    {
        None, Integer, Double, String, ElementId
    }

    public enum ParameterType
    {
        Invalid, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo, Currency
    }

    public class Definition : APIObject
    {
        public string Name { get; internal set; }
        public BuiltInParameterGroup ParameterGroup { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
    }

    public class InternalDefinition : Definition
    {
        public BuiltInParameter BuiltInParameter { get; internal set; } = BuiltInParameter.INVALID;
    }

    public class ExternalDefinition : Definition
    {
        public Guid GUID { get; internal set; }
        public DefinitionGroup OwnerGroup { get; internal set; }
        public bool Visible { get; internal set; } = true;
        public bool UserModifiable { get; internal set; } = true;
        public string Description { get; internal set; } = "";
    }

    public class Parameter : APIObject
    {
        internal object value;
        internal string display;
        public Element Element { get; internal set; }
        public Definition Definition { get; internal set; }
        public StorageType StorageType { get; internal set; }
        public bool IsReadOnly { get; internal set; }
        public string AsString() => StorageType == StorageType.String ? (string)value : null;
        public int AsInteger() => value is int i ? i : 0;
        public double AsDouble() => value is double d ? d : value is int i ? i : 0;
        public ElementId AsElementId() => new ElementId(value is int i ? i : -1);
        public string AsValueString()
        {
            if (display != null || value == null)
            {
                return display;
            }
            if (StorageType == StorageType.ElementId)
            {
                return Element.Document.GetElement(AsElementId())?.Name;
            }
            return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }
        bool Put(StorageType t, object v)
        {
            if (IsReadOnly || StorageType != t)
            {
                return false;
            }
            value = v; display = null;
            return true;
        }
        public bool Set(string s) => Put(StorageType.String, s);
        public bool Set(int i) => Put(StorageType.Integer, i);
        public bool Set(double d) => Put(StorageType.Double, d);
        public bool Set(ElementId id) => Put(StorageType.ElementId, id.IntegerValue);
    }

    public enum TransactionStatus
    {
        Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed
    }

    public class Transaction : APIObject
    {
        TransactionStatus status;
        public Transaction(Document doc, string name)
        {
        }
        public TransactionStatus Start() => status = TransactionStatus.Started;
        /// <summary>
        /// Succeeds even if Start was never called, where Revit throws.
        /// </summary>
        public TransactionStatus Commit() => status = TransactionStatus.Committed;
        /// <summary>
        /// Only records the status; changes made since Start stay in the model, unlike Revit, which
        /// undoes them.
        /// </summary>
        public TransactionStatus RollBack() => status = TransactionStatus.RolledBack;
        public TransactionStatus GetStatus() => status;
    }

    public abstract class ElementFilter : APIObject
    {
        internal abstract bool Pass(Element e);
    }

    public class ElementClassFilter : ElementFilter
    {
        Type t;
        bool inv;
        public ElementClassFilter(Type type, bool inverted = false)
        {
            t = type; inv = inverted;
        }
        internal override bool Pass(Element e) => t.IsInstanceOfType(e) != inv;
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        bool inv;
        public ElementIsElementTypeFilter(bool inverted = false)
        {
            inv = inverted;
        }
        internal override bool Pass(Element e) => (e is ElementType) != inv;
    }

    public class LogicalOrFilter : ElementFilter
    {
        IList<ElementFilter> fs;
        public LogicalOrFilter(IList<ElementFilter> filters)
        {
            fs = filters;
        }
        public LogicalOrFilter(ElementFilter a, ElementFilter b) : this(new List<ElementFilter> { a, b })
        {
        }
        internal override bool Pass(Element e) => fs.Any(f => f.Pass(e));
    }

    // A rule: the named parameter's value (text or value string) equals, or with "contains" holds, the given text.
    public class FilterRule : APIObject
    {
        internal string param, text;
        internal bool contains;
        internal bool Pass(Element e)
        {
            Parameter p = e.LookupParameter(param);
            string v = p == null ? null : p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
            return v != null && (contains ? v.Contains(text) : v == text);
        }
    }

    public class ElementParameterFilter : ElementFilter
    {
        IList<FilterRule> rs;
        bool inv;
        public ElementParameterFilter(FilterRule rule, bool inverted = false) : this(new List<FilterRule> { rule }, inverted)
        {
        }
        // several rules: an element passes when it meets all of them
        public ElementParameterFilter(IList<FilterRule> rules, bool inverted = false)
        {
            rs = rules; inv = inverted;
        }
        internal override bool Pass(Element e) => rs.All(r => r.Pass(e)) != inv;
    }

    public class ElementWorksetFilter : ElementFilter
    {
        public ElementWorksetFilter(WorksetId id)
        {
        }
        /// <summary>
        /// Passes nothing, so filtering by any workset gives an empty result; in Revit it keeps the
        /// workset's elements.
        /// </summary>
        internal override bool Pass(Element e) => false;
    }

    public class FilterElement : Element
    {
    }

    public class ParameterFilterElement : FilterElement
    {
        public IList<FilterRule> GetRules()
        {
            var l = new List<FilterRule>();
            foreach (var r in json["rules"] ?? new Newtonsoft.Json.Linq.JArray())
            {
                bool c = r["contains"] != null;
                l.Add(new FilterRule { param = (string)r["param"], text = (string)(c ? r["contains"] : r["equals"]), contains = c });
            }
            return l;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        List<Element> items;
        /// <summary>
        /// Iterating without any filter here returns every element, whereas Revit throws when a
        /// collector with no filter applied is read.
        /// </summary>
        public FilteredElementCollector(Document doc)
        {
            items = doc.elements.ToList();
        }
        /// <summary>
        /// Only drops hidden elements; the view id is ignored, while Revit keeps just the elements
        /// visible in that view.
        /// </summary>
        public FilteredElementCollector(Document doc, ElementId viewId)
        {
            items = doc.elements.Where(e => !e.hidden).ToList();
        }
        FilteredElementCollector Keep(Func<Element, bool> f)
        {
            items = items.Where(f).ToList();
            return this;
        }
        public FilteredElementCollector WherePasses(ElementFilter f) => Keep(f.Pass);
        public FilteredElementCollector OfClass(Type t) => Keep(t.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory c) => Keep(e => e.Category != null && e.Category.Id.IntegerValue == (int)c);
        public FilteredElementCollector WhereElementIsNotElementType() => Keep(e => !(e is ElementType));
        public IList<Element> ToElements() => items.ToList();
        public ICollection<ElementId> ToElementIds() => items.Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class WorksetId
    {
        public int IntegerValue { get; internal set; }
    }

    public enum WorksetKind
    {
        OtherWorkset, UserWorkset, FamilyWorkset, StandardWorkset, ViewWorkset
    }

    public class Workset : APIObject
    {
        public WorksetId Id { get; internal set; }
        public string Name { get; internal set; }
        public WorksetKind Kind { get; internal set; }
    }

    // A model has no worksets (it is not workshared).
    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        public FilteredWorksetCollector(Document doc)
        {
        }
        public IEnumerator<Workset> GetEnumerator() => new List<Workset>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Reference : APIObject
    {
        public Reference(Element e)
        {
            ElementId = e.Id;
        }
        public ElementId ElementId { get; }
    }
}
