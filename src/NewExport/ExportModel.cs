/*
 * Exports Revit models to .telrobexModel files as a Revit external command. Execute first takes
 * settings from a modal dialog, then handles each chosen open document in turn: it gathers
 * view-filter colours and project materials, turns every exportable element's faces and meshes
 * into flat triangle lists, and passes the result to RevitCore. ExtractModelData does the geometry
 * work and calls AddElementInstances and AddMemberInfo for parameters, colour and naming.
 * GetMaterial and the ReadMaterialAsset pair walk appearance assets for colours and texture file
 * names. Much of the data moves through instance fields, not return values: myMaterialList,
 * filterMap and _doc must be filled for a document before its elements are extracted, and the
 * group dictionaries, count and the asset colour fields are scratch state that later calls
 * overwrite.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using IXRONO.Core;
using IXRONO.Export;
using IXRONO.Synch;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace IXRONO.NewExport
{
    /// <summary>
    /// Manual mode means Revit opens no transaction around Execute. Execute only reads the model,
    /// so any helper that creates elements, such as CreateModelLine, needs a transaction opened by
    /// whoever calls it.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class ExportModel : IExternalCommand
    {
        /// <summary>
        /// 导出级别
        /// </summary>
        public uint level = 5;

        /// <summary>
        /// 导出文件存放路径
        /// </summary>
        public string filePath = "";

        /// <summary>
        /// 细分精度列表
        /// </summary>
        public float[] detailLevels = new float[] { 0.05f , 0.1f, 0.15f, 0.2f, 0.28f, 0.35f, 0.4f, 0.45f, 0.53f, 0.6f, 0.65f, 0.7f, 0.78f, 0.85f, 0.9f,1f};

        /// <summary>
        /// 导出窗口关闭动作
        /// </summary>
        public bool isCloseLevelForm = false;

        /// <summary>
        /// When true, Execute exports every document in Application.Documents. When false, it
        /// exports only the document whose PathName equals the active document's.
        /// </summary>
        public bool isLinkModel = false;

        /// <summary>
        /// When true, Execute shows the newline-separated list of texture files it could not place
        /// beside the output file, once all documents are done.
        /// </summary>
        public bool isImgTips = false;
        /// <summary>
        /// 导出组信息
        /// </summary>
        public bool isSplitGroup = false;
        /// <summary>
        /// 染色类型
        /// </summary>
        public int choiceColor = 0;

        /// <summary>
        /// Set inside ExtractModelData when the faces of the current material run are to be
        /// skipped. It stays true until the next change of material id resets it.
        /// </summary>
        bool isBreak = false;
        /// <summary>
        /// False during the element pass, so group members are stashed and not exported. True
        /// during Execute's second pass over groupList, where ExtractModelData swaps in the stashed
        /// member geometry for each group element.
        /// </summary>
        bool isGroup = false;
        //存放组的Dictionary
        Dictionary<int, List<Face>> groupList = new Dictionary<int, List<Face>>();
        //存放面的变换
        Dictionary<Face, Transform> trfList = new Dictionary<Face, Transform>();
        //存放组成员的网格（已变换）
        Dictionary<int, List<Mesh>> groupMeshList = new Dictionary<int, List<Mesh>>();
        /// <summary>
        /// Offset from level used by MeshUpAction and MeshDownAction. ExtractModelData sets it to 1
        /// before each face, and both methods raise it after every failed triangulation, so the
        /// value carries across their recursive calls.
        /// </summary>
        int count = 1;
        /// <summary>
        /// 向上细分接口
        /// </summary>
        /// <param name="face"></param>
        /// <returns></returns>
        private Mesh MeshUpAction(Face face)
        {
            // Tries ever finer detailLevels entries until Face.Triangulate returns a mesh. level
            // is uint and count is int, so level + count is computed as long. With the default
            // level 5 and count 1, the tries run through indices 6, 7, 8, 9 and 10 (0.4 up to
            // 0.65). When index 10 also fails, count becomes 6, 5 + 6 exceeds 10, and null is
            // returned.
            Mesh mesh = face.Triangulate(detailLevels[level + count]);
            if (mesh == null)
            {
                // count is a field, so the recursive call reads the raised value; the caller has
                // to reset it before the next face.
                count++;
                if (level + count <= 10)
                {
                    return MeshUpAction(face);
                }
                else
                {
                    return mesh;
                }
            }
            else
            {
                return mesh;
            }
        }
        /// <summary>
        /// 向下细分接口
        /// </summary>
        /// <param name="face"></param>
        /// <returns></returns>
        private Mesh MeshDownAction(Face face)
        {
            // Tries ever coarser entries. ExtractModelData calls this only when the first
            // triangulation failed and level + 1 is above 10, so level is at least 10 here. With
            // level 12, the tries go through indices 11, 10 and so on down to 1, and null comes
            // back once level - count drops below 1. Since level is uint and count int, the
            // subtraction is done as long and cannot wrap.
            Mesh mesh = face.Triangulate(detailLevels[level - count]);
            if (mesh == null)
            {
                count++;
                if (level - count >= 1)
                {
                    return MeshDownAction(face);
                }
                else
                {
                    return mesh;
                }
            }
            else
            {
                return mesh;
            }
        }


        /// <summary>
        /// Receives every FamilyInstanceRgbInfo that AddElementInstances builds. Execute clears the
        /// other per-document collections but not this list, so it grows across all documents of
        /// one run.
        /// </summary>
        List<FamilyInstanceRgbInfo> fiInfoList = new List<FamilyInstanceRgbInfo>();
        /// <summary>
        /// The document being exported. Execute sets it before GetMaterial, and GetMaterial,
        /// AddMemberInfo and AddSymbolMemberInfo resolve element ids against it.
        /// </summary>
        private Document _doc;
        /// <summary>
        /// 存放材质列表
        /// </summary>
        private List<MyMaterial> myMaterialList = new List<MyMaterial>();

        /// <summary>
        /// Maps an element's ElementId to the ElementId of the first active-view filter whose rules
        /// the element passes. AddElementInstances uses it to apply that filter's override colour.
        /// </summary>
        private Hashtable filterMap = new Hashtable();

        /// <summary>
        /// Runs the export. The modal ExportLevel dialog comes first, and filePath is read
        /// afterwards as the output directory. Each selected document is then processed on its own:
        /// filter materials, project materials, element extraction and RevitCore assembly, with a
        /// completion dialog after the loop. Every return path shown gives Succeeded, including the
        /// cancel through isCloseLevelForm and an empty selection.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;

            DocumentSet documents = commandData.Application.Application.Documents;
            ExportLevel levelForm = new ExportLevel(this);
            levelForm.ShowDialog();
            var missingTextures = "";
            // filePath is overwritten per document with the full output file path, so the chosen
            // directory is kept here for every iteration.
            var exportDirectory = filePath;
            foreach (Document document in documents)
            {
                // Without isLinkModel, documents are matched to the active one by PathName and all
                // others are skipped.
                if (!isLinkModel)
                {
                    if (document.PathName != doc.PathName)
                    {
                        continue;
                    }
                }
                // Resets the per-document lists and maps. Otherwise materials, group members and
                // filter hits from an earlier document would turn up in the next document's
                // lookups and output.
                myMaterialList.Clear();
                groupList.Clear();
                groupMeshList.Clear();
                trfList.Clear();
                filterMap.Clear();
                _doc = document;
                var fileName = "";
                // The extension is cut off at the last dot: a title of Tower.A.rvt gives Tower.A,
                // and a title without a dot is used whole.
                if (_doc.Title.Contains("."))
                {
                    fileName = _doc.Title.Substring(0, _doc.Title.LastIndexOf('.'));
                }
                else
                {
                    fileName = _doc.Title;
                }
                // isCloseLevelForm ends the command before anything is written, returning at the
                // first document that reaches this point.
                if (!isCloseLevelForm)
                {
                    // With exportDirectory dir and the title Tower.rvt, this gives
                    // dir\Tower.telrobexModel.
                    filePath = exportDirectory + "\\" + fileName + ".telrobexModel";
                }
                else
                {
                    return Result.Succeeded;
                }
                // Filter colours come only from the document's active view. When there is no
                // active view, no filter materials are added and the full pass below exports
                // elements without a visibility check.
                var view = document.ActiveView;
                if (view != null)
                {
                    var filters = view.GetFilters();
                    //替换现阶段导出获取颜色的方式，使用filter的方式
                    var color = new Color(255, 255, 255);      
                    // Each filter is used twice. Its rules select elements, which are recorded in
                    // filterMap. Its projection fill colour, if valid, becomes a MyMaterial whose
                    // id is the filter id's string form, and that id is how AddElementInstances
                    // finds it later.
                    foreach (var item in filters)
                    {
                        if (document.GetElement(item) is ParameterFilterElement element)
                        {
                            var rules = element.GetRules();
                            if (rules.Count > 0)
                            {
                                // A filter with no rules maps no elements, but its colour entry is
                                // still created below.
                                ElementParameterFilter ruleFilter = new ElementParameterFilter(rules);
                                FilteredElementCollector filterCollector = new FilteredElementCollector(document);
                                var filteredElements = filterCollector.WherePasses(ruleFilter).ToElements();
                                foreach (Element filteredElement in filteredElements)
                                {
                                    // Hashtable returns null for a missing key, so the first
                                    // filter in GetFilters order that matches an element is kept,
                                    // and later filters do not replace it.
                                    if (filterMap[filteredElement.Id]==null)
                                    {
                                        filterMap.Add(filteredElement.Id, item);
                                    }                                   
                                }
                            }
                            var overrides = view.GetFilterOverrides(item);
                            color = overrides.ProjectionFillColor;
                            if (color.IsValid)
                            {
                                MyMaterial filterMaterial = new MyMaterial();
                                filterMaterial.id = item.ToString();
                                filterMaterial.name = element.Name;
                                filterMaterial.red = color.Red.ToString();
                                filterMaterial.green = color.Green.ToString();
                                filterMaterial.blue = color.Blue.ToString();
                                // The override transparency is on the same 0-100 scale as material
                                // transparency and is converted to alpha the same way later.
                                filterMaterial.transparency = overrides.Transparency;
                                filterMaterial.materialFileName = "";                              
                                myMaterialList.Add(filterMaterial);
                            }             
                           
                        }

                    }

                }
                // Both lists are new for each document. ExtractModelData fills them, and they are
                // read only when the document is handed to RevitCore.
                List<ComponentInfo> componentInfoList = new List<ComponentInfo>();
                List<ComponentTree> treeList = new List<ComponentTree>();
                // Project materials are appended after the filter entries. Every lookup by id that
                // follows stops at the first match.
                this.GetMaterial(commandData);           

                // MaxJsonLength is raised because the parameter groups and material subsets of a
                // component are serialized into single strings for RevitCore.
                JavaScriptSerializer javascriptSerializer = new JavaScriptSerializer();
                javascriptSerializer.MaxJsonLength = Int32.MaxValue;
                Progress progress = new Progress(100);
                // The progress dialog runs modally on its own background thread, so the export
                // loop on the Revit thread keeps running. ProgressUpdate and Close are called from
                // the Revit thread.
                System.Threading.Thread formThread = new System.Threading.Thread(() =>
                {
                    progress.StartPosition = FormStartPosition.CenterParent;
                    progress.ShowDialog();
                });
                formThread.IsBackground = true;
                formThread.Start();
                // GlobalObject.isExportSelect chooses between exporting the whole document and
                // exporting only the current selection.
                if (!GlobalObject.isExportSelect)
                {
                    FilteredElementCollector fec = new FilteredElementCollector(document);
                    fec.WhereElementIsNotElementType();
                    var totalCount = fec.ToElements().Count;
                    var progressCount = 0;
                    // isGroup is cleared for the first pass so that ExtractModelData stashes group
                    // members in the group dictionaries instead of exporting each one.
                    isGroup = false;
                    foreach (Element element in fec.ToElements())
                    {
                        progressCount++;
                        
                        // Only model categories that accept bound parameters are exported.
                        // Elements hidden in the active view are skipped, and without an active
                        // view the visibility check is dropped.
                        if (element.Category != null && element.Category.CategoryType == CategoryType.Model && element.Category.AllowsBoundParameters)
                        {
                            if (view != null)
                            {
                                if (!element.IsHidden(view))
                                {
                                    ExtractModelData(element, componentInfoList, treeList);
                                }
                            }
                            else
                            {
                                ExtractModelData(element, componentInfoList, treeList);
                            }
                        }
                        // The percentage counts elements visited, not elements exported: 37 of 200
                        // gives (int)18.5 = 18.
                        var progressValue = (int)((double)progressCount / totalCount * 100);
                        progress.ProgressUpdate(progressValue, progressValue + "%", "正在导出数据............................................." + progressValue + "%");
                    }
                    // Second pass, run only when groups are not split. Each key of groupList is a
                    // group's id. ExtractModelData is called on that group element with isGroup
                    // set, so it exports all the members' stashed faces and meshes as one
                    // component.
                    if (!isSplitGroup)
                    {
                        isGroup = true;
                        foreach (var item in groupList)
                        {
                            Element element = document.GetElement(new ElementId(item.Key));
                            ExtractModelData(element, componentInfoList, treeList);
                        }
                    }
                }
                else
                {
                    // In selection mode, each selected element goes straight to ExtractModelData
                    // without the category and visibility checks of the full pass, and no second
                    // group pass runs.
                    Selection selection = uidoc.Selection;
                    if (selection.GetElementIds().Count > 0)
                    {
                        var progressCount = 0;
                        var totalCount = selection.GetElementIds().Count;
                        foreach (var item in selection.GetElementIds())
                        {
                            progressCount++;
                            Element element = document.GetElement(item);
                            if (element != null)
                            {
                                ExtractModelData(element, componentInfoList, treeList);
                                var progressValue = (int)((double)progressCount / totalCount * 100);
                                progress.ProgressUpdate(progressValue, progressValue + "%", "正在导出数据............................................." + progressValue + "%");
                            }
                        }
                    }
                    else
                    {
                        // An empty selection closes the progress dialog and ends the command
                        // without writing a file.
                        TaskDialog.Show("导出", "无选中构件！");
                        progress.Close();
                        return Result.Succeeded;
                    }
                }
                // Directory of the output file with a trailing backslash. Texture files are
                // checked and copied relative to it.
                var basePath = filePath.Substring(0, filePath.LastIndexOf("\\")) + "\\";
                // RevitCore is first given the component and tree node counts, then every tree
                // node, then every component, and DataAssembly with the output path comes last.
                RevitCore.InitializeGeometry(componentInfoList.Count, treeList.Count);

                // Tree nodes are sent in the order they were created, and a family node is always
                // created before any type node under it.
                foreach (ComponentTree m in treeList)
                {
                    RevitCore.AddTree(m.id, m.pId, m.name);
                }


                foreach (var item in componentInfoList)
                {
                    var color = new int[4];
                    color[0] = item.color[0];
                    color[1] = item.color[1];
                    color[2] = item.color[2];
                    // Transparency 0-100 becomes alpha 255-0: 0 gives (int)255.56 = 255, 50 gives
                    // (int)127.78 = 127, and 100 gives 0.
                    color[3] = (int)((100 - item.transparency) * 2.55555555);
                    // Parameters and material subsets are handed over as JSON strings.
                    var memberInfo = javascriptSerializer.Serialize(item.modelAttr);
                    var mSubSet = javascriptSerializer.Serialize(item.mSubSet);
                    foreach (var subSet in item.mSubSet)
                    {
                        // For each subset with a texture file: if the file is missing from the
                        // output folder but exists in the fixed shared Autodesk texture folder, it
                        // is copied over. Otherwise, if it is still missing from the output
                        // folder, its name is added to missingTextures, and the Contains check on
                        // the joined text keeps each name from repeating.
                        if (subSet.MaterialFileName != "")
                        {
                            if (!File.Exists(basePath + subSet.MaterialFileName) && File.Exists(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\1\Mats\" + subSet.MaterialFileName))
                            {
                                File.Copy(@"C:\Program Files (x86)\Common Files\Autodesk Shared\Materials\Textures\1\Mats\" + subSet.MaterialFileName, basePath + subSet.MaterialFileName, true);
                            }
                            else
                            {
                                if (!File.Exists(basePath + subSet.MaterialFileName) && !missingTextures.Contains(subSet.MaterialFileName))
                                {
                                    missingTextures = missingTextures + subSet.MaterialFileName + "\r\n";
                                }

                            }
                        }
                    }
                    // Counts come from the flat arrays: three indices per triangle, three floats
                    // per vertex, two floats per UV pair, and the length of uvNum for the list of
                    // triangle ranges.
                    RevitCore.AddGeometry(item.ComponentID, item.ModelID, item.pID, item.ComponentInfoName, mSubSet, item.point, item.rotate, item.scale, color, item.Faces.Length / 3, item.Vertices.Length / 3, item.Faces, item.Vertices, memberInfo, item.Uvs.Length / 2, item.uvNum.Length, item.uvNum, item.Uvs, item.uvName, item.uvColor);
                }
                RevitCore.DataAssembly(filePath, "v2.0", "Revit");

                progress.Close();
            }
            // Shown once after the document loop, also when no document matched.
            TaskDialog.Show("导出", "导出完成！");
            if (isImgTips)
            {
                // With isImgTips set, this dialog appears even when the list is empty.
                TaskDialog.Show("丢失材质", missingTextures);
            }
            return Result.Succeeded;
        }
        #region 组装数据
        /// <summary>
        /// Turns one element into a ComponentInfo plus tree nodes. It gathers faces and raw meshes
        /// and diverts group members into the group dictionaries. It resolves parameters and colour
        /// through AddElementInstances, then emits an unshared vertex for every triangle corner,
        /// grouped into material runs. Finally it recentres the vertices on their bounding box and
        /// files the component under a family/type tree. Nothing is added for stashed group
        /// members, for elements with no type name other than family 表面, or when no triangles were
        /// produced.
        /// </summary>
        public void ExtractModelData(Element elem, List<ComponentInfo> componentInfoList, List<ComponentTree> treeList)
        {
            List<Face> faceList = new List<Face>();
            List<Mesh> meshList = new List<Mesh>();

            // These categories take their faces from ExportOBJUtil.GetFace instead of the geometry
            // walk below, so no raw meshes are collected for them.
            if ((elem.Category.Name.Contains("扶手") && !elem.Name.Contains("围挡")) || elem.Category.Name.Contains("结构框架"))
            {
                faceList = ExportOBJUtil.GetFace(elem);
            }
            else
            {
                GeometryElement geomElem;
                if (elem is FamilyInstance)
                {
                    // GetOriginalGeometry gives the family's geometry in its own coordinates,
                    // without the instance placement. The transform from GetTransform, applied to
                    // each vertex further down, moves it into place.
                    geomElem = (elem as FamilyInstance).GetOriginalGeometry(new Options
                    {
                        DetailLevel = ViewDetailLevel.Fine
                    });
                }
                else
                {
                    // Other elements use their geometry as placed, at fine detail and with
                    // references computed.
                    geomElem = elem.get_Geometry(new Options
                    {
                        DetailLevel = ViewDetailLevel.Fine,
                        ComputeReferences = true
                    });
                }

                List<GeometryObject> geometryObjects = new List<GeometryObject>();
                // RecursionObject flattens nested geometry into geometryObjects. Faces are taken
                // from every object through ObjToFace, while bare Mesh objects are kept separately
                // unless the category name contains 照明设备.
                ExportOBJUtil.RecursionObject(geomElem, ref geometryObjects);
                foreach (GeometryObject geomObj in geometryObjects)
                {
                    faceList.AddRange(ExportOBJUtil.ObjToFace(geomObj));
                    if ((geomObj).GetType().Equals(typeof(Mesh)) && !elem.Category.Name.Contains("照明设备"))
                    {
                        Mesh mesh = geomObj as Mesh;
                        meshList.Add(mesh);
                    }

                }
            }
            //如果图元有组信息，则不导出，只导出组成员，否则导出所有图元
            if (!isSplitGroup)
            {
                // In the first pass, a member of a group (GroupId above 0) is not exported on its
                // own. Its faces are appended under the group id, each face remembers its
                // element's transform, and its meshes are stored already transformed. Then the
                // method returns.
                if (elem.GroupId.IntegerValue > 0 && !isGroup)
                {
                    if (!groupList.ContainsKey(elem.GroupId.IntegerValue))
                    {
                        groupList.Add(elem.GroupId.IntegerValue, faceList);
                    }
                    else
                    {
                        groupList[elem.GroupId.IntegerValue].AddRange(faceList);
                    }
                    // Structural framing keeps a null transform here and further down, in line
                    // with its faces coming from ExportOBJUtil.GetFace above.
                    Transform trf = null;
                    if (elem is Autodesk.Revit.DB.Instance)
                    {
                        if (!elem.Category.Name.Contains("结构框架"))
                        {
                            trf = (elem as Autodesk.Revit.DB.Instance).GetTransform();
                        }
                    }
                    foreach (var item in faceList)
                    {
                        // A face that is already recorded keeps its first transform.
                        if (!trfList.ContainsKey(item))
                        {
                            trfList.Add(item, trf);
                        }
                    }
                    if (!groupMeshList.ContainsKey(elem.GroupId.IntegerValue))
                    {
                        groupMeshList.Add(elem.GroupId.IntegerValue, new List<Mesh>());
                    }
                    // Each mesh is stored transformed by its element's placement, or unchanged
                    // when there is no transform.
                    groupMeshList[elem.GroupId.IntegerValue].AddRange(meshList.Select(a => trf == null ? a : a.get_Transformed(trf)));
                    return;
                }
                else
                {
                    // In the second pass the element is the group itself, and the geometry
                    // gathered above is replaced by its members' stashed faces and meshes. The
                    // first pass adds a group id to groupList and groupMeshList in the same
                    // branch, so both lookups find the key.
                    if (isGroup)
                    {
                        faceList = groupList[elem.Id.IntegerValue];
                        meshList = groupMeshList[elem.Id.IntegerValue];
                    }
                }
            }

            // Sorting by material id puts the faces of each material next to each other. The
            // currentMaterialId change test below relies on that to open one material run per id.
            faceList = faceList.OrderBy(a => a.MaterialElementId.IntegerValue).ToList();
            if (faceList.Count > 0 || meshList.Count > 0)
            {
                // In the group pass this transform is replaced face by face from trfList, and
                // meshes skip it because they were transformed when stashed.
                Transform trf = null;
                if (elem is Autodesk.Revit.DB.Instance)
                {
                    if (!elem.Category.Name.Contains("结构框架"))
                    {
                        trf = (elem as Autodesk.Revit.DB.Instance).GetTransform();
                    }
                }
                // Defaults are set first because AddElementInstances overwrites only the fields it
                // finds values for.
                FamilyInstanceRgbInfo _familyInstance = new FamilyInstanceRgbInfo();

                _familyInstance.levelId = elem.LevelId.IntegerValue;
                _familyInstance.levelName = "<无>";
                _familyInstance.id = elem.Id.IntegerValue;
                _familyInstance.transparency = 0;
                _familyInstance.familySymbolId = 0;
                _familyInstance.materialId = 0;
                _familyInstance.colorFilter = 0;
                _familyInstance.detailCode = "";
                _familyInstance.uniteCode = "";
                _familyInstance.familyName = "";
                _familyInstance.familySymbolName = "";
                _familyInstance.materialFileName = "";

                AddElementInstances(elem, ref _familyInstance);

                // Only elements with a type name, or whose family name is 表面, are exported; the
                // rest are dropped after their parameters were read.
                if (!String.IsNullOrEmpty(_familyInstance.familySymbolName) || _familyInstance.familyName == "表面")
                {
                    //从这里开始组装
                    List<float> xyzArray = new List<float>();
                    List<int> faceIndexArray = new List<int>();
                    List<float> textureArray = new List<float>();
                    List<int> uvArray = new List<int>();
                    List<float> colorArray = new List<float>();
                    List<MaterialSubSet> mSubSetList = new List<MaterialSubSet>();
                    string currentMaterialId = "";
                    string materialName = "";
                    // uvIndex counts the triangles emitted so far. uvArray collects a start and an
                    // end triangle index for each material run: it begins with 0, gets uvIndex
                    // twice at each material change that follows at least one triangle, and gets
                    // uvIndex once at the end. Four triangles of material A followed by six of B
                    // give 0, 4, 4, 10.
                    int uvIndex = 0;
                    uvArray.Add(uvIndex);
                    int materialCount = 0;
                    // keyIndex is the running vertex number. Each triangle corner gets a new
                    // vertex, so faceIndexArray is simply 0, 1, 2 and so on.
                    int keyIndex = 0;

                    foreach (Face item in faceList)
                    {
                        if (isGroup)
                        {
                            // In the group pass each face takes the transform of the member it
                            // came from. trfList holds an entry, possibly null, for every stashed
                            // face.
                            trf = trfList[item];
                        }

                        // A new material id opens a new run. A matched material adds one colour
                        // quadruple to colorArray, one name to the comma-joined materialName and
                        // one MaterialSubSet.
                        if (currentMaterialId != item.MaterialElementId.IntegerValue.ToString())
                        {
                            isBreak = false;
                            currentMaterialId = item.MaterialElementId.IntegerValue.ToString();
                            // Ids -1 and 0 mean no material and take the fallback colour branch.
                            // Other ids are looked up in myMaterialList, and an id not found there
                            // adds no colour and no subset.
                            if (currentMaterialId != "-1" && currentMaterialId != "0")
                            {
                                foreach (MyMaterial myMaterial in myMaterialList)
                                {
                                    if (myMaterial.id == currentMaterialId)
                                    {
                                        // For this one family type, faces of a transparent
                                        // material are skipped through isBreak: that run adds no
                                        // colour, no count and no triangles.
                                        if (_familyInstance.familySymbolName == "Trck_BswySystms_Cooper_RSA_Profile Series_AR111 Closed Back Integral Xfmr" && myMaterial.transparency > 0)
                                        {
                                            isBreak = true;
                                            break;
                                        }
                                        if (materialCount == 0)
                                        {
                                            materialName += myMaterial.materialFileName;
                                        }
                                        else
                                        {
                                            materialName = materialName + "," + myMaterial.materialFileName;
                                        }
                                        // Colour channels are stored as 0-255 strings and scaled
                                        // to 0-1 here. Transparency 30 becomes alpha 0.7.
                                        colorArray.Add(float.Parse(myMaterial.red) / 255);
                                        colorArray.Add(float.Parse(myMaterial.green) / 255);
                                        colorArray.Add(float.Parse(myMaterial.blue) / 255);
                                        float transparency = (100 - myMaterial.transparency) / 100f;

                                        colorArray.Add(transparency);
                                        MaterialSubSet mSubSet = new MaterialSubSet();
                                        mSubSet.Color = new float[4];
                                        mSubSet.Color[0] = float.Parse(myMaterial.red) / 255;
                                        mSubSet.Color[1] = float.Parse(myMaterial.green) / 255;
                                        mSubSet.Color[2] = float.Parse(myMaterial.blue) / 255;
                                        mSubSet.Color[3] = transparency;
                                        mSubSet.Name = myMaterial.name;
                                        // Only the part after the last backslash is kept. A name
                                        // without a backslash stays whole, because LastIndexOf
                                        // returns -1 and Substring then starts at 0.
                                        mSubSet.MaterialFileName = myMaterial.materialFileName.Substring(myMaterial.materialFileName.LastIndexOf("\\") + 1);
                                        // Shininess and smoothness on the 0-100 scale are inverted
                                        // into 0-1, so 80 becomes 0.2.
                                        mSubSet.Shininess = (100 - myMaterial.shininess) / 100f;
                                        mSubSet.Smoothness = (100 - myMaterial.smoothness) / 100f;
                                        mSubSetList.Add(mSubSet);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (materialCount == 0)
                                {
                                    // For the first counted material the name is left as it is.
                                    // Later ones append a comma with nothing after it, so names
                                    // and colour quadruples keep matching positions.
                                    materialName = materialName==null?"":materialName;
                                }
                                else
                                {
                                    materialName = materialName + ",";
                                }
                                MaterialSubSet mSubSet = new MaterialSubSet();
                                mSubSet.Color = new float[4];
                                // With no element colour (the channels sum to 0), the fallback is
                                // mid grey 0.5. Otherwise the element colour is scaled to 0-1.
                                // Both cases are fully opaque.
                                if (_familyInstance.color[0] + _familyInstance.color[1] + _familyInstance.color[2] == 0)
                                {
                                    colorArray.Add(0.5f);
                                    colorArray.Add(0.5f);
                                    colorArray.Add(0.5f);
                                    mSubSet.Color[0] = 0.5f;
                                    mSubSet.Color[1] = 0.5f;
                                    mSubSet.Color[2] = 0.5f;
                                }
                                else
                                {
                                    colorArray.Add(_familyInstance.color[0] / 255f);
                                    colorArray.Add(_familyInstance.color[1] / 255f);
                                    colorArray.Add(_familyInstance.color[2] / 255f);
                                    mSubSet.Color[0] = _familyInstance.color[0] / 255f;
                                    mSubSet.Color[1] = _familyInstance.color[1] / 255f;
                                    mSubSet.Color[2] = _familyInstance.color[2] / 255f;
                                }
                                colorArray.Add(1);
                                mSubSet.Color[3] = 1;
                                mSubSet.Name = "";
                                mSubSet.MaterialFileName = "";
                                mSubSet.Shininess = 0;
                                mSubSet.Smoothness = 0;
                                mSubSetList.Add(mSubSet);

                            }
                            // The run count grows only for runs that are not skipped, and a range
                            // boundary is recorded only if triangles were emitted before it.
                            if (!isBreak)
                            {
                                materialCount++;
                                if (uvIndex > 0)
                                {
                                    uvArray.Add(uvIndex);
                                    uvArray.Add(uvIndex);
                                }
                            }
                        }
                        if (isBreak)
                        {
                            continue;
                        }
                        // Faces are triangulated at detailLevels[level], which is 0.35 for the
                        // default level 5. Element names containing 钢栏杆 are triangulated again at
                        // index 3 (0.2).
                        var mesh = item.Triangulate(detailLevels[level]);
                        if (elem.Name.Contains("钢栏杆"))
                        {
                            mesh = item.Triangulate(detailLevels[3]);
                        }
                        // count must be 1 before MeshUpAction or MeshDownAction runs, since both
                        // read and raise this field.
                        count = 1;
                        // Finer levels are tried first while level + 1 is at most 10. Only for
                        // level 10 or above does the search go to coarser levels. If the finer
                        // search fails, the coarser one is not tried, and a face that still has no
                        // mesh is skipped.
                        if (mesh == null && level + count <= 10)
                        {
                            mesh = MeshUpAction(item);
                        }
                        else if (mesh == null && level - count >= 1)
                        {
                            mesh = MeshDownAction(item);
                        }
                        if (null == mesh) { continue; }
                      

                        // Each triangle adds three vertices, three UV pairs and three indices, and
                        // then raises uvIndex by one.
                        for (int t = 0; t < mesh.NumTriangles; t++)
                        {
                            MeshTriangle meshTriangle = mesh.get_Triangle(t);
                            for (int j = 0; j < 3; j++)
                            {
                                XYZ trianglePoint = meshTriangle.get_Vertex(j);
                                XYZ tPoint = meshTriangle.get_Vertex(j);
                                //UV坐标
                                float uValue = 0.0f;
                                float vValue = 0.0f;
                                // UVs come from projecting the untransformed vertex onto the face,
                                // which uses the same coordinates. When the projection fails, (0,
                                // 0) is stored.
                                IntersectionResult result = item.Project(tPoint);
                                if (result != null)
                                {
                                    uValue = (float)result.UVPoint.U;
                                    vValue = (float)result.UVPoint.V;
                                }
                                // The transform is applied after the projection and moves only the
                                // stored position.
                                if (trf != null)
                                {
                                    trianglePoint = trf.OfPoint(trianglePoint);
                                }
                                if (result != null)
                                {
                                    textureArray.Add(uValue);
                                    textureArray.Add(vValue);
                                }
                                else
                                {
                                    textureArray.Add(0.0f);
                                    textureArray.Add(0.0f);
                                }
                                // Revit's internal unit is the foot, and multiplying by 0.3048
                                // gives metres, so 10 ft becomes 3.048.
                                xyzArray.Add((float)(trianglePoint.X * 0.3048));
                                xyzArray.Add((float)(trianglePoint.Y * 0.3048));
                                xyzArray.Add((float)(trianglePoint.Z * 0.3048));
                                faceIndexArray.Add(keyIndex);
                                keyIndex++;
                            }
                            uvIndex++;
                        }

                    }

                    // Raw meshes are added to the same arrays after the faces. Their material runs
                    // continue from the currentMaterialId the face loop left behind, so a mesh
                    // sharing the last face material opens no new run.
                    foreach (Mesh mesh in meshList)
                    {
                        if (currentMaterialId != mesh.MaterialElementId.IntegerValue.ToString())
                        {
                            // Here materialCount is raised before the lookup, so the first
                            // material is recognised by materialCount == 1 and not by 0 as in the
                            // face loop. Mesh runs have no isBreak skip.
                            materialCount++;
                            currentMaterialId = mesh.MaterialElementId.IntegerValue.ToString();
                            if (uvIndex > 0)
                            {
                                uvArray.Add(uvIndex);
                                uvArray.Add(uvIndex);
                            }

                            if (currentMaterialId != "-1" && currentMaterialId != "0")
                            {
                                foreach (var item in myMaterialList)
                                {
                                    if (item.id == currentMaterialId)
                                    {
                                        if (materialCount == 1)
                                        {
                                            materialName += item.materialFileName;
                                        }
                                        else
                                        {
                                            materialName = materialName + "," + item.materialFileName;
                                        }
                                        colorArray.Add(float.Parse(item.red) / 255);
                                        colorArray.Add(float.Parse(item.green) / 255);
                                        colorArray.Add(float.Parse(item.blue) / 255);
                                        float transparency = (100 - item.transparency) / 100f;

                                        colorArray.Add(transparency);
                                        MaterialSubSet mSubSet = new MaterialSubSet();
                                        mSubSet.Color = new float[4];
                                        mSubSet.Color[0] = float.Parse(item.red) / 255;
                                        mSubSet.Color[1] = float.Parse(item.green) / 255;
                                        mSubSet.Color[2] = float.Parse(item.blue) / 255;
                                        mSubSet.Color[3] = transparency;
                                        mSubSet.Name = item.name;
                                        mSubSet.MaterialFileName = item.materialFileName.Substring(item.materialFileName.LastIndexOf("\\") + 1);
                                        mSubSet.Shininess = (100 - item.shininess) / 100f;
                                        mSubSet.Smoothness = (100 - item.smoothness) / 100f;
                                        mSubSetList.Add(mSubSet);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                if (materialCount == 1)
                                {
                                    materialName = materialName == null ? "" : materialName;
                                }
                                else
                                {
                                    materialName = materialName + ",";
                                }
                                MaterialSubSet mSubSet = new MaterialSubSet();
                                mSubSet.Color = new float[4];

                                if (_familyInstance.color[0] + _familyInstance.color[1] + _familyInstance.color[2] == 0)
                                {
                                    colorArray.Add(0.5f);
                                    colorArray.Add(0.5f);
                                    colorArray.Add(0.5f);
                                    mSubSet.Color[0] = 0.5f;
                                    mSubSet.Color[1] = 0.5f;
                                    mSubSet.Color[2] = 0.5f;
                                }
                                else
                                {
                                    colorArray.Add(_familyInstance.color[0] / 255f);
                                    colorArray.Add(_familyInstance.color[1] / 255f);
                                    colorArray.Add(_familyInstance.color[2] / 255f);
                                    mSubSet.Color[0] = _familyInstance.color[0] / 255f;
                                    mSubSet.Color[1] = _familyInstance.color[1] / 255f;
                                    mSubSet.Color[2] = _familyInstance.color[2] / 255f;
                                }

                                colorArray.Add(1);
                                mSubSet.Color[3] = 1;
                                mSubSet.Name = "";
                                mSubSet.MaterialFileName = "";
                                mSubSet.Shininess = 0;
                                mSubSet.Smoothness = 0;
                                mSubSetList.Add(mSubSet);

                            }
                        }

                        if (null == mesh)
                        {
                            continue;
                        }

                        for (int t = 0; t < mesh.NumTriangles; t++)
                        {
                            MeshTriangle meshTriangle = mesh.get_Triangle(t);
                            for (int j = 0; j < 3; j++)
                            {
                                XYZ trianglePoint = meshTriangle.get_Vertex(j);

                                // Meshes stashed for a group were already transformed, so the
                                // transform is left out in the group pass.
                                if (trf != null && !isGroup)
                                {
                                    trianglePoint = trf.OfPoint(trianglePoint);
                                }
                                // Mesh vertices are not projected; each one gets the fixed UV (0,
                                // 1).
                                textureArray.Add(0.0f);
                                textureArray.Add(1.0f);
                                xyzArray.Add((float)(trianglePoint.X * 0.3048));
                                xyzArray.Add((float)(trianglePoint.Y * 0.3048));
                                xyzArray.Add((float)(trianglePoint.Z * 0.3048));
                                faceIndexArray.Add(keyIndex);
                                keyIndex++;
                            }
                            uvIndex++;
                        }
                    }

                    // Closes the last triangle range.
                    uvArray.Add(uvIndex);
                    // Nothing was triangulated, so no component is added. This also keeps Max and
                    // Min below from running on empty lists.
                    if (xyzArray.Count == 0)
                    {
                        return;
                    }

                    // componentID is the element's UniqueId, while modelID is a fresh GUID without
                    // dashes, so modelID is different on every export.
                    ComponentBaseInfo componentInfo = new ComponentBaseInfo();
                    componentInfo.componentID = elem.UniqueId;
                    componentInfo.modelID = Guid.NewGuid().ToString().Replace("-", "");
                    componentInfo.componentInfoName = _familyInstance.modelId;
                    componentInfo.modelAttr = _familyInstance.memberInfo;
                    // These fixed lighting colours are set on componentInfo only; just the fields
                    // copied further down reach the ComponentInfo.
                    componentInfo.specular[0] = 0.3f;
                    componentInfo.specular[1] = 0.07450981f;
                    componentInfo.specular[2] = 0.0f;
                    componentInfo.specular[3] = 1f;
                    componentInfo.ambient[0] = 0.6f;
                    componentInfo.ambient[1] = 0.14901961f;
                    componentInfo.ambient[2] = 0.0f;
                    componentInfo.ambient[3] = 1f;
                    componentInfo.diffuse[0] = 0.6f;
                    componentInfo.diffuse[1] = 0.14901961f;
                    componentInfo.diffuse[2] = 0.0f;
                    componentInfo.diffuse[3] = 1f;
                    componentInfo.emissive[0] = 0.3f;
                    componentInfo.emissive[1] = 0.07450981f;
                    componentInfo.emissive[2] = 0.0f;
                    componentInfo.emissive[3] = 0.5f;
                    componentInfo.color = _familyInstance.color;
                    componentInfo.materialFileName = _familyInstance.materialFileName;
                    componentInfo.transparency = _familyInstance.transparency;
                    componentInfo.rotate[0] = 0f;
                    componentInfo.rotate[1] = 0f;
                    componentInfo.rotate[2] = 0f;
                    componentInfo.scale[0] = 1f;
                    componentInfo.scale[1] = 1f;
                    componentInfo.scale[2] = 1f;
                    List<float> x = new List<float>();
                    List<float> y = new List<float>();
                    List<float> z = new List<float>();
                    for (int pointIndex = 0; pointIndex < xyzArray.Count / 3; pointIndex++)
                    {
                        x.Add(xyzArray[pointIndex * 3]);
                        // Y is negated before the box is measured, so the centre is found in the
                        // same flipped frame the vertices are moved into.
                        y.Add(-xyzArray[pointIndex * 3 + 1]);
                        z.Add(xyzArray[pointIndex * 3 + 2]);
                    }
                    float maxX = x.Max();
                    float minX = x.Min();
                    float maxY = y.Max();
                    float minY = y.Min();
                    float maxZ = z.Max();
                    float minZ = z.Min();

                    //包围盒中心点
                    componentInfo.point[0] = maxX - (maxX - minX) / 2;
                    // point holds the box centre with the last two slots swapped: point[1] is the
                    // Z centre and point[2] the negated-Y centre, while the vertices below keep
                    // the order x, -y, z.
                    componentInfo.point[2] = maxY - (maxY - minY) / 2;
                    componentInfo.point[1] = maxZ - (maxZ - minZ) / 2;
                    float centerX = maxX - (maxX - minX) / 2;
                    float centerY = maxY - (maxY - minY) / 2;
                    float centerZ = maxZ - (maxZ - minZ) / 2;
                    //修改组件顶点数据
                    for (int pointIndex = 0; pointIndex < xyzArray.Count / 3; pointIndex++)
                    {
                        // Vertices are made relative to the centre. With Y from 2 to 6, negated Y
                        // runs from -6 to -2, centerY is -4, and a vertex at y = 5 becomes -5 -
                        // (-4) = -1.
                        xyzArray[pointIndex * 3] = xyzArray[pointIndex * 3] - centerX;
                        xyzArray[pointIndex * 3 + 1] = -xyzArray[pointIndex * 3 + 1] - centerY;
                        xyzArray[pointIndex * 3 + 2] = xyzArray[pointIndex * 3 + 2] - centerZ;
                    }


                    // ComponentInfo receives the recentred vertices, indices, UVs, triangle
                    // ranges, comma-joined texture names, run colours and parameter groups. pID is
                    // filled in by the tree step below.
                    ComponentInfo modelInfo = new ComponentInfo();
                    modelInfo.ComponentID = componentInfo.componentID;
                    modelInfo.ModelID = componentInfo.modelID;
                    modelInfo.ComponentInfoName = componentInfo.componentInfoName;
                    modelInfo.materialFileName = componentInfo.materialFileName;
                    modelInfo.point = componentInfo.point;
                    modelInfo.rotate = componentInfo.rotate;
                    modelInfo.scale = componentInfo.scale;
                    modelInfo.color = componentInfo.color;
                    modelInfo.transparency = componentInfo.transparency;
                    modelInfo.Vertices = xyzArray.ToArray();
                    modelInfo.Faces = faceIndexArray.ToArray();
                    modelInfo.Uvs = textureArray.ToArray();
                    modelInfo.uvNum = uvArray.ToArray();
                    modelInfo.uvName = materialName;
                    modelInfo.uvColor = colorArray.ToArray();
                    modelInfo.modelAttr = _familyInstance.memberInfo;
                    modelInfo.mSubSet = mSubSetList;
                    componentInfoList.Add(modelInfo);

                    //族树组装
                  
                    ComponentTree familyTree = treeList.Where(a => a.name == _familyInstance.familyName).FirstOrDefault();

                    // The tree has two levels: a root node per family name with an empty pId, and
                    // a child per type name under it. The component's pID points to the type node,
                    // which is reused when the same family and type were seen before and otherwise
                    // created with a dashless GUID as its id.
                    if (familyTree != null)
                    {
                        ComponentTree componentTree = treeList.Where(a => a.pId == familyTree.id && a.name == _familyInstance.familySymbolName).FirstOrDefault();

                        if (componentTree == null)
                        {
                            componentTree = new ComponentTree();
                            componentTree.id = Guid.NewGuid().ToString().Replace("-", "");
                            componentTree.pId = familyTree.id;
                            componentTree.name = _familyInstance.familySymbolName;
                            treeList.Add(componentTree);
                            modelInfo.pID = componentTree.id;
                        }
                        else
                        {
                            modelInfo.pID = componentTree.id;
                        }
                    }
                    else
                    {
                        // A family seen for the first time gets its root node and its type node
                        // together.
                        familyTree = new ComponentTree();
                        familyTree.id = Guid.NewGuid().ToString().Replace("-", "");
                        familyTree.pId = "";
                        familyTree.name = _familyInstance.familyName;
                        treeList.Add(familyTree);

                        ComponentTree componentTree = new ComponentTree();
                        componentTree.id = Guid.NewGuid().ToString().Replace("-", "");
                        componentTree.pId = familyTree.id;
                        componentTree.name = _familyInstance.familySymbolName;
                        treeList.Add(componentTree);
                        modelInfo.pID = componentTree.id;
                    }

                }

            }
        }
        #endregion


        /// <summary>
        /// 压缩文件
        /// </summary>
        /// <param name="files"></param>
        /// <param name="sTempFile"></param>
        /// <param name="sPassWord"></param>
        private void CreateZipFile(string[] files, string sTempFile, string sPassWord)
        {
            // Writes the given files into one zip at sTempFile at compression level 9, the
            // highest, and sets a password only when sPassWord is not empty. It then deletes
            // files[0] and files[1]. Entries are named by bare file name, so inputs with the same
            // name in different folders share an entry name. files needs at least two entries for
            // the deletes. Any exception, from that or from I/O, is printed with Debug.Print and
            // not rethrown.
            try
            {
                //创建文件流
                using (ZipOutputStream ZipStr = new ZipOutputStream(File.Create(sTempFile)))
                {
                    ZipStr.SetLevel(9);
                    if (sPassWord != "")
                    {
                        ZipStr.Password = sPassWord;
                    }

                    // Each file is copied in 4096-byte chunks until Read returns 0.
                    byte[] buffer = new byte[4096];
                    foreach (string file in files)
                    {

                        //如文件名为空，则不需要压缩
                        if (!string.IsNullOrEmpty(file))
                        {
                            // Missing files are only reported through Debug.Print and left out of
                            // the archive.
                            if (File.Exists(file))
                            {
                                //创建一个压缩实体
                                ZipEntry ZipEn = new ZipEntry(Path.GetFileName(file));
                                ZipEn.DateTime = DateTime.Now;
                                //将压缩实体保存进ZipOutputStream，并保存文件
                                ZipStr.PutNextEntry(ZipEn);
                                //读取压缩文件(File.OpenRead)
                                using (FileStream StreamToZip = File.OpenRead(file))
                                {
                                    int size;
                                    do
                                    {
                                        size = StreamToZip.Read(buffer, 0, buffer.Length);
                                        ZipStr.Write(buffer, 0, size);
                                    }
                                    while (size > 0);
                                }
                            }
                            else
                            {
                                Debug.Print("文件：" + file + "不存在。");
                            }
                        }
                    }
                    ZipStr.Finish();
                    ZipStr.Close();
                }
                // The deletes run only after the archive was finished without an exception.
                if (File.Exists(files[0]))
                    File.Delete(files[0]);
                if (File.Exists(files[1]))
                    File.Delete(files[1]);
            }
            catch (Exception ex)
            {
                Debug.Print("压缩文件时异常！");
                Debug.Print("异常描述：\t" + ex.Message);
                Debug.Print("异常方法：\t" + ex.TargetSite);
                Debug.Print("异常堆栈：\t" + ex.StackTrace);
            }
        }




        #region 实例参数
        /// <summary>
        /// Fills _familyInstance from the element. Parameter groups, family and type names, mark
        /// and material id come from AddMemberInfo. An empty family name falls back to the
        /// element's own name. The colour is then resolved, and a RevitID entry is appended.
        /// </summary>
        public void AddElementInstances(Element el, ref FamilyInstanceRgbInfo _familyInstance)
        {
            _familyInstance.memberInfo = AddMemberInfo(el.Parameters, ref _familyInstance.materialId, ref _familyInstance.familySymbolId, ref _familyInstance.familySymbolName, ref _familyInstance.familyName, ref _familyInstance.detailCode, ref _familyInstance.uniteCode, ref _familyInstance.color);
            if (_familyInstance.familyName == "")
            {
                _familyInstance.familyName = el.Name;
            }

            // Colour resolution runs only when the colour channels sum to 0. With no material id,
            // the element category's material colour is used. With a material id, the matching
            // project material supplies the colour, texture file and transparency.
            if (_familyInstance.color[0] + _familyInstance.color[1] + _familyInstance.color[2] == 0)
            {
                if (_familyInstance.materialId == 0 && el.Category.Material != null)
                {
                    _familyInstance.color[0] = int.Parse(el.Category.Material.Color.Red.ToString());
                    _familyInstance.color[1] = int.Parse(el.Category.Material.Color.Green.ToString());
                    _familyInstance.color[2] = int.Parse(el.Category.Material.Color.Blue.ToString());
                }
                if (_familyInstance.materialId > 0)
                {
                    var materialIdString = _familyInstance.materialId.ToString();
                    foreach (var item in myMaterialList)
                    {
                        if (item.id == materialIdString)
                        {
                            _familyInstance.color[0] = int.Parse(item.red);
                            _familyInstance.color[1] = int.Parse(item.green);
                            _familyInstance.color[2] = int.Parse(item.blue);
                            _familyInstance.materialFileName = item.materialFileName;
                            _familyInstance.transparency = item.transparency;
                            break;
                        }
                    }
                }
            }

            // A view-filter match is applied last, so its colour, file name and transparency
            // override both sources above. filterMap is keyed by ElementId, and the filter
            // material's id is the filter id's string form.
            var filterId = filterMap[el.Id] as ElementId;
            if (filterId != null)
            {
                MyMaterial materialForFilter = myMaterialList.Find(a => a.id == filterId.IntegerValue.ToString());
                if (materialForFilter!=null)
                {
                    _familyInstance.color[0] = int.Parse(materialForFilter.red);
                    _familyInstance.color[1] = int.Parse(materialForFilter.green);
                    _familyInstance.color[2] = int.Parse(materialForFilter.blue);
                    _familyInstance.materialFileName = materialForFilter.materialFileName;
                    _familyInstance.transparency = materialForFilter.transparency;
                }
            }

            // Display name in the form family type [id], for example Door 900x2100 [12345].
            _familyInstance.modelId = _familyInstance.familyName + " " + _familyInstance.familySymbolName + " " + "[" + _familyInstance.id + "]";
            InfoKV infoKV = new InfoKV();
            infoKV.key = "RevitID";
            infoKV.value = _familyInstance.id.ToString();
            // RevitID is appended to the first parameter group, so the element must have produced
            // at least one non-empty parameter.
            _familyInstance.memberInfo[0].info.Add(infoKV);

            fiInfoList.Add(_familyInstance);
        }
        /// <summary>
        /// 构件实例参数化输出
        /// </summary>
        /// <param name="_paramSet"></param>
        /// <param name="_materialId"></param>
        /// <param name="_familySymbolId"></param>
        /// <param name="_familySymbolName"></param>
        /// <param name="_detailCode"></param>
        /// <param name="_uniteCode"></param>
        /// <param name="_color"></param>
        /// <returns></returns>
        public List<InfoClass> AddMemberInfo(ParameterSet _paramSet, ref int _materialId, ref int _familySymbolId, ref string _familySymbolName, ref string _familyName, ref string _detailCode, ref string _uniteCode, ref int[] _color)
        {
            // Groups an element's non-empty parameters by the label of their parameter group.
            // Along the way it reports, through the ref arguments, the values of the parameters
            // named 族, 类型 and 标记, plus a material id. _familySymbolId, _uniteCode and _color are
            // passed in but not written here.
            string paramValue = string.Empty;
            string paraAttr = string.Empty;
            string groupClass = string.Empty;

            List<InfoClass> memberInfoList = new List<InfoClass>();

            foreach (Parameter _para in _paramSet)
            {
                if (_para == null)
                {
                    continue;
                }

                if (_para.Definition == null)
                    continue;
                // LabelUtils.GetLabelFor gives the display label of the parameter group in Revit's
                // UI language, and that label becomes the InfoClass value.
                groupClass = LabelUtils.GetLabelFor(_para.Definition.ParameterGroup);

                paraAttr = _para.Definition.Name;
                switch (_para.StorageType)
                {
                    case StorageType.Double:
                        // AsValueString gives the value formatted with its display units, while
                        // string parameters are read raw with AsString.
                        paramValue = _para.AsValueString();
                        break;
                    case StorageType.ElementId:
                        paramValue = _para.AsValueString();
                        Element element = _doc.GetElement(_para.AsElementId());
                        if (element != null)
                        {
                            // An id parameter that refers to an element of category 材质, other than
                            // the parameter named 类型 ID, sets the material id. With several such
                            // parameters, the last one in iteration order wins.
                            if ("类型 ID" != paraAttr && element.Category != null && element.Category.Name == "材质")
                            {
                                if (element.Id.IntegerValue > 0)
                                {
                                    _materialId = element.Id.IntegerValue;
                                }
                            }
                        }
                        element = null;
                        break;
                    case StorageType.Integer:
                        paramValue = _para.AsValueString();
                        break;
                    case StorageType.String:
                        paramValue = _para.AsString();
                        break;
                    case StorageType.None:
                        paramValue = _para.AsValueString();
                        break;
                    default:
                        paramValue = "<未知值>";
                        break;
                }

                //判断参数是否有值
                if (paramValue == null || paramValue == "null" || paramValue == "<未知值>") paramValue = "";
                if ("族" == paraAttr)
                {
                    _familyName = paramValue;
                }
                else if ("类型" == paraAttr)
                {
                    _familySymbolName = paramValue;
                }
                else if ("标记" == paraAttr)
                {
                    _detailCode = paramValue;
                }
                // Only non-empty values are listed. A value joins the existing group with the same
                // label, unless that group already holds the same trimmed key and value; otherwise
                // a new group is created. Width=900 twice in one group gives one entry, while
                // Width=900 and Width=1200 give two.
                if (paramValue != "")
                {
                    bool isListed = false;
                    InfoKV infoKV = new InfoKV();
                    infoKV.key = paraAttr.Trim();
                    infoKV.value = paramValue.Trim();
                    if (memberInfoList.Count > 0)
                    {
                        foreach (InfoClass memberInfo in memberInfoList)
                        {
                            if (groupClass == memberInfo.value)
                            {
                                foreach (var listed in memberInfo.info)
                                {
                                    if (listed.key == infoKV.key && listed.value == infoKV.value)
                                    {
                                        isListed = true;
                                        break;
                                    }
                                }
                                if (!isListed)
                                {
                                    memberInfo.info.Add(infoKV);
                                    isListed = true;
                                }
                                break;
                            }
                        }
                    }
                    if (!isListed)
                    {
                        InfoClass memberItemInfo = new InfoClass();
                        memberItemInfo.value = groupClass;
                        memberItemInfo.info = new List<InfoKV>();
                        memberItemInfo.info.Add(infoKV);
                        memberInfoList.Add(memberItemInfo);
                    }
                }
            }
            return memberInfoList;
        }
        #endregion

        #region 材质参数
        /// <summary>
        /// Builds one MyMaterial per Material element of _doc. Id, name, shininess and smoothness
        /// come from the material; colour and transparency come from Material.Color when it is
        /// valid; a texture file name and colour come from the appearance asset. The asset walk
        /// writes routineColor, dyeingColor and isDyeing, so they are reset for each material
        /// before its walk.
        /// </summary>
        public void GetMaterial(ExternalCommandData commandData)
        {
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;


            //在项目中所有的材质。

            FilteredElementCollector collector = new FilteredElementCollector(_doc);

            ElementClassFilter filter = new ElementClassFilter(typeof(Autodesk.Revit.DB.Material));

            collector.WherePasses(filter);

            IList<Element> materials = collector.ToElements();


            // The application's appearance library is needed for materials whose rendering asset
            // is empty. It is fetched once for all materials.
            Autodesk.Revit.Utility.AssetSet appearances = app.get_Assets(Autodesk.Revit.Utility.AssetType.Appearance);


            foreach (Element ele in materials)
            {
                Autodesk.Revit.DB.Material mat = ele as Autodesk.Revit.DB.Material;

                if (mat != null)
                {
                    MyMaterial myMaterial = new MyMaterial();
                    myMaterial.id = mat.Id.IntegerValue.ToString();
                    myMaterial.name = mat.Name;
                    myMaterial.materialFileName = "";
                    myMaterial.shininess = mat.Shininess;
                    myMaterial.smoothness = mat.Smoothness;            
                    routineColor = null;
                    dyeingColor = new double[] { 1, 1, 1, 1 };
                    isDyeing = false;
                    ElementId appearanceAssetId = mat.AppearanceAssetId;

                    if (mat.Color.IsValid)
                    {
                        myMaterial.red = mat.Color.Red.ToString();
                        myMaterial.green = mat.Color.Green.ToString();
                        myMaterial.blue = mat.Color.Blue.ToString();
                        myMaterial.transparency = mat.Transparency;
                    }
                    if (appearanceAssetId != ElementId.InvalidElementId)
                    {
                        AppearanceAssetElement appearanceAssetElem = _doc.GetElement(appearanceAssetId) as AppearanceAssetElement;
                        if (appearanceAssetElem != null)
                        {

                            Autodesk.Revit.Utility.Asset renderingAsset = appearanceAssetElem.GetRenderingAsset();
                            // A rendering asset of Size 0 has no properties to walk, so the
                            // library asset with the same name is read instead. Otherwise the
                            // rendering asset itself is walked.
                            if (renderingAsset != null)
                            {
                                //如果为空则为非物理材质；如果不为空则为物理材质；
                                if (renderingAsset.Size == 0)
                                {
                                    // With no library available, such a material is skipped with
                                    // continue and never added to myMaterialList.
                                    if (appearances == null) { continue; }
                                    foreach (Autodesk.Revit.Utility.Asset asset in appearances)
                                    {

                                        // The library asset is matched on both name and library
                                        // name. Each match is read, but once a file name is set,
                                        // later matches do not change it.
                                        if (asset.Name == renderingAsset.Name && asset.LibraryName == renderingAsset.LibraryName)
                                        {
                                            this.ReadMaterialAsset(asset, mat.Id.ToString(), ref myMaterial.materialFileName);
                                        }
                                    }
                                }
                                else
                                {
                                    this.ReadMaterialAssetProperty(renderingAsset, mat.Id.ToString(), mat.Name, ref myMaterial.materialFileName);
                                }
                            }
                        }
                    }
                    // With choiceColor 0 and an asset colour found, the asset colour replaces
                    // Material.Color. With the tint on, channels are multiplied: 0.8 × 0.5 × 255
                    // gives 102; without the tint, 0.8 × 255 gives 204.
                    if (choiceColor == 0 && routineColor != null)
                    {
                        if (isDyeing)
                        {
                            myMaterial.red = ((int)(routineColor[0] * dyeingColor[0] * 255)).ToString();
                            myMaterial.green = ((int)(routineColor[1] * dyeingColor[1] * 255)).ToString();
                            myMaterial.blue = ((int)(routineColor[2] * dyeingColor[2] * 255)).ToString();
                        }
                        else
                        {
                            myMaterial.red = ((int)(routineColor[0] * 255)).ToString();
                            myMaterial.green = ((int)(routineColor[1] * 255)).ToString();
                            myMaterial.blue = ((int)(routineColor[2] * 255)).ToString();
                        }
                    }
                    myMaterialList.Add(myMaterial);
                }

            }
        }

        /// <summary>
        /// Last base colour read from an asset property. GetMaterial sets it to null before each
        /// material, so null means none was found.
        /// </summary>
        private double[] routineColor = new double[4];
        /// <summary>
        /// Tint colour read from common_Tint_color, reset to white before each material.
        /// </summary>
        private double[] dyeingColor = new double[4];
        /// <summary>
        /// Set from common_Tint_toggle; it decides whether GetMaterial multiplies the base colour
        /// by the tint.
        /// </summary>
        private bool isDyeing = false;
        /// <summary>
        /// True while a connected property is being read, so colours found inside it do not
        /// overwrite routineColor or dyeingColor.
        /// </summary>
        private bool isSubSet = false;
        /// <summary>
        /// Reads each property of an asset in index order through ReadMaterialAssetProperty,
        /// passing the asset's name as the name argument.
        /// </summary>
        public void ReadMaterialAsset(Autodesk.Revit.Utility.Asset asset, string strMaterialId, ref string fileName)
        {
            string strAssetName = asset.Name;

            for (int i = 0; i < asset.Size; i++)
            {
                Autodesk.Revit.Utility.AssetProperty prop = asset[i];
                this.ReadMaterialAssetProperty(prop, strMaterialId, strAssetName, ref fileName);
            }
        }

        /// <summary>
        /// Walks one asset property and everything connected to it. It collects the first bitmap
        /// file name into fileName and, when choiceColor is 0, colour values into the shared colour
        /// fields. Sub-assets recurse through ReadMaterialAsset, and connected properties recurse
        /// here with isSubSet set. Once a file name is known, the walk stops going further down.
        /// </summary>
        public void ReadMaterialAssetProperty(Autodesk.Revit.Utility.AssetProperty prop, string strMaterialId, string strName, ref string fileName)
        {
            if (prop != null)
            {
                switch (prop.Type)
                {
                    case Autodesk.Revit.Utility.AssetPropertyType.APT_String:
                        Autodesk.Revit.Utility.AssetPropertyString propString = prop as Autodesk.Revit.Utility.AssetPropertyString;
                        if (propString != null)
                        {
                            //贴图存放路径
                            if ("unifiedbitmap_Bitmap" == propString.Name)
                            {
                                // A file name is taken only while none is set and only when
                                // choiceColor is 0. With any other choiceColor, materials carry no
                                // texture file.
                                if (fileName == "" && choiceColor == 0)
                                {
                                    if (propString.Value != "")
                                    {                                  
                                        // The stored path is cut down to a bare file name. After a
                                        // bar, the last piece is kept; otherwise, after
                                        // backslashes, the last piece is kept; then any remaining
                                        // slash or bar pieces are stripped too. a/b/c.jpg|d/e.jpg
                                        // gives e.jpg, and 1\Mats\brick.png gives brick.png.
                                        if (propString.Value.Contains("|"))
                                        {
                                            string[] files = propString.Value.Split('|');
                                            if (files.Length > 0)
                                            {
                                                string[] fileNames = files[files.Length - 1].Split('/');
                                                if (fileNames.Length > 0)
                                                {
                                                    fileName = fileNames[fileNames.Length - 1];
                                                }
                                            }

                                        }
                                        else if (propString.Value.Contains("\\"))
                                        {
                                            string[] files = propString.Value.Split('\\');
                                            if (files.Length > 0)
                                            {
                                                string[] fileNames = files[files.Length - 1].Split('/');
                                                if (fileNames.Length > 0)
                                                {
                                                    fileName = fileNames[fileNames.Length - 1];
                                                }
                                            }
                                        }
                                        else
                                        {
                                            fileName = propString.Value;
                                        }
                                        string[] slashParts = fileName.Split('/');
                                        if (slashParts.Length > 0)
                                        {
                                            fileName = slashParts[slashParts.Length - 1];
                                        }
                                        string[] barParts = fileName.Split('|');
                                        if (barParts.Length > 0)
                                        {
                                            fileName = barParts[barParts.Length - 1];
                                        }
                                    }

                                }
                            }
                        }
                        break;
                    case Autodesk.Revit.Utility.AssetPropertyType.APT_Asset:
                        Autodesk.Revit.Utility.Asset propAsset = prop as Autodesk.Revit.Utility.Asset;
                        this.ReadMaterialAsset(propAsset, strMaterialId, ref fileName);
                        break;
                    case Autodesk.Revit.Utility.AssetPropertyType.APT_DoubleArray4d:
                        Autodesk.Revit.Utility.AssetPropertyDoubleArray4d doubles = prop as Autodesk.Revit.Utility.AssetPropertyDoubleArray4d;

                        // Bump maps and self-illumination filter maps are ignored as colour
                        // sources. Of the remaining properties, common_Tint_color sets the tint,
                        // and any other four-value property becomes the base colour, with the last
                        // one read winning.
                        if (doubles.Name != "generic_bump_map" && doubles.Name != "generic_self_illum_filter_map")
                        {
                            if (choiceColor == 0 && !isSubSet)
                            {

                                if (doubles.Name == "common_Tint_color")
                                {
                                    dyeingColor = new double[] { doubles.Value[0], doubles.Value[1], doubles.Value[2], doubles.Value[3] };
                                }
                                else
                                {
                                    routineColor = new double[] { doubles.Value[0], doubles.Value[1], doubles.Value[2], doubles.Value[3] };
                                }
                            }
                        }

                        break;
                    case Autodesk.Revit.Utility.AssetPropertyType.APT_Boolean:
                        Autodesk.Revit.Utility.AssetPropertyBoolean assetPropertyBoolean = prop as Autodesk.Revit.Utility.AssetPropertyBoolean;
                        if (assetPropertyBoolean.Name == "common_Tint_toggle")
                        {
                            isDyeing = assetPropertyBoolean.Value;
                        }
                        break;


                }

                // Once a file name is known, no connected properties are visited.
                if (fileName != "")
                    return;
                if (prop.NumberOfConnectedProperties == 0)
                    return;
                var arrayConnected = prop.GetAllConnectedProperties();

                foreach (Autodesk.Revit.Utility.AssetProperty connectedProp in arrayConnected)
                {
                    // isSubSet is raised only around each connected property, so colours found
                    // inside it are ignored, and lowered again afterwards.
                    isSubSet = true;
                    this.ReadMaterialAssetProperty(connectedProp, strMaterialId, strName, ref fileName);
                    isSubSet = false;
                }
            }
        }
        #endregion
        #region 载入族
        /// <summary>
        /// Builds a MaterialInfo from the element's id, name and parameters through
        /// AddMaterialMemberInfo; a null element is ignored.
        /// </summary>
        public void LoadMaterial(Element el)
        {
            if (el != null)
            {
                bool isTrue = false;
                int materialId = el.Id.IntegerValue;
                if (!isTrue)
                {
                    MaterialInfo materialInfo = new MaterialInfo();
                    materialInfo.id = materialId;
                    materialInfo.materialName = el.Name;
                    materialInfo.materialInfo = AddMaterialMemberInfo(el.Parameters);
                }
            }
        }

        /// <summary>
        /// 构造族参数
        /// </summary>
        /// <param name="_paramSet"></param>
        /// <returns></returns>
        public List<InfoClass> AddMaterialMemberInfo(ParameterSet _paramSet)
        {
            // Same grouping as AddMemberInfo, with three differences: parameters that hold element
            // ids are left out, no material id or names are reported, and the unknown-value marker
            // is not cleared, so it is listed as a value.
            string paramValue = string.Empty;
            string paraAttr = string.Empty;
            string groupClass = string.Empty;

            List<InfoClass> memberInfoList = new List<InfoClass>();

            foreach (Parameter _para in _paramSet)
            {
                if (_para == null)
                {
                    continue;
                }

                if (_para.Definition == null)
                    continue;
                groupClass = LabelUtils.GetLabelFor(_para.Definition.ParameterGroup);

                paraAttr = _para.Definition.Name;
                switch (_para.StorageType)
                {
                    case StorageType.Double:
                        paramValue = _para.AsValueString();
                        break;
                    case StorageType.ElementId:
                        paramValue = _para.AsValueString();
                        break;
                    case StorageType.Integer:
                        paramValue = _para.AsValueString();
                        break;
                    case StorageType.String:
                        paramValue = _para.AsString();
                        break;
                    case StorageType.None:
                        paramValue = _para.AsValueString();
                        break;
                    default:
                        paramValue = "<未知值>";
                        break;
                }

                //判断参数是否有值
                if (paramValue == null || paramValue == "null") paramValue = "";

                if (_para.StorageType != StorageType.ElementId)
                {

                    if (paramValue != "")
                    {
                        bool isListed = false;
                        InfoKV infoKV = new InfoKV();
                        infoKV.key = paraAttr.Trim();
                        infoKV.value = paramValue.Trim();


                        if (memberInfoList.Count > 0)
                        {
                            #region 创建已有组信息
                            foreach (InfoClass memberInfo in memberInfoList)
                            {
                                if (groupClass == memberInfo.value)
                                {
                                    foreach (var listed in memberInfo.info)
                                    {
                                        if (listed.key == infoKV.key && listed.value == infoKV.value)
                                        {
                                            isListed = true;
                                            break;
                                        }
                                    }
                                    if (!isListed)
                                    {
                                        memberInfo.info.Add(infoKV);
                                        isListed = true;
                                    }
                                    break;
                                }
                            }
                            #endregion
                        }
                        if (!isListed)
                        {
                            #region 创造组信息
                            InfoClass memberItemInfo = new InfoClass();
                            memberItemInfo.value = groupClass;
                            memberItemInfo.info = new List<InfoKV>();
                            memberItemInfo.info.Add(infoKV);
                            memberInfoList.Add(memberItemInfo);
                            #endregion
                        }
                    }
                }
            }
            return memberInfoList;
        }
        /// <summary>
        /// Reads a family type's parameters through AddSymbolMemberInfo and appends its groups to
        /// the caller's memberInfo list as extra entries, so a group label already there appears
        /// twice. The type's material id is used only when the caller's materialId is 0. Returns
        /// the value of 部件代码, or an empty string for a null element.
        /// </summary>
        public string LoadFamilySymbol(Element el, ref int materialId, List<InfoClass> memberInfo)
        {
            string uniteCode = "";
            if (el != null)
            {
                bool isTrue = false;
                int symbolId = el.Id.IntegerValue;
                if (!isTrue)
                {
                    FamilySymbolInfo familySymbolInfo = new FamilySymbolInfo();
                    familySymbolInfo.id = symbolId;
                    familySymbolInfo.materialId = 0;
                    familySymbolInfo.familySymbolName = el.Name;
                    familySymbolInfo.familySymbolInfo = AddSymbolMemberInfo(el.Parameters, ref familySymbolInfo.materialId, ref uniteCode);
                    memberInfo.AddRange(familySymbolInfo.familySymbolInfo); //整合类型参数和实例参数
                    if (materialId == 0)
                    {
                        materialId = familySymbolInfo.materialId;
                    }
                }
            }
            return uniteCode;
        }

        /// <summary>
        /// Type-parameter version of the grouping. It records a material id from id parameters that
        /// refer to 材质 elements, without the 类型 ID exclusion, reports 部件代码 through _uniteCode, and
        /// leaves id parameters out of the list.
        /// </summary>
        public List<InfoClass> AddSymbolMemberInfo(ParameterSet _paramSet, ref int _materialId, ref string _uniteCode)
        {

            string paramValue = string.Empty;
            string paraAttr = string.Empty;
            string groupClass = string.Empty;
            List<InfoClass> memberInfoList = new List<InfoClass>();




            foreach (Parameter _para in _paramSet)
            {
                if (_para == null)
                {
                    continue;
                }

                if (_para.Definition == null)
                    continue;
                groupClass = LabelUtils.GetLabelFor(_para.Definition.ParameterGroup);

                paraAttr = _para.Definition.Name;
                switch (_para.StorageType)
                {
                    case StorageType.Double:
                        paramValue = _para.AsValueString();
                        break;
                    case StorageType.ElementId:
                        paramValue = _para.AsValueString();
                        // A new ElementId is built from the integer value before the lookup in
                        // _doc.
                        ElementId elementId = new ElementId(_para.AsElementId().IntegerValue);
                        Element element = _doc.GetElement(elementId);
                        if (element != null && element.Category != null && element.Category.Name == "材质")
                        {
                            if (element.Id.IntegerValue > 0)
                            {
                                _materialId = element.Id.IntegerValue;
                            }
                        }
                        element = null;              
                        elementId = null;
                        break;
                    case StorageType.Integer:
                        paramValue = _para.AsValueString();
                        break;
                    case StorageType.String:
                        paramValue = _para.AsString();
                        break;
                    case StorageType.None:
                        paramValue = _para.AsValueString();
                        break;
                    default:
                        paramValue = "<未知值>";
                        break;
                }

                //判断参数是否有值
                if (paramValue == null || paramValue == "null" || paramValue == "<未知值>") paramValue = "";
                if ("部件代码" == paraAttr)
                {
                    _uniteCode = paramValue;
                }
                if (_para.StorageType != StorageType.ElementId)
                {
                    if (paramValue != "")
                    {
                        bool isListed = false;
                        InfoKV infoKV = new InfoKV();
                        infoKV.key = paraAttr.Trim();
                        infoKV.value = paramValue.Trim();
                        if (memberInfoList.Count > 0)
                        {
                            foreach (InfoClass memberInfo in memberInfoList)
                            {
                                if (groupClass == memberInfo.value)
                                {
                                    foreach (var listed in memberInfo.info)
                                    {
                                        if (listed.key == infoKV.key && listed.value == infoKV.value)
                                        {
                                            isListed = true;
                                            break;
                                        }
                                    }
                                    if (!isListed)
                                    {
                                        memberInfo.info.Add(infoKV);
                                        isListed = true;
                                    }
                                    break;
                                }
                            }
                        }
                        if (!isListed)
                        {
                            InfoClass memberItemInfo = new InfoClass();
                            memberItemInfo.value = groupClass;
                            memberItemInfo.info = new List<InfoKV>();
                            memberItemInfo.info.Add(infoKV);
                            memberInfoList.Add(memberItemInfo);
                        }
                    }
                }
            }
            return memberInfoList;
        }
        #endregion
        #region 画线
        /// <summary>
        /// Draws a model line from p1 to p2 on a sketch plane that contains both points, using
        /// FamilyCreate in family documents and Create otherwise. Because the command uses manual
        /// transactions, a transaction must be open when this runs.
        /// </summary>
        private void CreateModelLine(Document doc, XYZ p1, XYZ p2)
        {

            // The Line and SketchPlane wrappers are disposed when the using blocks end; the model
            // curve created from them stays in the document.
            using (Line line = Line.CreateBound(p1, p2))
            {
                using (SketchPlane plane = SketchPlane.Create(doc, ToPlane(p1, p2)))
                {
                    if (doc.IsFamilyDocument)
                    {
                        doc.FamilyCreate.NewModelCurve(line, plane);
                    }
                    else
                    {
                        doc.Create.NewModelCurve(line, plane);
                    }
                }
            }

        }


        /// <summary>
        /// Returns a plane through point whose normal is perpendicular to the direction towards
        /// other, so the segment lies in the plane. The normal is that direction crossed with the X
        /// axis. From (0,0,0) to (0,5,0), (0,5,0) × X = (0,0,-5), which gives the normal (0,0,-1).
        /// </summary>
        private Autodesk.Revit.DB.Plane ToPlane(XYZ point, XYZ other)
        {
            var xAxis = other - point;

            var angle = xAxis.AngleTo(XYZ.BasisX);

            var yAxis = xAxis.CrossProduct(XYZ.BasisX).Normalize();


            // AngleTo is 0 when the direction points along +X, and its cross product with X would
            // then be zero, so Y is used instead. For (3,0,0) this gives (0,0,3), normalised to
            // (0,0,1).
            if (Math.Abs(angle - 0) < 0.0001)
            {
                angle = xAxis.AngleTo(XYZ.BasisY);
                yAxis = xAxis.CrossProduct(XYZ.BasisY).Normalize();
            }

            if (Math.Abs(angle - 0) < 0.0001)
            {
                angle = xAxis.AngleTo(XYZ.BasisZ);

                yAxis = xAxis.CrossProduct(XYZ.BasisZ).Normalize();
            }

            // This Plane constructor takes the normal first and the origin second.
            return new Autodesk.Revit.DB.Plane(yAxis, point);
        }
        #endregion
    }
}
