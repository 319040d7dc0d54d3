/*
 * Collects data from the active Revit document and view for export and keeps it in public lists
 * that callers read after construction. The constructor runs a fixed pipeline: it reads the colors
 * of the view filters, builds a material table with colors and texture file names, and records all
 * levels. It then adds stairs and ramps, followed by the other model elements, as
 * FamilyInstanceInfo records in m_DataInfo. Adding an element also registers its type and material
 * records and borrows color data from the material table. BuildParameterTable separately flattens
 * every visible element's parameters into comma-separated rows in listStr and listColor. Most of
 * the remaining methods are diagnostics that write to Debug output, task dialogs or text files.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Utility;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;

namespace IXRONO.Export
{
    /// <summary>
    /// Revit 导出
    /// </summary>
    public class ExportData
    {
        /// <summary>
        /// Element last taken from a single-element selection by the selection helpers. An empty or
        /// multi-element selection returns before this is assigned, so the field keeps whatever an
        /// earlier call stored.
        /// </summary>
        private Element m_selected;

        // 入口界面插件参数 
        private Document _revitDoc = null;
        /// <summary>
        /// The active view at construction time. It decides which elements count as hidden, which
        /// filters GetCategory reads and which view FbxExport exports.
        /// </summary>
        private View _revitView = null;

        // 获取Workset列表
        private IEnumerable<Workset> _AllWorksetList;

        /// <summary>
        /// 楼层参数列表(Level)
        /// </summary>
        public List<Core.NodeData> listNodeData;
        /// <summary>
        /// 族参数列表(FamilySymbol)
        /// </summary>
        public List<Core.NodeData2> listNodeData2;
        /// <summary>
        /// 颜色过滤器(FilterGraphicsSettings)
        /// </summary>
        public List<Core.ColorCategory> listColorCategory;

        /// <summary>
        /// 是否已导出
        /// </summary>
        public bool IsLoad = false;
        /// <summary>
        /// Export result. The constructor creates its four lists, and LoadLevel, LoadFamilySymbol,
        /// LoadMaterial and AddElementInstances append to them.
        /// </summary>
        public DataInfo m_DataInfo = new DataInfo();
        private List<int> listFamilySymbolId = new List<int>();
        private List<int> listMaterialId = new List<int>();
        /// <summary>
        /// One entry per Material in the document, built by GetMaterial and matched on the material
        /// id as a decimal string, e.g. "4567". AddElementInstances and BuildParameterTable take
        /// their colors from it.
        /// </summary>
        private List<Core.MyMaterial> myMaterialList = new List<Core.MyMaterial>();
        /// <summary>
        /// Output of BuildParameterTable: the header row of column names comes first, then one
        /// comma-joined row per element with one field per column.
        /// </summary>
        public List<string> listStr = new List<string>();
        /// <summary>
        /// Column names whose list position is the column index written into encoded rows.
        /// BuildParameterTable does not clear it, so indexes stay stable across repeated calls and
        /// the list only grows.
        /// </summary>
        public List<string> listColumn = new List<string>();
        /// <summary>
        /// Intermediate rows of "index:value," pairs that BuildParameterTable later decodes into
        /// fixed-width rows.
        /// </summary>
        public List<string> listValue = new List<string>();
        /// <summary>
        /// Distinct element type ids, appended in first-seen order by SetTypeElement.
        /// </summary>
        public List<int> listTypeElement = new List<int>();
        /// <summary>
        /// Color table: the header "构件编号,R,G,B,A" and then one row for each element whose color
        /// could be resolved.
        /// </summary>
        public List<string> listColor = new List<string>();

        /// <summary>
        /// Packed integer color of the current element. BuildParameterTable resets it to 0 for each
        /// element and uses the packed-color branch only when it is positive; GetMaterialColor
        /// writes it from a material's "颜色" parameter.
        /// </summary>
        int clrModel = 0;
        /// <summary>
        /// Id string of the first material found for the current element. Empty means none was
        /// found yet, and GetElementParameterColor treats a non-empty value as its signal to stop
        /// searching.
        /// </summary>
        string elementMaterialId = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public ExportData()
        {
            // Requires ExportCommand.CommandData to be set and a document to be open before
            // construction, because every later step reads from this document.
            _revitDoc = ExportCommand.CommandData.Application.ActiveUIDocument.Document;
            _revitView = _revitDoc.ActiveView;

            // The lists are created before the loaders run, because the loaders call Clear and Add
            // on them directly.
            m_DataInfo.familyInstances = new List<FamilyInstanceInfo>();
            m_DataInfo.familySymbols = new List<FamilySymbolInfo>();
            m_DataInfo.materials = new List<MaterialInfo>();
            m_DataInfo.levels = new List<LevelInfo>();

            // Fills listColorCategory from the active view's filter overrides; this step is
            // independent of the element data.
            GetCategory();

            // Must run before LoadElementInfo and LoadModelInfo, because AddElementInstances looks
            // up material color, texture and transparency in myMaterialList.
            GetMaterial(ExportCommand.CommandData);

            // Must also run before the element passes, because AddElementInstances resolves level
            // names against m_DataInfo.levels.
            LoadLevel();

            // Guarantees that the instance, material and symbol lists start empty before the
            // element passes. The levels list is kept because the passes depend on it.
            m_DataInfo.familyInstances.Clear();
            m_DataInfo.materials.Clear();
            m_DataInfo.familySymbols.Clear();

            // Stairs and ramps are added first. LoadModelInfo then skips those two categories, so
            // the second pass does not add them again.
            LoadElementInfo();
            LoadModelInfo();

            // Set only after every loading step has finished; a step that throws leaves it false.
            IsLoad = true;
        }

        /// <summary>
        /// (全部.itertools)看到元素类型ElementType和族FamilyInstance
        /// </summary>
        private void AllElement()
        {
            #region 全部元素
            // An element either is an element type or is not, so the union of the normal and
            // inverted filter passes every element in the document.
            FilteredElementCollector collectorAll = new FilteredElementCollector(_revitDoc);
            LogicalOrFilter dualtypefilter = new LogicalOrFilter(
                new ElementIsElementTypeFilter(false),
                new ElementIsElementTypeFilter(true)
            );
            collectorAll.WherePasses(dualtypefilter);
            // Count<Element> is the LINQ extension and enumerates the whole collector just to
            // produce the number shown.
            TaskDialog.Show("全部", collectorAll.Count<Element>().ToString());
            #endregion

            #region 族与类型
            FilteredElementCollector collectorFamilySymbol = new FilteredElementCollector(_revitDoc);
            // Passing true inverts the filter, so this collector keeps the elements that are not
            // element types.
            collectorFamilySymbol.WherePasses(new ElementIsElementTypeFilter(true));
            TaskDialog.Show("IsElement", collectorFamilySymbol.Count<Element>().ToString());
            #endregion

            #region 族与类型
            FilteredElementCollector collectorFamilyInstance = new FilteredElementCollector(_revitDoc);
            // With false the filter is not inverted and keeps only element types.
            collectorFamilyInstance.WherePasses(new ElementIsElementTypeFilter(false));
            TaskDialog.Show("IsNotElement", collectorFamilyInstance.Count<Element>().ToString());
            #endregion

            #region 风管
            int allDuctCount = 0;
            int typeDuctCount = 0;
            int instanceDuctCount = 0;
            // The three loops count Duct objects in the full set and in each half of it. A Duct is
            // not an element type, so only the first two counters can grow.
            foreach (Element e in collectorAll)
            {
                if (e is Duct)
                {
                    allDuctCount++;
                }
            }
            foreach (Element e in collectorFamilySymbol)
            {
                if (e is Duct)
                {
                    typeDuctCount++;
                }
            }
            foreach (Element e in collectorFamilyInstance)
            {
                if (e is Duct)
                {
                    instanceDuctCount++;
                }
            }
            TaskDialog.Show("duct", allDuctCount + "," + typeDuctCount + "," + instanceDuctCount);
            #endregion
        }
        /// <summary>
        /// (所有元素.itertools)看到元素类型ElementType
        /// </summary>
        private void ExportElementImpl()
        {
            FilteredElementCollector collectorElementType = new FilteredElementCollector(_revitDoc);
            collectorElementType.WherePasses(new ElementIsElementTypeFilter(true));
            // The inverted filter above keeps non-type elements, so this else-if chain tests
            // instance classes. The first class that matches wins: a Ceiling stops at the Ceiling
            // branch, even though it is also a CeilingAndFloor.
            foreach (Element e in collectorElementType)
            {
                if (e is AreaScheme)
                {
                    Debug.Print(string.Format("AreaScheme==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is AssemblyInstance)
                {
                    Debug.Print(string.Format("AssemblyInstance==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is BeamSystem)
                {
                    Debug.Print(string.Format("BeamSystem==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Ceiling)
                {
                    Debug.Print(string.Format("Ceiling==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is CeilingAndFloor || e is Floor) //楼板
                {
                    Debug.Print(string.Format("CeilingAndFloor || Floor==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is CurveElement)
                {
                    Debug.Print(string.Format("CurveElement==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is CurtainSystem)
                {
                    Debug.Print(string.Format("CurtainSystem==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is DuctInsulation)
                {
                    Debug.Print(string.Format("DuctInsulation==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is DuctLining)
                {
                    Debug.Print(string.Format("DuctLining==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Autodesk.Revit.DB.Structure.FabricArea)
                {
                    Debug.Print(string.Format("FabricArea==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Autodesk.Revit.DB.Structure.FabricSheet)
                {
                    Debug.Print(string.Format("FabricSheet==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is FaceWall)
                {
                    Debug.Print(string.Format("FaceWall==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is FamilyInstance)
                {
                    Debug.Print(string.Format("FamilyInstance==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is FilledRegion)
                {
                    Debug.Print(string.Format("FilledRegion==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Grid)
                {
                    Debug.Print(string.Format("Grid==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is HostedSweep)
                {
                    Debug.Print(string.Format("HostedSweep==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Part)
                {
                    Debug.Print(string.Format("Part==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is PipeInsulation)
                {
                    Debug.Print(string.Format("PipeInsulation==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Autodesk.Revit.DB.Architecture.Railing)
                {
                    Debug.Print(string.Format("Railing==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is RoofBase)
                {
                    Debug.Print(string.Format("RoofBase==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is SpatialElement)
                {
                    Debug.Print(string.Format("SpatialElement==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is TextNote)
                {
                    Debug.Print(string.Format("TextNote==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Autodesk.Revit.DB.Architecture.TopographySurface)
                {
                    Debug.Print(string.Format("TopographySurface==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Autodesk.Revit.DB.Structure.Truss)
                {
                    Debug.Print(string.Format("Truss==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Wall)
                {
                    Debug.Print(string.Format("Wall==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is WallSweep)
                {
                    Debug.Print(string.Format("WallSweep==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else if (e is Zone)
                {
                    // Zone elements are printed with the same "Other" prefix as the fallback, but
                    // they still include category id and name.
                    Debug.Print(string.Format("Other==>[Category.Id:{0}] [Category.Name:{1}] [族与类型:{2}]", e.Category.Id, e.Category.Name, e.Name));
                }
                else
                {
                    // The fallback prints only id and name, so elements of any class not listed
                    // above are never asked for their category here.
                    Debug.Print(string.Format("Other==>[Id:{0}] [族与类型:{1}]", e.Id, e.Name));
                }
            }
        }

        /// <summary>
        /// 集合列表
        /// </summary>
        private void LoadLevel()
        {
            // Clearing first means a repeated call replaces the level list instead of duplicating
            // it.
            m_DataInfo.levels.Clear();
            FilteredElementCollector collector = new FilteredElementCollector(_revitDoc);

            // OfClass(Level) collects every level in the document, not only the levels visible in
            // the active view.
            ICollection<Element> levelCollection = collector.OfClass(typeof(Level)).ToElements();
            foreach (Element e in levelCollection)
            {
                Debug.Print("标高>" + e.Id + ":" + e.Name);
                LevelInfo info = new LevelInfo();
                // The integer id is stored so AddElementInstances can compare it directly with
                // Element.LevelId.IntegerValue.
                info.id = e.Id.IntegerValue;
                info.name = e.Name;

                m_DataInfo.levels.Add(info);
            }
        }
        /// <summary>
        /// 集合列表
        /// </summary>
        private string LoadFamilySymbol(Element el)
        {
            // Returns the type's "部件代码" value, or "" when the type has none, and makes sure each
            // type id is recorded only once. On the first call for an id the value comes out of
            // AddSymbolMemberInfo through ref; on later calls it is read back from the cached
            // InfoKV groups.
            string uniteCode = "";
            if (el != null)
            {
                bool isFind = false;
                bool hasCode = false;

                int id = el.Id.IntegerValue;
                // Linear search over the recorded types; the cost grows with the number of
                // distinct types seen so far.
                if (m_DataInfo.familySymbols.Count > 0)
                {
                    foreach (FamilySymbolInfo _e in m_DataInfo.familySymbols)
                    {
                        if (_e.id == id)
                        {
                            foreach (InfoClass _item in _e.familySymbolInfo)
                            {
                                foreach (InfoKV _info in _item.info)
                                {
                                    if ("部件代码" == _info.key)
                                    {
                                        // Stops at the first "部件代码" entry in any group. The cache
                                        // only holds non-empty values, so a type without a code
                                        // leaves uniteCode as "".
                                        hasCode = true;
                                        uniteCode = _info.value;
                                        break;
                                    }
                                }
                                if (hasCode) { break; }
                            }
                            // Marking the type as found even when it has no code keeps a second
                            // FamilySymbolInfo from being added for the same id.
                            isFind = true;
                            break;
                        }
                    }
                }

                if (!isFind)
                {
                    FamilySymbolInfo info = new FamilySymbolInfo();
                    info.id = id;
                    // Starts at 0, which means no material. AddSymbolMemberInfo overwrites it
                    // through ref when a parameter points at an element in the "材质" category.
                    info.materialId = 0;
                    info.familySymbolName = el.Name;
                    info.familySymbolInfo = AddSymbolMemberInfo(el.Parameters, ref info.materialId, ref uniteCode);

                    m_DataInfo.familySymbols.Add(info);
                }
            }
            return uniteCode;
        }
        /// <summary>
        /// 集合列表
        /// </summary>
        private void LoadMaterial(Element el)
        {
            // Records each material id at most once; a null element or an already recorded id
            // leaves m_DataInfo.materials unchanged.
            if (el != null)
            {
                bool isFind = false;
                int id = el.Id.IntegerValue;

                if (m_DataInfo.materials.Count > 0)
                {
                    foreach (MaterialInfo _e in m_DataInfo.materials)
                    {
                        if (_e.id == id)
                        {
                            isFind = true;
                            break;
                        }
                    }
                }

                if (!isFind)
                {

                    MaterialInfo info = new MaterialInfo();
                    info.id = id;
                    info.materialName = el.Name;
                    // The material's own parameters are grouped by AddMaterialMemberInfo, which
                    // does not follow element references.
                    info.materialInfo = AddMaterialMemberInfo(el.Parameters);

                    m_DataInfo.materials.Add(info);
                }
            }
        }

        private void LoadElementInfo()
        {
            #region 模型图元
            // The union filter lets both type and non-type elements through; the category switch
            // below does the real narrowing.
            FilteredElementCollector collector = new FilteredElementCollector(_revitDoc);
            LogicalOrFilter allfilter = new LogicalOrFilter(
                 new ElementIsElementTypeFilter(false),
                 new ElementIsElementTypeFilter(true)
             );
            collector.WherePasses(allfilter);
            foreach (Element e in collector)
            {
                // Elements hidden in the active view are left out of the export; LoadModelInfo
                // applies the same rule.
                if (e.IsHidden(_revitView))
                {
                    continue;
                }
                // Elements without a category cannot match the switch and are skipped.
                if (e.Category != null)
                {
                    // Whitelist: only categories displayed as "坡道" (ramp) or "楼梯" (stairs) break
                    // out of the switch to reach AddElementInstances. Every other category
                    // continues the foreach. Category.Name is the localized display name, so the
                    // match depends on the UI language.
                    switch (e.Category.Name)
                    {
                        case "坡道":
                        case "楼梯":
                            break;
                        default:
                            continue;
                    }

                    AddElementInstances(e);
                }
            }
            #endregion
        }
        /// <summary>
        /// 常规模型类别里会包括了实时模型的类别缺少了类别为场地的图元和隐藏类别为MEP的图元
        /// </summary>
        private void LoadModelInfo()
        {
            // Collects the model element classes listed below, except stairs and ramps, which
            // LoadElementInfo has already added.
            FilteredElementCollector collector = new FilteredElementCollector(_revitDoc);

            #region 使用ClassFilter
            ElementClassFilter elementClassFilter = new ElementClassFilter(typeof(FamilyInstance));
            ElementClassFilter elementClassFilter2 = new ElementClassFilter(typeof(HostObject));
            ElementClassFilter elementClassFilter3 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.TopographySurface));
            ElementClassFilter elementClassFilter4 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.Railing));
            ElementClassFilter elementClassFilter5 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.TopRail));
            ElementClassFilter elementClassFilter6 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.AnalyticalModel));
            ElementClassFilter elementClassFilter7 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Structure.AnalyticalModelColumn));
            ElementClassFilter elementClassFilter8 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.Stairs));
            ElementClassFilter elementClassFilter9 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.StairsLanding));
            ElementClassFilter elementClassFilter10 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.StairsRun));
            ElementClassFilter elementClassFilter11 = new ElementClassFilter(typeof(Autodesk.Revit.DB.ModelText));
            ElementClassFilter elementClassFilter12 = new ElementClassFilter(typeof(CurveElement));


            IList<ElementFilter> list = new List<ElementFilter>();
            list.Add(elementClassFilter);
            list.Add(elementClassFilter2);
            list.Add(elementClassFilter3);
            list.Add(elementClassFilter4);
            list.Add(elementClassFilter5);
            list.Add(elementClassFilter6);
            list.Add(elementClassFilter7);
            list.Add(elementClassFilter8);
            list.Add(elementClassFilter9);
            list.Add(elementClassFilter10);
            list.Add(elementClassFilter11);
            list.Add(elementClassFilter12);

            // An OR of class filters: an element is collected once even if it matches more than
            // one class, for example a Railing that is also caught by another filter.
            LogicalOrFilter orfilter = new LogicalOrFilter(list);
            #endregion

            collector.WherePasses(orfilter);
            foreach (Element e in collector)
            {
                // 楼梯与坡道已由LoadElementInfo加入
                if (e.IsHidden(_revitView) || e.Category != null && (e.Category.Name == "楼梯" || e.Category.Name == "坡道"))
                {
                    continue;
                }
                AddElementInstances(e);
            }
        }
        
        /// <summary>
        /// 获取父级元素
        /// </summary>
        private void GetElementParameterLevel(ref int _levelId, ref string _levelName, Element _elem)
        {
            // Searches only while both outputs are still at their "not found" values of "" and 0.
            // That is also what ends the recursion: the nested call below sees the outputs already
            // set and returns at once.
            if (_levelName == "" && _levelId == 0)
            {
                foreach (Parameter q in _elem.Parameters)
                {
                    if (q == null)
                    {
                        continue;
                    }
                    if (q.Definition == null)
                    {
                        continue;
                    }

                    // Only parameters displayed as "参照标高" or "底部标高" are considered, and only when
                    // they store an ElementId. The names are localized display names.
                    if ("参照标高" == q.Definition.Name || "底部标高" == q.Definition.Name)
                    {
                        StorageType storageType = q.StorageType;
                        if (storageType != StorageType.ElementId)
                        {
                            continue;
                        }
                        // Rebuilds the ElementId from its integer value before resolving it;
                        // GetElement returns null for ids that match no element.
                        ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                        Element _e = _revitDoc.GetElement(paramId);
                        if (_e != null)
                        {
                            _levelId = _e.Id.IntegerValue;
                            // The name is the parameter's display string, not the level element's
                            // Name. Example: a base-level parameter pointing at level 311 gives
                            // _levelId 311 and the text shown for that parameter.
                            _levelName = q.AsValueString();
                            GetElementParameterLevel(ref _levelId, ref _levelName, _e);
                        }
                    }

                    // Stops scanning parameters once both id and name are filled. If the display
                    // string is empty, the loop keeps going and a later match can overwrite the
                    // id.
                    if (_levelName != "" && _levelId != 0)
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 元素信息
        /// </summary>
        /// <param name="el"></param>
        private void AddElementInstances(Element el)
        {
            // Builds one FamilyInstanceInfo for the element and appends it to
            // m_DataInfo.familyInstances. Calling it twice for the same element appends two
            // records.
            FamilyInstanceInfo instance = new FamilyInstanceInfo();

            #region 数值
            // Elements without a level report an invalid LevelId, whose integer value matches no
            // loaded level, so they take the fallback path below.
            instance.levelId = el.LevelId.IntegerValue;
            // "<无>" is a sentinel meaning no level was matched; the check below relies on this
            // exact string.
            instance.levelName = "<无>";
            instance.id = el.Id.IntegerValue;
            instance.transparency = 0;
            instance.familySymbolId = 0;
            instance.materialId = 0;
            instance.colorFilter = 0;
            instance.detailCode = "";
            instance.uniteCode = "";
            instance.familyName = "";
            instance.familySymbolName = "";
            instance.materialFileName = "";
            // Resolves the level name from levels captured by LoadLevel, so LoadLevel must have
            // run first.
            if (m_DataInfo.levels.Count > 0)
            {
                foreach (LevelInfo level in m_DataInfo.levels)
                {
                    if (level.id == instance.levelId)
                    {
                        instance.levelName = level.name;

                        break;
                    }
                }
            }
            if (instance.levelName == "<无>")
            {
                // Reset to 0 and "" because GetElementParameterLevel only searches while both
                // outputs hold these initial values.
                instance.levelId = 0;
                instance.levelName = "";
                GetElementParameterLevel(ref instance.levelId, ref instance.levelName, el);
                // Only the name decides success. If no level name is found, the id becomes -1 and
                // the sentinel name is restored. Example: a railing with LevelId -1 and no "底部标高"
                // parameter ends with levelId -1 and "<无>".
                if (instance.levelName == "")
                {
                    instance.levelId = -1;
                    instance.levelName = "<无>";
                }
            }

            // Besides grouping the parameters, AddMemberInfo fills the ref fields and, as side
            // effects, records the element's type via LoadFamilySymbol and its material via
            // LoadMaterial.
            instance.memberInfo = AddMemberInfo(el.Parameters, ref instance.materialId, ref instance.familySymbolId, ref instance.familySymbolName, ref instance.familyName, ref instance.detailCode, ref instance.uniteCode);
            if (instance.familyName == "")
            {
                // Falls back to the element's Name when no "族" parameter was found or its value
                // was empty.
                instance.familyName = el.Name;
            }
            // An instance with no material of its own takes the material of its type. The type
            // record was created during AddMemberInfo, so the lookup finds it when a "类型 ID"
            // parameter was present.
            if (instance.materialId == 0)
            {
                if (m_DataInfo.familySymbols.Count > 0)
                {
                    foreach (FamilySymbolInfo fs in m_DataInfo.familySymbols)
                    {
                        if (fs.id == instance.familySymbolId)
                        {
                            instance.materialId = fs.materialId;
                            break;
                        }
                    }
                }
            }

            if (instance.materialId > 0)
            {
                string _materialId = instance.materialId.ToString();
                foreach (Core.MyMaterial material in myMaterialList)
                {
                    if (material.id == _materialId)
                    {
                        // Packs the color as R + G*256 + B*65536 from the decimal strings written
                        // by GetMaterial. Example: R=255, G=128, B=0 gives 255 + 32768 + 0 =
                        // 33023.
                        instance.color = int.Parse(material.red) + int.Parse(material.green) * 256 + int.Parse(material.blue) * 256 * 256;
                        // Texture file name and transparency come from the same material entry;
                        // materialFileName stays "" if GetMaterial found no bitmap.
                        instance.materialFileName = material.materialFileName;
                        instance.transparency = material.transparency;
                        break;
                    }
                }
            }
            #endregion

            #region 赋值
            // Display key "Family Type [id]" with both names trimmed, e.g. "Door 900 [12345]". An
            // empty type name leaves two spaces before the bracket.
            instance.modelId = instance.familyName.Trim() + " " + instance.familySymbolName.Trim() + " [" + instance.id + "]";
            m_DataInfo.familyInstances.Add(instance);
            #endregion
        }

        /// <summary>
        /// 构件信息
        /// </summary>
        private List<InfoClass> AddMemberInfo(ParameterSet _paramSet, ref int _materialId, ref int _familySymbolId, ref string _familySymbolName, ref string _familyName, ref string _detailCode, ref string _uniteCode)
        {
            #region 构件信息
            // Returns the element's parameters grouped by parameter-group label, with each
            // distinct key/value pair stored once per group. Through ref it also reports the type
            // id, material id, family and type names, the mark and the type's "部件代码" value.
            string val = string.Empty;
            string key = string.Empty;
            string cls = string.Empty;
            List<InfoClass> listInfo = new List<InfoClass>();

            foreach (Parameter q in _paramSet)
            {
                if (q == null)
                {
                    continue;
                }
                if (q.Definition == null)
                {
                    continue;
                }

                // cls is the localized label of the parameter group; groups are matched by this
                // text, not by the enum value.
                cls = LabelUtils.GetLabelFor(q.Definition.ParameterGroup);
                key = q.Definition.Name;

                switch (q.StorageType)
                {
                    case StorageType.Double:
                        val = q.AsValueString();
                        break;
                    // For ElementId parameters the display string is computed, but the check
                    // further down never stores it in the groups; only the side effects below use
                    // the referenced element.
                    case StorageType.ElementId:
                        val = q.AsValueString();

                        ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                        Element _e = _revitDoc.GetElement(paramId);
                        if (_e != null)
                        {
                            // The parameter displayed as "类型 ID" identifies the element's type: it
                            // sets _familySymbolId and gets the type's code from LoadFamilySymbol,
                            // which records the type on first sight.
                            if ("类型 ID" == key)
                            {
                                // Only positive ids are taken, so references with negative integer
                                // ids are ignored.
                                if (_e.Id.IntegerValue > 0)
                                {
                                    _familySymbolId = _e.Id.IntegerValue;

                                    _uniteCode = LoadFamilySymbol(_e);
                                }
                            }
                            else if (_e.Category != null && _e.Category.Name == "材质")
                            {
                                if (_e.Id.IntegerValue > 0)
                                {
                                    _materialId = _e.Id.IntegerValue;

                                    LoadMaterial(_e);
                                }
                            }
                        }

                        _e = null;
                        paramId = null;
                        break;
                    case StorageType.Integer:
                        val = q.AsValueString();
                        break;
                    case StorageType.String:
                        val = q.AsString();
                        break;
                    case StorageType.None:
                        val = q.AsValueString();
                        break;
                    default:
                        val = "<未知值>";
                        break;
                }
                // Null, the literal text "null" and the "<未知值>" sentinel all become "", so the
                // check below never stores them.
                if (val == null || val == "null" || val == "<未知值>") val = "";
                // Family name, type name and mark are picked up by localized parameter name.
                // Matching stays exact and untrimmed here, while the stored copies below are
                // trimmed.
                if ("族" == key)
                {
                    _familyName = val;
                }
                else if ("类型" == key)
                {
                    _familySymbolName = val;
                }
                else if ("标记" == key)
                {
                    _detailCode = val;
                }

                // Stores only non-empty values of non-ElementId parameters.
                if (q.StorageType != StorageType.ElementId && val != "")
                {
                    bool isFind = false;
                    InfoKV info = new InfoKV();
                    info.key = key.Trim();
                    info.value = val.Trim();

                    // Finds the group with the same label. Inside it, an identical key/value pair
                    // is skipped and anything else is appended. The break after the first matching
                    // group is enough because each label appears in only one InfoClass.
                    if (listInfo.Count > 0)
                    {
                        foreach (InfoClass item in listInfo)
                        {
                            if (cls == item.value)
                            {
                                foreach (InfoKV _info in item.info)
                                {
                                    if (_info.key == info.key && _info.value == info.value)
                                    {
                                        isFind = true;
                                        break;
                                    }
                                }
                                if (!isFind)
                                {
                                    item.info.Add(info);
                                    isFind = true;
                                }
                                break;
                            }
                        }
                    }
                    // No group with this label exists yet, so a new one is started. Example: two
                    // parameters in the same group produce one InfoClass holding two InfoKV
                    // entries.
                    if (!isFind)
                    {
                        InfoClass cinfo = new InfoClass();
                        cinfo.value = cls;
                        cinfo.info = new List<InfoKV>();
                        cinfo.info.Add(info);

                        listInfo.Add(cinfo);
                    }
                }
            }
            #endregion

            return listInfo;
        }
        /// <summary>
        /// 构件信息
        /// </summary>
        private List<InfoClass> AddSymbolMemberInfo(ParameterSet _paramSet, ref int _materialId, ref string _uniteCode)
        {
            #region 构件信息
            // Same grouping as AddMemberInfo, applied to a type's parameters. It is called once
            // per distinct type from LoadFamilySymbol and reports only the material id and the
            // "部件代码" value.
            string val = string.Empty;
            string key = string.Empty;
            string cls = string.Empty;
            List<InfoClass> listInfo = new List<InfoClass>();

            foreach (Parameter q in _paramSet)
            {
                if (q == null)
                {
                    continue;
                }
                if (q.Definition == null)
                {
                    continue;
                }

                cls = LabelUtils.GetLabelFor(q.Definition.ParameterGroup);
                key = q.Definition.Name;

                switch (q.StorageType)
                {
                    case StorageType.Double:
                        val = q.AsValueString();
                        break;
                    case StorageType.ElementId:
                        val = q.AsValueString();

                        ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                        Element _e = _revitDoc.GetElement(paramId);
                        if (_e != null)
                        {
                            // Type parameters are checked only for material references; there is
                            // no "类型 ID" branch here, so the type walk does not recurse into other
                            // types.
                            if (_e.Category != null && _e.Category.Name == "材质")
                            {
                                if (_e.Id.IntegerValue > 0)
                                {
                                    _materialId = _e.Id.IntegerValue;

                                    LoadMaterial(_e);
                                }
                            }
                        }

                        _e = null;
                        paramId = null;
                        break;
                    case StorageType.Integer:
                        val = q.AsValueString();
                        break;
                    case StorageType.String:
                        val = q.AsString();
                        break;
                    case StorageType.None:
                        val = q.AsValueString();
                        break;
                    default:
                        val = "<未知值>";
                        break;
                }
                if (val == null || val == "null" || val == "<未知值>") val = "";

                // Reads the code from the raw value before trimming, whereas LoadFamilySymbol's
                // cached path later returns the trimmed stored copy.
                if ("部件代码" == key)
                {
                    _uniteCode = val;
                }

                if (q.StorageType != StorageType.ElementId && val != "")
                {
                    bool isFind = false;
                    InfoKV info = new InfoKV();
                    info.key = key.Trim();
                    info.value = val.Trim();

                    if (listInfo.Count > 0)
                    {
                        foreach (InfoClass item in listInfo)
                        {
                            if (cls == item.value)
                            {
                                foreach (InfoKV _info in item.info)
                                {
                                    if (_info.key == info.key && _info.value == info.value)
                                    {
                                        isFind = true;
                                        break;
                                    }
                                }
                                if (!isFind)
                                {
                                    item.info.Add(info);
                                    isFind = true;
                                }
                                break;
                            }
                        }
                    }
                    if (!isFind)
                    {
                        InfoClass cinfo = new InfoClass();
                        cinfo.value = cls;
                        cinfo.info = new List<InfoKV>();
                        cinfo.info.Add(info);

                        listInfo.Add(cinfo);
                    }
                }
            }
            #endregion

            return listInfo;
        }
        /// <summary>
        /// 构件信息
        /// </summary>
        private List<InfoClass> AddMaterialMemberInfo(ParameterSet _paramSet)
        {
            #region 构件信息
            // Same grouping for a material's own parameters. ElementId values are only read as
            // display strings, and nothing is looked up or recorded as a side effect.
            string val = string.Empty;
            string key = string.Empty;
            string cls = string.Empty;
            List<InfoClass> listInfo = new List<InfoClass>();

            foreach (Parameter q in _paramSet)
            {
                if (q == null)
                {
                    continue;
                }
                if (q.Definition == null)
                {
                    continue;
                }

                cls = LabelUtils.GetLabelFor(q.Definition.ParameterGroup);
                key = q.Definition.Name;

                switch (q.StorageType)
                {
                    case StorageType.Double:
                        val = q.AsValueString();
                        break;
                    case StorageType.ElementId:
                        val = q.AsValueString();
                        break;
                    case StorageType.Integer:
                        val = q.AsValueString();
                        break;
                    case StorageType.String:
                        val = q.AsString();
                        break;
                    case StorageType.None:
                        val = q.AsValueString();
                        break;
                    default:
                        val = "<未知值>";
                        break;
                }
                // Unlike the other two grouping methods, this one does not clear the "<未知值>"
                // sentinel, so a parameter whose storage type hits the default branch is stored
                // with that text.
                if (val == null || val == "null") val = "";

                if (q.StorageType != StorageType.ElementId && val != "")
                {
                    bool isFind = false;
                    InfoKV info = new InfoKV();
                    info.key = key.Trim();
                    info.value = val.Trim();

                    if (listInfo.Count > 0)
                    {
                        foreach (InfoClass item in listInfo)
                        {
                            if (cls == item.value)
                            {
                                foreach (InfoKV _info in item.info)
                                {
                                    if (_info.key == info.key && _info.value == info.value)
                                    {
                                        isFind = true;
                                        break;
                                    }
                                }
                                if (!isFind)
                                {
                                    item.info.Add(info);
                                    isFind = true;
                                }
                                break;
                            }
                        }
                    }
                    if (!isFind)
                    {
                        InfoClass cinfo = new InfoClass();
                        cinfo.value = cls;
                        cinfo.info = new List<InfoKV>();
                        cinfo.info.Add(info);

                        listInfo.Add(cinfo);
                    }
                }
            }
            #endregion

            return listInfo;
        }

        /// <summary>
        /// Shows two wall counts in a dialog: one for the active view and one for the whole
        /// document.
        /// </summary>
        private void CountElements(Document doc)
        {
            StringBuilder rst = new StringBuilder();

            // Find all walls within active view:
            //
            FilteredElementCollector viewWallCollector
                = new FilteredElementCollector(doc, doc.ActiveView.Id);

            // The view-scoped collector returns only elements visible in the active view.
            viewWallCollector.OfCategory(BuiltInCategory.OST_Walls);

            // one way to access the element IDs found:

            rst.AppendLine("Wall within active View:" + viewWallCollector.ToElementIds().Count);

            // Find all walls within the document:

            FilteredElementCollector wallInModelCollector = new FilteredElementCollector(doc);

            // No element-type filter is applied, so the document count can include wall types as
            // well as wall instances.
            wallInModelCollector.OfCategory(BuiltInCategory.OST_Walls);

            // other way to access the element IDs of a collector:

            rst.AppendLine("Wall within Document:" + wallInModelCollector.ToElementIds().Count);

            TaskDialog.Show("Wall", rst.ToString());
        }
        /// <summary>
        /// (interactive.itertools)文档选择
        /// </summary>
        private void TestSelectionPick()
        {
            // Diagnostic: requires exactly one selected element, lists all of its parameters in a
            // dialog, then shows the category and name of each element referenced by a "材质"
            // parameter.
            UIDocument ui = ExportCommand.CommandData.Application.ActiveUIDocument;

            //获取选择的模型

            ElementSet elemSet = new ElementSet();
            foreach (ElementId id in ui.Selection.GetElementIds())
            {
                elemSet.Insert(ui.Document.GetElement(id));
            }

            if (elemSet.Size == 0)
            {
                TaskDialog.Show("SelectionPick", "请选择元素！");
                return;
            }
            if (1 < elemSet.Size)
            {
                TaskDialog.Show("SelectionPick", "请选择一个元素！");
                return;
            }

            // The selection holds exactly one element at this point, so the loop just assigns it.
            foreach (Element e in elemSet)
            {
                m_selected = e;
            }

            if (m_selected != null)
            {
                string strShow = "";

                ParameterSet _paramSet = m_selected.Parameters;
                foreach (Parameter q in _paramSet)
                {
                    // Concatenates the group enum, the parameter name and the display value, one
                    // line per parameter.
                    strShow = strShow + q.Definition.ParameterGroup + "," + q.Definition.Name + "," + q.AsValueString() + "\n";
                }
                TaskDialog.Show("parameter", strShow);

                foreach (Parameter q in _paramSet)
                {
                    if (q.Definition.Name == "材质")
                    {
                        // Every parameter named "材质" is read as an ElementId and resolved; ids
                        // that match no element yield null and are skipped.
                        ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                        Element _e = _revitDoc.GetElement(paramId);
                        if (_e != null)
                        {
                            TaskDialog.Show("类型属性", _e.Category.Name + "," + _e.Name);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// （属性类型）获取实例参数，参考
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private Autodesk.Revit.DB.Parameter FindParameter(Autodesk.Revit.DB.Element element)
        {
            // Returns the first parameter whose group value equals the literal below and whose
            // definition reports a Material parameter type, or null if there is none. While
            // scanning, it shows and counts the parameters of another group value.
            Parameter parameter = null;
            int groupParameterCount = 0;
            foreach (Parameter p in element.Parameters)
            {
                if (-5000101 == (int)p.Definition.ParameterGroup)
                {
                    TaskDialog.Show("G", p.Definition.Name);
                    groupParameterCount++;
                }
                Definition d = p.Definition;
                if ((int)d.ParameterGroup == -5000105 && d.ParameterType == ParameterType.Material)
                {
                    parameter = p;
                    break;
                }
            }
            // Reports how many parameters matched the first group value before the scan stopped,
            // so a break on a material match can leave the count short.
            TaskDialog.Show("i", groupParameterCount + "个");

            return parameter;
        }
        /// <summary>
        /// 得到模型颜色
        /// </summary>
        private void GetMaterial(Autodesk.Revit.UI.ExternalCommandData commandData)
        {
            // Rebuilds myMaterialList with one entry for every Material in the document, whether
            // or not a color or texture was found.
            myMaterialList.Clear();
            Document doc = commandData.Application.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ElementClassFilter materialFilter = new ElementClassFilter(typeof(Material));
            collector.WherePasses(materialFilter);
            IList<Element> materials = collector.ToElements();

            // Appearance assets from the application library. They are searched only when a
            // material's document asset has no properties of its own.
            AssetSet assets = app.get_Assets(AssetType.Appearance);

            foreach (Element e in materials)
            {
                Material mat = e as Material;
                if (mat != null)
                {
                    Core.MyMaterial _info = new Core.MyMaterial();
                    _info.id = mat.Id.IntegerValue.ToString();
                    _info.name = mat.Name;
                    _info.materialFileName = "";

                    ElementId matAppearanceId = mat.AppearanceAssetId;
                    // Color fields are filled only for a valid color; otherwise red, green, blue
                    // and transparency keep their defaults.
                    if (mat.Color.IsValid)
                    {
                        _info.red = mat.Color.Red.ToString();
                        _info.green = mat.Color.Green.ToString();
                        _info.blue = mat.Color.Blue.ToString();
                        _info.transparency = mat.Transparency;
                    }
                    if (matAppearanceId != ElementId.InvalidElementId)
                    {
                        AppearanceAssetElement appearanceElement = doc.GetElement(matAppearanceId) as AppearanceAssetElement;
                        if (appearanceElement != null)
                        {
                            Autodesk.Revit.Utility.Asset asset = appearanceElement.GetRenderingAsset();
                            // An asset with Size 0 carries no properties locally, so the matching
                            // library asset is located by both name and library name, and its
                            // properties are searched for the bitmap name.
                            if (asset.Size == 0)
                            {
                                foreach (Autodesk.Revit.Utility.Asset a in assets)
                                {
                                    if (a.Name == asset.Name && a.LibraryName == asset.LibraryName)
                                    {
                                        ReadMaterialAsset(a, mat.Id.ToString(), ref _info.materialFileName);
                                    }
                                }
                            }
                            else
                            {
                                // A local asset is searched directly: Asset derives from
                                // AssetProperty, so it enters ReadMaterialAssetProperty, whose
                                // APT_Asset branch walks its children.
                                ReadMaterialAssetProperty(asset, mat.Id.ToString(), mat.Name, ref _info.materialFileName);
                            }
                        }
                    }

                    myMaterialList.Add(_info);
                }
            }
        }

        /// <summary>
        /// Depth-first walk over an asset's properties that returns as soon as fileName is
        /// non-empty, so the first bitmap found wins.
        /// </summary>
        private void ReadMaterialAsset(Autodesk.Revit.Utility.Asset asset, string strMaterialId, ref string fileName)
        {
            string strName = asset.Name;

            for (int lLoop = 0; lLoop < asset.Size; lLoop++)
            {
                Autodesk.Revit.Utility.AssetProperty prop = asset[lLoop];
                ReadMaterialAssetProperty(prop, strMaterialId, strName, ref fileName);
                if (fileName != "") return;
            }
        }

        /// <summary>
        /// Looks for the string property named "unifiedbitmap_Bitmap" and keeps only the last path
        /// segment as the file name. It recurses into nested assets and connected properties until
        /// a name is found.
        /// </summary>
        private void ReadMaterialAssetProperty(Autodesk.Revit.Utility.AssetProperty prop, string strMaterialId, string strName, ref string fileName)
        {
            switch (prop.Type)
            {
                case Autodesk.Revit.Utility.AssetPropertyType.APT_String:
                    {
                        Autodesk.Revit.Utility.AssetPropertyString propString = prop as Autodesk.Revit.Utility.AssetPropertyString;

                        if ("unifiedbitmap_Bitmap" == propString.Name)
                        {
                            if (propString.Value != "")
                            {
                                // A value made of several '|'-separated paths keeps its last path
                                // and then that path's last '/' segment. Example:
                                // "1/Mats/brick.png|2/Mats/brick.png" gives "brick.png".
                                if (propString.Value.Contains("|"))
                                {
                                    string[] pathParts = propString.Value.Split(new char[] { '|' });
                                    if (pathParts.Length > 0)
                                    {
                                        string[] nameParts = pathParts[pathParts.Length - 1].Split(new char[] { '/' });
                                        if (nameParts.Length > 0)
                                        {
                                            fileName = nameParts[nameParts.Length - 1];
                                        }
                                    }
                                }
                                else if (propString.Value.Contains("\\"))
                                {
                                    string[] pathParts = propString.Value.Split(new char[] { '\\' });
                                    if (pathParts.Length > 0)
                                    {
                                        string[] nameParts = pathParts[pathParts.Length - 1].Split(new char[] { '/' });
                                        if (nameParts.Length > 0)
                                        {
                                            fileName = nameParts[nameParts.Length - 1];
                                        }
                                    }
                                }
                                else
                                {
                                    fileName = propString.Value;
                                }


                                // A second pass over both separators strips what the branch above
                                // left behind. String.Split always returns at least one element,
                                // so taking the last element is always possible.
                                string[] slashParts = fileName.Split(new char[] { '/' });
                                if (slashParts.Length > 0)
                                {
                                    fileName = slashParts[slashParts.Length - 1];
                                }

                                string[] barParts = fileName.Split(new char[] { '|' });
                                if (barParts.Length > 0)
                                {
                                    fileName = barParts[barParts.Length - 1];
                                }
                            }
                        }
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Asset:
                    {
                        // Nested assets are walked by ReadMaterialAsset, which shares the same
                        // fileName through ref.
                        Autodesk.Revit.Utility.Asset newAsset = prop as Autodesk.Revit.Utility.Asset;
                        ReadMaterialAsset(newAsset, strMaterialId, ref fileName);
                        break;
                    }
                default:
                    break;
            }

            // Once a name is found, connected properties are not visited.
            if (fileName != "") return;

            if (prop.NumberOfConnectedProperties == 0)
                return;
            // Properties connected to this one are searched next, each with the same early-exit
            // rule.
            foreach (Autodesk.Revit.Utility.AssetProperty curProp in prop.GetAllConnectedProperties())
            {
                ReadMaterialAssetProperty(curProp, strMaterialId, strName, ref fileName);
            }
        }

        /// <summary>
        /// 得到模型颜色
        /// </summary>
        public void GetMaterialColor()
        {
            // Diagnostic on exactly one selected element: for each non-paint material it reads the
            // "颜色" parameter as an integer, stores it in clrModel and prints its four bytes.
            UIDocument ui = ExportCommand.CommandData.Application.ActiveUIDocument;

            //获取选择的模型

            ElementSet elemSet = new ElementSet();
            foreach (ElementId id in ui.Selection.GetElementIds())
            {
                elemSet.Insert(ui.Document.GetElement(id));
            }

            if (elemSet.Size == 0)
            {
                TaskDialog.Show("ExportData", "请选择元素！");
                return;
            }
            if (1 < elemSet.Size)
            {
                TaskDialog.Show("ExportData", "请选择一个元素！");
                return;
            }

            foreach (Element e in elemSet)
            {
                m_selected = e;
            }

            if (m_selected != null)
            {
                // False asks for non-paint materials only; materials applied with the Paint tool
                // are not listed.
                ICollection<ElementId> materialIds = m_selected.GetMaterialIds(false);
                foreach (ElementId materialId in materialIds)
                {
                    Element material = _revitDoc.GetElement(materialId);

                    Debug.Print(materialId.IntegerValue.ToString());
                    Parameter colorParam = material.LookupParameter("颜色");
                    // Materials without a "颜色" parameter are skipped, and clrModel keeps its
                    // previous value.
                    if (colorParam == null)
                    {
                        continue;
                    }
                    clrModel = colorParam.AsInteger();

                    Debug.Print(m_selected.Id + ":" + clrModel.ToString());

                    byte[] bRGBA = ConvertClrRGBA(clrModel);
                    // Bytes are printed from index 3 down to 0; for example, 0x00FF8000 prints "0
                    // 128 255 0".
                    Debug.Print("bytes:" + bRGBA[3] + " " + bRGBA[2] + " " + bRGBA[1] + " " + bRGBA[0]);
                }
            }
        }

        /// <summary>
        /// 获取项目信息
        /// </summary>
        /// <returns></returns>
        public string GetProjectInformation()
        {
            // Returns the title of the document that owns the project information, which here is
            // _revitDoc itself.
            return _revitDoc.ProjectInformation.Document.Title;
        }

        /// <summary>
        /// FBX导出
        /// </summary>
        public bool FbxExport(string exportFolder, string exportFileName)
        {
            // Exports only the view captured at construction and returns the Boolean result of
            // Document.Export.
            ViewSet viewSet = new ViewSet();
            viewSet.Insert(_revitView);
            FBXExportOptions options = new FBXExportOptions();

            return _revitDoc.Export(exportFolder, exportFileName, viewSet, options);
        }
        /// <summary>
        /// 得到模型颜色
        /// </summary>
        public void TestSelection()
        {
            // Diagnostic on exactly one selected element: prints each parameter with both its
            // display string and its raw value. Each referenced element is dumped in turn through
            // GetElementNode.
            UIDocument ui = ExportCommand.CommandData.Application.ActiveUIDocument;

            //获取选择的模型

            ElementSet elemSet = new ElementSet();
            foreach (ElementId id in ui.Selection.GetElementIds())
            {
                elemSet.Insert(ui.Document.GetElement(id));
            }

            if (elemSet.Size == 0)
            {
                TaskDialog.Show("ExportData", "请选择元素！");
                return;
            }
            if (1 < elemSet.Size)
            {
                TaskDialog.Show("ExportData", "请选择一个元素！");
                return;
            }

            foreach (Element e in elemSet)
            {
                Debug.Print("构件编号>>>>>>>>>" + e.Id + "   " + e.Name + ">>>>>" + e.ToString());
                m_selected = e;
            }

            if (m_selected != null)
            {
                ParameterSet _paramSet = m_selected.Parameters;
                foreach (Parameter q in _paramSet)
                {
                    if (q == null)
                    {
                        continue;
                    }
                    if (q.Definition == null)
                    {
                        continue;
                    }

                    switch (q.StorageType)
                    {
                        case StorageType.Double:
                            Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsDouble : " + q.AsDouble() + "] ");
                            break;
                        case StorageType.ElementId:
                            Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsElementId : " + q.AsElementId() + "] ");

                            ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                            Element _e = _revitDoc.GetElement(paramId);
                            if (_e != null)
                            {
                                // The type reference is also printed in full by PrintElementInfo
                                // before the generic walk below.
                                if ("类型 ID" == q.Definition.Name)
                                {
                                    if (_e.Id.IntegerValue > 0)
                                    {
                                        PrintElementInfo(_e);
                                        Debug.Print("族类型 ID>>>>>>>>>" + _e.Id);
                                    }
                                }

                                // Every resolvable ElementId reference is followed, and
                                // GetElementNode keeps recursing through the references of the
                                // referenced element.
                                GetElementNode(_e);
                            }
                            break;
                        case StorageType.Integer:
                            Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsInteger : " + q.AsInteger() + "] ");
                            break;
                        case StorageType.String:
                            Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsString : " + q.AsString() + "] ");
                            break;
                        case StorageType.None:
                            Debug.Print(q.Definition.Name + " : " + q.AsValueString());
                            break;
                        default:
                            break;
                    }
                }
                
                Debug.Print("构件编号>>>>>>>>>End : " + m_selected.Id);
            }
        }
        /// <summary>
        /// 供TestSelection测试使用
        /// </summary>
        private void PrintElementInfo(Element _elem)
        {
            // Prints each parameter of the element with its group label and raw value. It recurses
            // into the referenced type and walks all other references through GetElementNode.
            string strClass = "";
            ParameterSet paraList = _elem.Parameters;
            foreach (Parameter q in paraList)
            {
                if (q == null)
                {
                    continue;
                }
                if (q.Definition == null)
                {
                    continue;
                }

                strClass = LabelUtils.GetLabelFor(q.Definition.ParameterGroup);
                // The group label is printed twice, followed by the parameter name in brackets.
                Debug.Print(strClass + " : " + strClass + " [" + q.Definition.Name + "] ");
                // Parameters in the group labelled "构造" get their name printed once more.
                if (strClass == "构造")
                {
                    Debug.Print(q.Definition.Name);
                }

                switch (q.StorageType)
                {
                    case StorageType.Double:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsDouble : " + q.AsDouble() + "] ");
                        break;
                    case StorageType.ElementId:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsElementId : " + q.AsElementId() + "] ");

                        ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                        Element _e = _revitDoc.GetElement(paramId);
                        if (_e != null)
                        {
                            if ("类型 ID" == q.Definition.Name)
                            {
                                if (_e.Id.IntegerValue > 0)
                                {
                                    // A "类型 ID" parameter found on a type leads here again, so the
                                    // walk can descend through chains of types.
                                    PrintElementInfo(_e);
                                    Debug.Print("族类型 ID>>>>>>>>>" + _e.Id);
                                }
                            }

                            GetElementNode(_e);
                        }
                        break;
                    case StorageType.Integer:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsInteger : " + q.AsInteger() + "] ");
                        break;
                    case StorageType.String:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsString : " + q.AsString() + "] ");
                        break;
                    case StorageType.None:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString());
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// 读取layer级基本材料c#
        /// </summary>
        private void ReadWallLayer()
        {
            // Asks the user to pick one element and shows the names of the materials in the layers
            // of its wall type.
            string message = null;

            UIDocument ui = ExportCommand.CommandData.Application.ActiveUIDocument;
            // PickObject waits for the user; cancelling the pick throws an
            // OperationCanceledException out of this method.
            Reference reference = ui.Selection.PickObject(ObjectType.Element);
            Wall wall = ui.Document.GetElement(reference) as Wall;
            if (wall != null)
            {
                CompoundStructure compoundStructure = wall.WallType.GetCompoundStructure();
                IList<CompoundStructureLayer> layers = compoundStructure.GetLayers();
                foreach (CompoundStructureLayer layer in layers)
                {
                    if (layer.MaterialId != ElementId.InvalidElementId)
                    {
                        Material material = ui.Document.GetElement(layer.MaterialId) as Material;
                        if (material != null)
                        {
                            // message starts as null, and C# string concatenation treats null as
                            // empty, so the first += yields just the first name and a newline.
                            message += material.Name + "\n";
                        }
                    }
                }
            }

            // A pick that is not a wall, or a wall whose layers have no materials, shows the
            // dialog with no text.
            TaskDialog.Show("ReadWallLayer", message);
        }
        /// <summary>
        /// 找父级元素(copy)
        /// </summary>
        private void GetElementNode(Element el)
        {
            // Prints every parameter of the element between start and end markers and recurses
            // depth-first into each element that an ElementId parameter references.
            Debug.Print("元素编号>>>>>>>>>Start : " + el.Id);
            foreach (Parameter q in el.Parameters)
            {
                if (q == null)
                {
                    continue;
                }
                if (q.Definition == null)
                {
                    continue;
                }

                switch (q.StorageType)
                {
                    case StorageType.Double:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsDouble : " + q.AsDouble() + "] ");
                        break;
                    case StorageType.ElementId:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsElementId : " + q.AsElementId() + "] ");

                        ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                        Element _e = _revitDoc.GetElement(paramId);
                        // Recursion continues for as long as the references resolve to elements.
                        if (_e != null) GetElementNode(_e);
                        break;
                    case StorageType.Integer:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsInteger : " + q.AsInteger() + "] ");
                        break;
                    case StorageType.String:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString() + " [AsString : " + q.AsString() + "] ");
                        break;
                    case StorageType.None:
                        Debug.Print(q.Definition.Name + " : " + q.AsValueString());
                        break;
                    default:
                        break;
                }
            }
            Debug.Print("元素编号>>>>>>>>>End : " + el.Id);
        }

        private void GetCategory()
        {
            // Rebuilds listColorCategory from the filters applied to the active view, keeping only
            // filters whose projection fill color override is valid.
            listColorCategory = new List<Core.ColorCategory>();

            View view = _revitDoc.ActiveView;
            ICollection<ElementId> filters = view.GetFilters();

            // Starting gray that the first iteration overwrites; it never ends up in the list.
            Autodesk.Revit.DB.Color color = new Autodesk.Revit.DB.Color(127, 127, 127);
            foreach (ElementId filterId in filters)
            {
                Element filterElement = _revitDoc.GetElement(filterId);

                OverrideGraphicSettings ogs = view.GetFilterOverrides(filterId);
                // Only the projection fill color is read; cut colors and line colors play no part.
                color = ogs.ProjectionFillColor;
                if (color.IsValid)
                {
                    Core.ColorCategory cct = new Core.ColorCategory();
                    cct.id = filterElement.Id.IntegerValue.ToString();
                    cct.name = filterElement.Name;
                    cct.red = color.Red.ToString();
                    cct.green = color.Green.ToString();
                    cct.blue = color.Blue.ToString();
                    // Transparency comes from the same override and is stored as a string, like
                    // the color channels.
                    cct.transparency = ogs.Transparency.ToString();

                    listColorCategory.Add(cct);
                }
            }
        }
        /// <summary>
        /// 得到工作集列表
        /// </summary>
        public void GetFamilyList()
        {
            // Diagnostic: lists the user worksets sorted by name, shows their count, then prints
            // the elements of each one and shows how many worksets were scanned.
            List<Workset> _worksets = new List<Workset>();
            List<Element> _levels = new List<Element>();

            int _worksetCount = 0;

            #region （方法1）过滤工作集
            FilteredWorksetCollector wsFilter = new FilteredWorksetCollector(_revitDoc);
            // Only user worksets are kept; the ordering by name fixes the order of the Debug
            // output and of the scan below.
            this._AllWorksetList = wsFilter
                .Where(p => p.Kind == WorksetKind.UserWorkset)
                .OrderBy(p => p.Name)
                .ToList();
            foreach (Workset ws in this._AllWorksetList)
            {
                _worksets.Add(ws);
                Debug.Print(ws.Name);
                ++_worksetCount;
            }
            TaskDialog.Show("_SumCount", _worksetCount.ToString());
            #endregion


            int _scannedWorksetCount = 0;

            #region （方法2）获取工作集中的构件
            foreach (Workset ws in _worksets)
            {
                WorksetElements(_revitDoc, ws);
                ++_scannedWorksetCount;
            }
            TaskDialog.Show("_SumCount2", _scannedWorksetCount.ToString());
            #endregion
        }
        /// <summary>
        /// 获取工作集中的构件
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="workset"></param>
        public void WorksetElements(Document doc, Workset workset)
        {
            // Prints the id and name of each element whose workset matches the given one.
            FilteredElementCollector collector
              = new FilteredElementCollector(doc);

            ElementWorksetFilter wsFilter
              = new ElementWorksetFilter(workset.Id);

            ICollection<Element> elems = collector
              .WherePasses(wsFilter)
              .ToElements();

            int n = elems.Count;

            string msg = "Element count : " + n;

            int exampleCount = 5;

            foreach (Element e in elems)
            {
                if (e != null)
                {
                    Debug.Print("ElementId : " + e.Id + ", Element Name : " + e.Name);
                }
            }
        }

        /// <summary>
        /// 测试（所有族物体） 
        /// </summary>
        public void ShowWallFaceBounds()
        {
            // Diagnostic on exactly one selected element: if it is a wall, prints the minimum UV
            // corner of the bounding box of each face of each top-level solid in its geometry.
            UIDocument ui = ExportCommand.CommandData.Application.ActiveUIDocument;

            //获取选择的模型

            ElementSet elemSet = new ElementSet();
            foreach (ElementId id in ui.Selection.GetElementIds())
            {
                elemSet.Insert(ui.Document.GetElement(id));
            }

            if (elemSet.Size == 0)
            {
                TaskDialog.Show("ExportData", "Please select an element.");
                return;
            }
            if (1 < elemSet.Size)
            {
                TaskDialog.Show("ExportData", "Please select only one element.");
                return;
            }

            foreach (Element e in elemSet)
            {
                m_selected = e;
            }

            if (m_selected != null)
            {
                Debug.Print("GetType.Name : " + m_selected.GetType().Name);
                // Looks the element up again by its integer id and casts it; any non-wall
                // selection ends here silently.
                Wall wall = _revitDoc.GetElement(new ElementId(m_selected.Id.IntegerValue)) as Wall;
                if (wall != null)
                {
                    Options gopt = GetGeometryOption();
                    GeometryElement gelem = wall.get_Geometry(gopt);
                    // Only top-level Solid objects are examined; geometry nested inside
                    // GeometryInstance objects is not expanded.
                    foreach (GeometryObject curObj in gelem)
                    {
                        Solid sol = curObj as Solid;
                        if (null != sol)
                        {
                            foreach (Face curFace in sol.Faces)
                            {
                                BoundingBoxUV faceBox = curFace.GetBoundingBox();
                                // get_Bounds(0) returns the minimum corner of the UV box, and
                                // get_Bounds(1) would return the maximum.
                                UV boxMin = faceBox.get_Bounds(0);
                                Debug.Print("U:{" + boxMin.U + "} V{" + boxMin.V + "}");
                            }

                            foreach (Edge anEdge in sol.Edges)
                            {

                            }
                        }
                    }
                }
            }
        }

        private Options GetGeometryOption()
        {
            // Fine detail with computed references, used by ShowWallFaceBounds.
            Options gopt = _revitDoc.Application.Create.NewGeometryOptions();
            gopt.ComputeReferences = true;
            gopt.DetailLevel = ViewDetailLevel.Fine;
            return gopt;
        }

        /// <summary>
        /// 设置元素类型
        /// </summary>
        /// <param name="id"></param>
        private int SetTypeElement(int id)
        {
            // Returns the index of the id in listTypeElement, appending it first when it is
            // missing. Example: with [5, 9], id 9 returns 1, and id 7 is appended and returns 2.
            int index = -1;
            bool isFind = false;
            if (listTypeElement.Count > 0)
            {
                for (int i = 0; i < listTypeElement.Count; i++)
                {
                    // index tracks the loop position. When the id is not found it ends on the last
                    // index, and the append branch below then overwrites it.
                    index = i;

                    if (id == listTypeElement[i])
                    {
                        isFind = true;
                        break;
                    }
                }
            }
            if (!isFind)
            {
                listTypeElement.Add(id);
                index = listTypeElement.Count - 1;
            }

            return index;
        }

        /// <summary>
        /// 设置元素类型
        /// </summary>
        /// <param name="name"></param>
        private int SetListColumn(string name)
        {
            // Same lookup-or-append for column names, compared after trimming. The returned index
            // is the number written before ':' in encoded rows.
            name = name.Trim();
            int index = -1;
            bool isFind = false;
            if (listColumn.Count > 0)
            {
                for (int i = 0; i < listColumn.Count; i++)
                {
                    index = i;

                    if (name == listColumn[index])
                    {
                        isFind = true;
                        break;
                    }
                }
            }
            if (!isFind)
            {
                listColumn.Add(name);
                index = listColumn.Count - 1;
            }

            return index;
        }

        /// <summary>
        /// 颜色
        /// </summary>
        /// <param name="clr"></param>
        /// <returns></returns>
        private byte[] ConvertClrRGBA(int clr)
        {
            // Splits the 32-bit value into four bytes: [0] = bits 24–31, [1] = bits 16–23, [2] =
            // bits 8–15, [3] = bits 0–7. Example: 0x00FF8000 gives [0]=0x00, [1]=0xFF, [2]=0x80,
            // [3]=0x00.
            byte[] byteList = new byte[4];
            byteList[0] = (byte)((clr >> 24) & 0xFF);//透明度
            byteList[1] = (byte)((clr >> 16) & 0xFF);//B
            byteList[2] = (byte)((clr >> 8) & 0xFF);//G
            byteList[3] = (byte)(clr & 0xFF);//R

            return byteList;
        }

        /// <summary>
        /// （实例参数值）
        /// </summary>
        public void BuildParameterTable()
        {
            // listColumn and listTypeElement are not cleared here, so column indexes from earlier
            // calls stay valid and new columns are appended.
            listStr.Clear();
            listColor.Clear();
            listValue.Clear();

            StringBuilder modelInfo = new StringBuilder();
            FilteredElementCollector collector = new FilteredElementCollector(_revitDoc);

            // Collects family instances, host objects such as walls and floors, and topography;
            // each visible one becomes one row.
            ElementClassFilter elementClassFilter = new ElementClassFilter(typeof(FamilyInstance));
            ElementClassFilter elementClassFilter2 = new ElementClassFilter(typeof(HostObject));
            ElementClassFilter elementClassFilter3 = new ElementClassFilter(typeof(Autodesk.Revit.DB.Architecture.TopographySurface));

            IList<ElementFilter> list = new List<ElementFilter>();
            list.Add(elementClassFilter);
            list.Add(elementClassFilter2);
            list.Add(elementClassFilter3);

            LogicalOrFilter orfilter = new LogicalOrFilter(list);
            collector.WherePasses(orfilter);

            string row = string.Empty;
            string valueText = string.Empty;
            string clazz = string.Empty;
            modelInfo.Clear();
            string fieldText = "";
            string colorRow = "";
            string typeName = "";
            listColor.Add("构件编号,R,G,B,A");

            foreach (Element e in collector)
            {
                // Per-element state is reset so that the color found for one element does not
                // carry over to the next.
                clrModel = 0;
                elementMaterialId = "";
                colorRow = "";
                fieldText = "";
                typeName = "";

                if (e.IsHidden(_revitView))
                {
                    continue;
                }
                
                // The "族" parameter's display value starts the element label; elements without it
                // keep an empty family part and are printed to Debug.
                if (e.LookupParameter("族") != null) fieldText = e.LookupParameter("族").AsValueString();
                else Debug.Print("构件编号>>>>>>>>>" + e.Name + " [" + e.Id + "]");

                typeName = e.Name;
                // colorRow starts as "Family Type [id],"; its R,G,B,A fields are appended only if
                // a color is found.
                colorRow = fieldText + " " + typeName + " [" + e.Id + "],";
                // Rows are encoded as "columnIndex:value," pairs; for example, a new table's first
                // two pairs look like "0:Wall 200 [123],1:123,".
                row = SetListColumn("构件编号") + ":" + colorRow;
                row = row + SetListColumn("构件唯一ID") + ":" + e.Id + ",";

                bool _bIsMat = false;
                foreach (Parameter q in e.Parameters)
                {
                    if (q == null)
                    {
                        continue;
                    }
                    if (q.Definition == null)
                    {
                        continue;
                    }

                    // ':' in parameter names becomes full-width '：' so that the first ':' of each
                    // pair stays the separator. Values get the same treatment for ',' and '\n'
                    // below.
                    row = row + SetListColumn(q.Definition.Name.Replace(':', '：')) + ":";
                    valueText = "";
                    switch (q.StorageType)
                    {
                        case StorageType.Double:
                            valueText = q.AsValueString();
                            // A null display value is appended as nothing, leaving the pair as
                            // "index:," with an empty value.
                            if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                            row = row + valueText + ",";
                            break;
                        case StorageType.ElementId:
                            valueText = q.AsValueString();
                            if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                            row = row + valueText + ",";

                            ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                            Element _e = _revitDoc.GetElement(paramId);

                            _bIsMat = false;
                            // Parameters named "材质", "结构材质" or "渲染材质" mark their target as the
                            // material itself; other references are searched recursively for one.
                            if ("材质" == q.Definition.Name || "结构材质" == q.Definition.Name || "渲染材质" == q.Definition.Name)
                            {
                                _bIsMat = true;
                            }

                            // Only the first material found per element is used; once
                            // elementMaterialId is set, later references are ignored.
                            if (_e != null && elementMaterialId == "")
                            {
                                GetElementParameterColor(_e, _bIsMat);
                            }
                            break;
                        case StorageType.Integer:
                            valueText = q.AsValueString();
                            if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                            row = row + valueText + ",";
                            break;
                        case StorageType.String:
                            valueText = q.AsString();
                            if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                            row = row + valueText + ",";
                            break;
                        case StorageType.None:
                            valueText = q.AsValueString();
                            if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                            row = row + valueText + ",";
                            break;
                        default:
                            break;
                    }
                }

                // Registers the element's type id; the returned index is not used.
                SetTypeElement(e.GetTypeId().IntegerValue);
                listValue.Add(row);

                // A positive packed color is printed as R,G,B,A using the byte order of
                // ConvertClrRGBA. Otherwise the color comes from the material's entry in
                // myMaterialList. With neither, the element gets no color row.
                if (clrModel > 0)
                {
                    byte[] bRGBA = ConvertClrRGBA(clrModel);
                    fieldText = bRGBA[3] + "," + bRGBA[2] + "," + bRGBA[1] + "," + bRGBA[0];

                    colorRow = colorRow + fieldText;
                    listColor.Add(colorRow);
                }
                else
                {
                    if (elementMaterialId != "")
                    {
                        foreach (Core.MyMaterial material in myMaterialList)
                        {
                            if (material.id == elementMaterialId)
                            {
                                // Transparency from the material table fills the fourth field, so
                                // here A holds the material's transparency value.
                                fieldText = material.red + "," + material.green + "," + material.blue + "," + material.transparency;

                                colorRow = colorRow + fieldText;
                                listColor.Add(colorRow);
                                break;
                            }
                        }
                    }
                }
            }


            
            // Header row: the column names joined with commas in index order.
            bool isStart = false;
            int intCount = listColumn.Count;
            if (intCount > 0)
            {
                string _str = "";
                for (int j = 0; j < intCount; j++)
                {
                    if (isStart)
                    {
                        _str = _str + "," + listColumn[j];
                    }
                    else
                    {
                        isStart = true;
                        _str = listColumn[j];
                    }
                }
                listStr.Add(_str);
            }

            // Decoding happens after every element has been encoded, so each row is expanded to
            // the final column count and all rows line up with the header.
            if (listValue.Count > 0)
            {
                string[] strColumn = new string[intCount];
                string[] strColumnValue;
                string[] strColumnItem;

                string _strValue = "";
                bool isStart2 = false;
                foreach (string e in listValue)
                {
                    _strValue = "";
                    for (int z = 0; z < intCount; z++)
                    {
                        strColumn[z] = "";
                    }
                    isStart2 = false;
                    // Splitting on ',' leaves an empty last piece after the trailing comma, which
                    // the loop bound of Length - 1 skips.
                    strColumnValue = e.Split(',');
                    for (int j = 0; j < strColumnValue.Length - 1; j++)
                    {
                        // Splitting on the first ':' only, so colons inside values survive.
                        strColumnItem = strColumnValue[j].Split(new char[] { ':' }, 2);
                        if (strColumnItem.Length > 1)
                        {
                            // The first value for a column fills the slot, and an equal value
                            // (compared trimmed) replaces it. A different value is appended in
                            // parentheses; e.g., two parameters both named "长度" with values 100
                            // and 200 give "100(200)".
                            if (strColumn[Convert.ToInt32(strColumnItem[0])].Trim() == "")
                            {
                                strColumn[Convert.ToInt32(strColumnItem[0])] = strColumnItem[1];
                            }
                            else
                            {
                                if (strColumn[Convert.ToInt32(strColumnItem[0])].Trim() == strColumnItem[1].Trim())
                                {
                                    strColumn[Convert.ToInt32(strColumnItem[0])] = strColumnItem[1];
                                }
                                else
                                {
                                    strColumn[Convert.ToInt32(strColumnItem[0])] = strColumn[Convert.ToInt32(strColumnItem[0])] + "(" + strColumnItem[1] + ")";
                                }
                            }
                        }
                        else
                        {
                            // Pieces without ':' cannot be placed in a column and are only
                            // printed.
                            Debug.Print(strColumnValue[j]);
                        }
                    }
                    for (int k = 0; k < intCount; k++)
                    {
                        if (isStart2)
                        {
                            _strValue = _strValue + "," + strColumn[k];
                        }
                        else
                        {
                            isStart2 = true;
                            _strValue = strColumn[k];
                        }
                    }
                    listStr.Add(_strValue);
                }
            }
        }

        /// <summary>
        /// 获取模型颜色
        /// </summary>
        /// <param name="_elem"></param>
        /// <param name="_strMaterialId"></param>
        /// <returns></returns>
        private string GetElementParameterMaterialColor(Element _elem, string _strMaterialId)
        {
            // Returns the element's id string when its runtime type is exactly Material; otherwise
            // returns the passed-in id unchanged. The exact GetType comparison does not match
            // subclasses.
            string materialId = _strMaterialId;

            if (_elem.GetType() == typeof(Autodesk.Revit.DB.Material))
            {
                materialId = _elem.Id.ToString();
            }

            return materialId;
        }
        /// <summary>
        /// 父级参数查询
        /// </summary>
        private void GetElementParameterColor(Element _elem, bool isMat)
        {
            // When the parameter that led here is a material parameter, the referenced element's
            // id becomes the current element's material id. The element itself is not checked to
            // be a Material.
            if (isMat)
            {
                elementMaterialId = _elem.Id.ToString();
            }

            // Stops once a material is known; this also ends every level of the recursion.
            if (elementMaterialId != "") return;

            bool _bIsMat = false;
            foreach (Parameter q in _elem.Parameters)
            {
                if (q == null)
                {
                    continue;
                }
                if (q.Definition == null)
                {
                    continue;
                }

                StorageType storageType = q.StorageType;
                // Only ElementId parameters can lead to a material, so all others are skipped.
                if (storageType != StorageType.ElementId)
                {
                    continue;
                }
                ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                Element _e = _revitDoc.GetElement(paramId);

                _bIsMat = false;
                if ("材质" == q.Definition.Name || "结构材质" == q.Definition.Name || "渲染材质" == q.Definition.Name)
                {
                    _bIsMat = true;
                }

                // Depth-first search: e.g., element → "类型 ID" → type → "结构材质" → material 456 sets
                // elementMaterialId to "456" and unwinds.
                if (_e != null && elementMaterialId == "")
                {
                    GetElementParameterColor(_e, _bIsMat);
                }
                if (elementMaterialId != "")
                {
                    break;
                }
            }            
        }
        /// <summary>
        /// Appends "columnIndex:value," pairs for all of the element's parameters to _strAll. It
        /// recurses into every referenced element, so their parameters are appended to the same row
        /// and share listColumn indexes.
        /// </summary>
        private string GetElementParameter(string _strAll, Element _elem)
        {
            string strAll = _strAll;

            string key = "";
            foreach (Parameter q in _elem.Parameters)
            {
                if (q == null)
                {
                    continue;
                }
                if (q.Definition == null)
                {
                    continue;
                }

                strAll = strAll + SetListColumn(q.Definition.Name.Replace(':', '：')) + ":";
                string valueText = "";
                switch (q.StorageType)
                {
                    case StorageType.Double:
                        valueText = q.AsValueString();
                        if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                        strAll = strAll + valueText + ",";
                        break;
                    case StorageType.ElementId:
                        valueText = q.AsValueString();
                        if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                        strAll = strAll + valueText + ",";

                        ElementId paramId = new ElementId(q.AsElementId().IntegerValue);
                        Element _e = _revitDoc.GetElement(paramId);
                        // Values of referenced elements follow directly after the referencing
                        // parameter's pair; repeated column indexes are later merged by the
                        // decoder in BuildParameterTable.
                        if (_e != null) strAll = GetElementParameter(strAll, _e);
                        break;
                    case StorageType.Integer:
                        valueText = q.AsValueString();
                        if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                        strAll = strAll + valueText + ",";
                        break;
                    case StorageType.String:
                        valueText = q.AsString();
                        if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                        strAll = strAll + valueText + ",";
                        break;
                    case StorageType.None:
                        valueText = q.AsValueString();
                        if (valueText != null) valueText = valueText.Replace(',', '，').Replace('\n', ' ');
                        strAll = strAll + valueText + ",";
                        break;
                    default:
                        break;
                }
            }

            return strAll;
        }
        /// <summary>
        /// 测试（所有族物体）
        /// </summary>
        private void ShowElement()
        {
            // Writes the id, unique id and name of every family symbol and every family instance
            // to a fixed text file; false means the file is overwritten.
            StreamWriter objWriter = new StreamWriter("D:\\插件导出\\FamilyElement.txt", false);

            try
            {
                StringBuilder sb = new StringBuilder();

                #region 1） 通过collector.OfClass(typeof(构件类型)).ToElements()的方式获取构件  
                FilteredElementCollector collector = new FilteredElementCollector(_revitDoc);

                #region 得到Revit所有的族定义，但不清楚哪些被别的物体所引用
                 // This collector gets a class filter; the instance list below uses a new
                 // collector because filters added to a FilteredElementCollector accumulate.
                 ICollection<Element> categoryCollection = collector.OfClass(typeof(FamilySymbol)).ToElements();
                 foreach (Element e in categoryCollection)
                 {
                     sb.AppendLine(string.Format("[Id:{0}] [UniqueId:{1}] [Name:{2}]", e.Id, e.UniqueId, e.Name));
                 }
                #endregion

                sb.AppendLine("========================================================================================");

                #region 得到Revit指定族的实例
                 ICollection<Element> doorCollection = new FilteredElementCollector(_revitDoc).OfClass(typeof(FamilyInstance)).ToElements();
                 foreach (Element e in doorCollection)
                 {
                     sb.AppendLine(string.Format("[Id:{0}] [UniqueId:{1}] [Name:{2}]", e.Id, e.UniqueId, e.Name));
                 }
                #endregion
                 objWriter.Write(sb.ToString());
                #endregion 

                objWriter.Close();
            }
            catch (Exception)
            {
                // The writer is closed on failure and the exception is rethrown unchanged.
                objWriter.Close();
                throw;
            }
        }

        public void GetInfo_FamilySymbol(FamilySymbol familySymbol)
        {
            // Shows the family name and the names of the paint materials of the given type.
            string msg = "Family name is : " + familySymbol.Family.Name;

            // Next: list the materials used in the actual symbol (type)
            //
            msg += "\nFamilySymbol materials are :";

            // True asks for paint materials only, i.e. materials applied with the Paint tool, so
            // unpainted types list none.
            ICollection<ElementId> matIds = familySymbol.GetMaterialIds(true);

            foreach (ElementId id in matIds)
            {
                Material m = familySymbol.Document.GetElement(id) as Material;
                if (null != m)
                {
                    msg += "\n" + m.Name;
                }
            }

            TaskDialog.Show("Revit", msg);
        }

        public void CreateFamilyTreeTest(Document myDoc)
        {
            // Groups placed family instances by family and keeps one family per group. The loop
            // below sorts those families into lists keyed by category name.
            IEnumerable<Element> families
              = new FilteredElementCollector(myDoc)
                .OfClass(typeof(FamilyInstance))
                .WhereElementIsNotElementType()
                .Cast<FamilyInstance>()
                .GroupBy(fi => fi.Symbol.Family)
                .Select(f => f.Key);

            Dictionary<string, List<Element>> categoryTypeDictionary = new Dictionary<string, List<Element>>();
            Dictionary<string, Category> categoryNameLookup = new Dictionary<string, Category>();
            foreach (Element element in families)
            {
                if (element.Category != null)
                {
                    string categoryName = element.Category.Name;
                    // The first family of each category also records the Category object, so the
                    // lookup holds one Category per name.
                    if (categoryTypeDictionary.ContainsKey(categoryName))
                    {
                        categoryTypeDictionary[categoryName].Add(element);
                    }
                    else
                    {
                        categoryTypeDictionary.Add(categoryName, new List<Element>() { element });
                        categoryNameLookup.Add(categoryName, element.Category);
                    }
                }
            }
        }

        public void ReadAsset(Autodesk.Revit.Utility.Asset asset, string strMaterialId, StreamWriter objWriter)
        {
            // Writes each top-level property of the asset via ReadAssetProperty; unlike
            // ReadMaterialAsset, it never stops early.
            string strName = asset.Name;

            for (int lLoop = 0; lLoop < asset.Size; lLoop++)
            {
                Autodesk.Revit.Utility.AssetProperty prop = asset[lLoop];
                ReadAssetProperty(prop, strMaterialId, strName, objWriter);
            }
        }

        public void ReadAssetProperty(Autodesk.Revit.Utility.AssetProperty prop, string strMaterialId, string strName, StreamWriter objWriter)
        {
            // Writes only string properties, as "APT_String【id：asset name】 >> property = value".
            // Nested assets and connected properties are followed; other types are cast and
            // ignored.
            switch (prop.Type)
            {
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Integer:
                    {
                        Autodesk.Revit.Utility.AssetPropertyInteger propInteger = prop as Autodesk.Revit.Utility.AssetPropertyInteger;
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Distance:
                    {
                        Autodesk.Revit.Utility.AssetPropertyDistance propDistance = prop as Autodesk.Revit.Utility.AssetPropertyDistance;
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Double:
                    {
                        Autodesk.Revit.Utility.AssetPropertyDouble propDouble = prop as Autodesk.Revit.Utility.AssetPropertyDouble;
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_DoubleArray2d:
                    {
                        Autodesk.Revit.Utility.AssetPropertyDoubleArray2d propDouble2d = prop as Autodesk.Revit.Utility.AssetPropertyDoubleArray2d;
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_DoubleArray4d:
                    {
                        Autodesk.Revit.Utility.AssetPropertyDoubleArray4d propDouble4d = prop as Autodesk.Revit.Utility.AssetPropertyDoubleArray4d;
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_String:
                    {
                        Autodesk.Revit.Utility.AssetPropertyString propString = prop as Autodesk.Revit.Utility.AssetPropertyString;
                        // strName is the name of the enclosing asset, passed down through the
                        // recursion unchanged.
                        objWriter.WriteLine("APT_String【" + strMaterialId + "：" + strName + "】 >> " + propString.Name + "= " + propString.Value);
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Boolean:
                    {
                        Autodesk.Revit.Utility.AssetPropertyBoolean propBoolean = prop as Autodesk.Revit.Utility.AssetPropertyBoolean;
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Double44:
                    {
                        Autodesk.Revit.Utility.AssetPropertyDoubleArray4d propDouble4d = prop as Autodesk.Revit.Utility.AssetPropertyDoubleArray4d;
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_List:
                    {
                        Autodesk.Revit.Utility.AssetPropertyList propList = prop as Autodesk.Revit.Utility.AssetPropertyList;

                        IList<Autodesk.Revit.Utility.AssetProperty> aList = propList.GetValue();
                        // Empty lists and lists whose first item is not an integer are skipped;
                        // integer lists are only read, not written out.
                        if (aList.Count == 0)
                        {
                            // ignore empty lists.
                            break;
                        }

                        Autodesk.Revit.Utility.AssetPropertyType type = aList[0].Type;
                        if (type != Autodesk.Revit.Utility.AssetPropertyType.APT_Integer)
                        {
                            break;
                        }
                        foreach (Autodesk.Revit.Utility.AssetProperty p in aList)
                        {
                            Autodesk.Revit.Utility.AssetPropertyInteger propInteger = p as Autodesk.Revit.Utility.AssetPropertyInteger;
                            int iInteger = propInteger.Value;
                        }
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Asset:
                    {
                        Autodesk.Revit.Utility.Asset newAsset = prop as Autodesk.Revit.Utility.Asset;
                        // Nested assets are written through ReadAsset and labelled with the same
                        // material id.
                        ReadAsset(newAsset, strMaterialId, objWriter);
                        break;
                    }
                case Autodesk.Revit.Utility.AssetPropertyType.APT_Reference:
                    {
                        break;
                    }
                default:
                    break;
            }

            if (prop.NumberOfConnectedProperties == 0)
                return;
            // Connected properties are written recursively with the same material id and asset
            // name.
            foreach (Autodesk.Revit.Utility.AssetProperty curProp in prop.GetAllConnectedProperties())
            {
                ReadAssetProperty(curProp, strMaterialId, strName, objWriter);
            }
        }

        /// <summary>
        /// 测试（模型化着色）
        /// </summary>
        private void ExportMaterialInfo(Autodesk.Revit.UI.ExternalCommandData commandData)
        {
            // Writes, for every material, a separator, its RGB color when valid, and every string
            // property of its appearance asset to a fixed text file.
            Document doc = commandData.Application.ActiveUIDocument.Document;
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ElementClassFilter materialFilter = new ElementClassFilter(typeof(Material));
            collector.WherePasses(materialFilter);
            IList<Element> materials = collector.ToElements();

            AssetSet assets = app.get_Assets(AssetType.Appearance);

            using (StreamWriter objWriter = new StreamWriter("D:\\插件导出\\Material_ALL.txt"))
            {
                foreach (Element e in materials)
                {
                    objWriter.WriteLine("================================================================================");

                    Material mat = e as Material;
                    if (mat != null)
                    {
                        ElementId matAppearanceId = mat.AppearanceAssetId;
                        if (mat.Color.IsValid)
                        {
                            string clrText = mat.Color.Red + "," + mat.Color.Green + "," + mat.Color.Blue;
                            objWriter.WriteLine(mat.Name + " : " + clrText);
                        }
                        if (matAppearanceId != ElementId.InvalidElementId)
                        {
                            AppearanceAssetElement appearanceElement = doc.GetElement(matAppearanceId) as AppearanceAssetElement;
                            if (appearanceElement != null)
                            {
                                Autodesk.Revit.Utility.Asset asset = appearanceElement.GetRenderingAsset();
                                // An empty document asset means its properties live in the
                                // library, so the matching library asset is written instead. The
                                // two header lines distinguish the two cases in the file.
                                if (asset.Size == 0)
                                {
                                    objWriter.WriteLine(">>>>>>>>>>>>>>>>>>欧特克材质库材质");
                                    foreach (Autodesk.Revit.Utility.Asset a in assets)
                                    {
                                        if (a.Name == asset.Name && a.LibraryName == asset.LibraryName)
                                        {
                                            ReadAsset(a, mat.Id.ToString(), objWriter);
                                        }
                                    }
                                }
                                else
                                {
                                    objWriter.WriteLine(">>>>>>>>>>>>>>>>>>非欧特克材质库材质");
                                    // A local asset is passed as an AssetProperty; its APT_Asset
                                    // branch walks it through ReadAsset.
                                    ReadAssetProperty(asset, mat.Id.ToString(), mat.Name, objWriter);
                                }
                            }
                        }
                    }
                }

                objWriter.Close();
            }
        }
    }
}
