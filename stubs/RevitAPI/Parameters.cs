// Stand-in for Revit's API: parameter groups and labels, bindings, shared parameter files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameterGroup
    {
        INVALID = -1, PG_GENERAL, PG_DATA, PG_IDENTITY_DATA, PG_CONSTRAINTS, PG_GEOMETRY, PG_MATERIALS, PG_PHASING, PG_TEXT,
        PG_CONSTRUCTION, PG_GRAPHICS, PG_STRUCTURAL, PG_MECHANICAL, PG_ELECTRICAL, PG_PLUMBING, PG_ENERGY_ANALYSIS, PG_IFC,
        PG_VISIBILITY, PG_ANALYSIS_RESULTS, PG_GREEN_BUILDING
    }

    public enum BuiltInParameter
    {
        INVALID = -1, ALL_MODEL_MODEL, ALL_MODEL_MARK, ALL_MODEL_INSTANCE_COMMENTS, ALL_MODEL_TYPE_COMMENTS, ALL_MODEL_DESCRIPTION,
        ELEM_FAMILY_PARAM, ELEM_TYPE_PARAM, ELEM_FAMILY_AND_TYPE_PARAM, SYMBOL_NAME_PARAM, ALL_MODEL_FAMILY_NAME, MATERIAL_ID_PARAM,
        FAMILY_LEVEL_PARAM, WALL_BASE_CONSTRAINT, IFC_GUID
    }

    public enum BuiltInCategory
    {
        INVALID = -1, OST_Walls = -2000011, OST_Doors = -2000023, OST_Windows = -2000014, OST_Floors = -2000032,
        OST_Stairs = -2000120, OST_StairsRailing = -2000126, OST_GenericModel = -2000151, OST_Materials = -2000700,
        OST_StructuralFraming = -2001320, OST_StructuralColumns = -2001330, OST_Levels = -2000240
    }

    public static class LabelUtils
    {
        static readonly string[] labels =
        {
            "常规", "数据", "标识数据", "限制条件", "尺寸标注", "材质和装饰", "阶段化", "文字", "构造", "图形", "结构", "机械", "电气",
            "管道", "能量分析", "IFC 参数", "可见性", "分析结果", "绿色建筑属性"
        };
        public static string GetLabelFor(BuiltInParameterGroup g) => g >= 0 && (int)g < labels.Length ? labels[(int)g] : "其他";
    }

    public abstract class Binding : APIObject
    {
    }

    public abstract class ElementBinding : Binding
    {
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet cats)
        {
            Categories = cats;
        }
    }

    // Binding a definition to categories gives each element of those categories the parameter, empty.
    public class BindingMap : APIObject
    {
        internal Document doc;
        internal List<Tuple<Definition, Binding, BuiltInParameterGroup>> items = new List<Tuple<Definition, Binding, BuiltInParameterGroup>>();
        int Find(Definition d) => items.FindIndex(t => t.Item1.Name == d.Name);
        public Binding this[Definition d] => Find(d) < 0 ? null : items[Find(d)].Item2;
        public bool Contains(Definition d) => Find(d) >= 0;
        public bool Insert(Definition d, Binding b) => Insert(d, b, d.ParameterGroup);
        public bool Insert(Definition d, Binding b, BuiltInParameterGroup g)
        {
            if (Contains(d))
            {
                return false;
            }
            items.Add(Tuple.Create(d, b, g));
            Apply(items.Last());
            return true;
        }
        public bool ReInsert(Definition d, Binding b) => ReInsert(d, b, Find(d) < 0 ? d.ParameterGroup : items[Find(d)].Item3);
        public bool ReInsert(Definition d, Binding b, BuiltInParameterGroup g)
        {
            int i = Find(d);
            if (i >= 0)
            {
                items.RemoveAt(i);
            }
            return Insert(d, b, g);
        }
        internal void Apply(Tuple<Definition, Binding, BuiltInParameterGroup> t)
        {
            var cats = (t.Item2 as ElementBinding).Categories;
            foreach (Element e in doc.elements)
            {
                if (e.Category != null && cats.Contains(e.Category) && !(e is ElementType) && e.LookupParameter(t.Item1.Name) == null)
                {
                    var def = t.Item1 as ExternalDefinition;
                    e.parms.Add(new Parameter
                    {
                        Element = e,
                        Definition = new ExternalDefinition { Name = t.Item1.Name, ParameterType = t.Item1.ParameterType, ParameterGroup = t.Item3, GUID = def?.GUID ?? Guid.Empty },
                        StorageType = StorageOf(t.Item1.ParameterType)
                    });
                }
            }
        }
        internal static StorageType StorageOf(ParameterType t) => t == ParameterType.Text || t == ParameterType.URL ? StorageType.String :
            t == ParameterType.Integer || t == ParameterType.YesNo ? StorageType.Integer : t == ParameterType.Material ? StorageType.ElementId : StorageType.Double;
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name; Type = type;
        }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public bool UserModifiable { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string Description { get; set; } = "";
    }

    // The shared parameter text file: tab-separated *META/META, *GROUP/GROUP and *PARAM/PARAM lines.
    public class DefinitionFile : APIObject
    {
        internal DefinitionFile(string path)
        {
            Filename = path;
            Groups = new DefinitionGroups { file = this };
            var byId = new Dictionary<string, DefinitionGroup>();
            foreach (string[] f in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                if (f[0] == "GROUP" && f.Length > 2)
                {
                    Groups.items.Add(byId[f[1]] = new DefinitionGroup(this, f[2]));
                }
                else if (f[0] == "PARAM" && f.Length > 8 && byId.ContainsKey(f[5]))
                {
                    var g = byId[f[5]];
                    ParameterType t;
                    Enum.TryParse(f[3] == "TEXT" ? "Text" : f[3], true, out t);
                    g.Definitions.items.Add(new ExternalDefinition { GUID = Guid.Parse(f[1]), Name = f[2], ParameterType = t, OwnerGroup = g, Visible = f[6] == "1", Description = f[7], UserModifiable = f[8] == "1" });
                }
            }
        }
        public string Filename { get; }
        public DefinitionGroups Groups { get; }
        internal void Save()
        {
            var w = new List<string> { "# This is a Revit shared parameter file.", "# Do not edit manually.", "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME" };
            w.AddRange(Groups.items.Select((g, i) => "GROUP\t" + (i + 1) + "\t" + g.Name));
            w.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE");
            for (int i = 0; i < Groups.items.Count; i++)
            {
                foreach (ExternalDefinition d in Groups.items[i].Definitions)
                {
                    string t = d.ParameterType == ParameterType.Text ? "TEXT" : d.ParameterType.ToString().ToUpper();
                    w.Add(string.Join("\t", "PARAM", d.GUID, d.Name, t, "", i + 1, d.Visible ? 1 : 0, d.Description, d.UserModifiable ? 1 : 0));
                }
            }
            File.WriteAllLines(Filename, w);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        internal DefinitionFile file;
        internal List<DefinitionGroup> items = new List<DefinitionGroup>();
        public DefinitionGroup this[string name] => items.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            var g = new DefinitionGroup(file, name);
            items.Add(g);
            file.Save();
            return g;
        }
        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class DefinitionGroup : APIObject
    {
        internal DefinitionGroup(DefinitionFile f, string name)
        {
            Name = name;
            Definitions = new Definitions { file = f, group = this };
        }
        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        internal DefinitionFile file;
        internal DefinitionGroup group;
        internal List<Definition> items = new List<Definition>();
        public Definition this[string name] => items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions o)
        {
            var d = new ExternalDefinition { Name = o.Name, ParameterType = o.Type, GUID = o.GUID, OwnerGroup = group, Visible = o.Visible, UserModifiable = o.UserModifiable, Description = o.Description };
            items.Add(d);
            file.Save();
            return d;
        }
        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
