/*
 * Reads the elements currently selected in the active Revit document and turns each qualifying one
 * into a ModelData keyed by a five-part underscore-separated code, with its parameters packed into
 * a JSON fragment. The codes are then arranged into a tree of NodeData, one level per segment, and
 * both results are stored in the public SceneData. The constructor drives the whole chain:
 * AddModelData, then AddNodeData, which uses CreateTreeNode and the recursive AddTreeNode, with
 * lsTNodeData and _scedt as the shared state. GetTreeViewList is separate: it scans the whole
 * document rather than the selection and returns a flat list sorted by part code.
 */
using MoreLinq;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using IXRONO.Core;

namespace IXRONO.Synch
{
    /// <summary>
    /// 数据创建和同步
    /// </summary>
    public class SynchData
    {
        //节点数据
        List<NodeData> lsTNodeData;
        //场景数据
        public SceneData _scedt;
        //当前
        Document _revitDoc = null;

        /// <summary>
        /// Does all the work on construction: captures the active document, gives the scene an
        /// empty model dictionary and node list so both are non-null even when nothing qualifies,
        /// then runs AddModelData. SynchCommand.CommandData must already hold an application with
        /// an active UI document, since it is dereferenced here.
        /// </summary>
        public SynchData()
        {
            //当前
            _revitDoc = SynchCommand.CommandData.Application.ActiveUIDocument.Document;

            //节点数据
            lsTNodeData = new List<NodeData>();

            //场景数据
            _scedt = new SceneData();
            _scedt._modeldt = new Dictionary<string, ModelData>();
            _scedt._nodeData = new List<NodeData>();

            //创建模型数据
            AddModelData();
        }

        /// <summary>
        /// 创建模型数据
        /// </summary>
        public void AddModelData()
        {
            // Starts at 1 and goes up once for each 标记 or 注释 Para that has no value on a processed
            // element.
            int missingCount = 1;
            // Keyed by the final five-part code, so when two elements produce the same code only
            // the first one seen is kept.
            Dictionary<string, ModelData> modelsByCode = new Dictionary<string, ModelData>();
            List<ElementAttribute> li = new List<ElementAttribute>();
            //选中当前视图可见图元
            Autodesk.Revit.UI.UIDocument uidoc = SynchCommand.CommandData.Application.ActiveUIDocument;
            // Copies the current selection into an ElementSet. Visibility is checked per element
            // further down, so a hidden selected element is skipped there rather than rejected
            // here.
            ElementSet elementSet = new ElementSet();
            foreach (Autodesk.Revit.DB.ElementId id in uidoc.Selection.GetElementIds())
            {
                elementSet.Insert(uidoc.Document.GetElement(id));
            }
            // An empty selection shows a dialog and returns before touching _scedt, so the scene
            // keeps what it already had (empty right after construction).
            if (elementSet.Size == 0)
            {
                Autodesk.Revit.UI.TaskDialog.Show("数据同步", "请至少选择一个元素！");
                return;
            }
            modelsByCode.Clear();

            foreach (Autodesk.Revit.DB.Element elem in elementSet)
            {
                //隐藏的模型，不同步
                if (elem.IsHidden(_revitDoc.ActiveView))
                {
                    continue;
                }
                //模型id
                string id = "";
                //模型唯一id
                string onlyId = "";
                string partscode = "";
                string name = "";
                string YsType = "";
                string YsClassification = "";
                //模型id
                id = elem.Id.ToString().Trim();
                //模型唯一id
                onlyId = elem.UniqueId;
                //构件名称
                name = elem.Name.Trim();
                //构件编号，构件族类型
                Autodesk.Revit.DB.Parameter partsCodeParam = _revitDoc.GetElement(elem.GetTypeId())?.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
                // The code comes from the element's type, not the instance, through the type's
                // built-in Model parameter. A missing type or parameter gives "", which then fails
                // the segment check below.
                partscode = partsCodeParam?.AsString() ?? "";
                //分割,如果不是 说明可能有问题，不添加
                string[] codeParts = partscode.Split('_');
                // Only codes with exactly four segments go on. For example "A_B_C_D" passes, while
                // "A_B_C" or "A_B_C_D_E" is printed to debug output and the element is skipped.
                // Rejoining the four parts gives back the same string.
                if (codeParts.Length == 4)
                {
                    partscode = codeParts[0] + "_" + codeParts[1] + "_" + codeParts[2] + "_" + codeParts[3];
                }
                else
                {
                    System.Diagnostics.Debug.Print("Code : " + partscode);
                    continue;
                }

                ParasFactory factory = new ParasFactory(elem);
                // This Para list is used twice: here to find 标记 and 注释, and later to merge extra
                // attributes into li.
                SortableBindingList<Para> list = factory.CreateParas();


                // If 标记 or 注释 appears more than once, the last non-empty value wins, because an
                // empty one never clears an earlier value.
                foreach (Para item in list)
                {


                    if (item.ParaName == "标记")
                    {

                        if (item.Value != null && item.Value != "")
                        {
                            YsType = item.Value;

                        }
                        else
                        {
                            System.Diagnostics.Debug.Print("标记 Code : " + partscode);
                            missingCount = missingCount + 1;
                        }
                    }

                    if (item.ParaName == "注释")
                    {

                        if (item.Value != null && item.Value != "")
                        {
                            YsClassification = item.Value;

                        }
                        else
                        {
                            System.Diagnostics.Debug.Print("注释 Code : " + partscode);
                            missingCount = missingCount + 1;
                        }
                    }
                }
                // Appends a fifth segment, with 标记 taking priority over 注释. With code "A_B_C_D",
                // 标记 "T1" gives "A_B_C_D_T1". With 标记 empty and 注释 "K", the code becomes
                // "A_B_C_D_K" and YsType also becomes "K". With both empty, the code stays
                // four-part and YsType stays "", so the check below drops the element.
                if (partscode != "" && (YsType != "" || YsClassification != ""))
                {
                    if (YsType != "")
                    {
                        partscode = partscode + "_" + YsType;
                    }
                    else
                    {
                        partscode = partscode + "_" + YsClassification;
                        YsType = YsClassification;
                    }
                }
                // li is reused for every element, so it is cleared here so that each element
                // starts with an empty attribute list.
                li.Clear();
                // All five values must be non-empty. Elements that have neither 标记 nor 注释 stop
                // here.
                if (id != "" && onlyId != "" && partscode != "" && YsType != "" && name != "")
                {
                    ModelData modeldt = new ModelData();
                    ModelParameter parameter = new ModelParameter();


                    // The first pass builds attributes from Revit's own parameters using their
                    // display strings (AsValueString), which can include units.
                    foreach (Autodesk.Revit.DB.Parameter elemParam in elem.Parameters)
                    {
                       
                        // For area and volume only the text before the first space is kept, which
                        // drops a unit suffix; for example "12.5 m²" becomes "12.5".
                        if (elemParam.Definition.Name == "面积")
                        {
                            ElementAttribute param = new ElementAttribute();
                            param.AttributeName = elemParam.Definition.Name.Trim();
                            param.AttributeValue = elemParam.AsValueString().Split(' ')[0];
                            li.Add(param);
                        }
                        else if (elemParam.Definition.Name == "体积")
                        {
                            ElementAttribute param = new ElementAttribute();
                            param.AttributeName = elemParam.Definition.Name.Trim();
                            param.AttributeValue = elemParam.AsValueString().Split(' ')[0];
                            li.Add(param);
                        }
                        else
                        {
                            // 长度 is excluded in both passes, so length never reaches the output.
                            if (elemParam.Definition.Name == "长度")
                            {
                                continue;
                            }
                            // An empty or missing level display string is stored as "未知" instead
                            // of being left blank.
                            if (elemParam.Definition.Name == "标高")
                            {
                                if (elemParam.AsValueString() != null && elemParam.AsValueString().Trim() != "")
                                {
                                    ElementAttribute param = new ElementAttribute();
                                    param.AttributeName = elemParam.Definition.Name.Trim();
                                    param.AttributeValue = elemParam.AsValueString().Trim();
                                    li.Add(param);
                                }
                                else
                                {
                                    ElementAttribute param = new ElementAttribute();
                                    param.AttributeName = elemParam.Definition.Name.Trim();
                                    param.AttributeValue = "未知";
                                    li.Add(param);
                                }
                            }
                            else
                            {
                                // Every other parameter keeps its raw display string, which may be
                                // null or empty. The second pass may later fill in such empty
                                // values.
                                ElementAttribute param = new ElementAttribute();
                                param.AttributeName = elemParam.Definition.Name.Trim();
                                param.AttributeValue = elemParam.AsValueString();
                                li.Add(param);
                            }

                        }
                    }
                    // DistinctBy collapses entries only when both name and value match, so two
                    // entries with the same name but different values both survive. MoreLinq's
                    // DistinctBy keeps the first occurrence in the sorted order.
                    IEnumerable<ElementAttribute> qs = li.OrderBy(c => c.AttributeName);
                    qs = qs.DistinctBy(u => u.AttributeName + "|" + u.AttributeValue);

                    li = qs.ToList();

                    // The second pass merges the factory's Para list into li. Area, volume and
                    // length are skipped so that the unit-stripped Revit values stay.
                    foreach (Para paramAttr in list)
                    {
                        if (paramAttr.ParaName == "面积")
                        {
                            continue;
                        }
                        if (paramAttr.ParaName == "体积")
                        {
                            continue;
                        }
                        if (paramAttr.ParaName == "长度")
                        {
                            continue;
                        }
                        // 部件编号 has its own rule. A non-empty value replaces an existing entry of
                        // that name but is not added when none exists. An empty value removes the
                        // existing entry and puts a 部件代码 entry holding the final code in its
                        // place.
                        if (paramAttr.ParaName == "部件编号")
                        {
                           
                            if (paramAttr.Value != null && paramAttr.Value != "")
                            {
                                ElementAttribute ysab = new ElementAttribute();
                                ysab.AttributeName = paramAttr.ParaName;
                                ysab.AttributeValue = paramAttr.Value;
                                var existing = li.FirstOrDefault(c => c.AttributeName == ysab.AttributeName);

                                if (existing != null)
                                {
                                    if (ysab.AttributeValue != null && ysab.AttributeValue != "")
                                    {
                                        foreach (ElementAttribute ep in li)
                                        {

                                            if (ep.AttributeName == ysab.AttributeName)
                                            {

                                                // The break right after Remove/Add ends the foreach
                                                // before it moves on, because continuing to
                                                // enumerate a List<T> after changing it throws
                                                // InvalidOperationException. The replacement goes to
                                                // the end of li, and the final sort puts it back in
                                                // order.
                                                li.Remove(ep);
                                                li.Add(ysab);
                                                break;
                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {

                                foreach (ElementAttribute ep in li)
                                {
                                    if (ep.AttributeName == paramAttr.ParaName)
                                    {
                                        li.Remove(ep);

                                        ElementAttribute param = new ElementAttribute();
                                        param.AttributeName = "部件代码";
                                        param.AttributeValue = partscode;
                                        li.Add(param);

                                        break;

                                    }
                                }
                            }
                        }
                        else
                        {

                            ElementAttribute ysab = new ElementAttribute();
                            ysab.AttributeName = paramAttr.ParaName;
                            ysab.AttributeValue = paramAttr.Value;
                            // FirstOrDefault returns only the first entry with this name, so when
                            // li holds several values for one name, only that first entry is
                            // compared.
                            var existing = li.FirstOrDefault(c => c.AttributeName == ysab.AttributeName);

                            // For all other Paras an existing non-empty value always wins. The
                            // Para's value replaces an existing entry only when that entry is null
                            // or empty and the new value is itself non-empty. A name not yet in li
                            // is appended whatever its value.
                            if (existing != null)
                            {
                                if (ysab.AttributeName == existing.AttributeName)
                                {
                                    if (ysab.AttributeValue == existing.AttributeValue)
                                    {
                                        continue;
                                    }
                                    else if (existing.AttributeValue != null && existing.AttributeValue != "")
                                    {
                                        continue;
                                    }
                                    else if (ysab.AttributeValue != null && ysab.AttributeValue != "")
                                    {
                                        foreach (ElementAttribute ep in li)
                                        {

                                            if (ep.AttributeName == ysab.AttributeName)
                                            {

                                                li.Remove(ep);
                                                li.Add(ysab);
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }

                                }


                            }
                            else
                            {
                                li.Add(ysab);

                            }
                        }
                    }


                    // The merged list is sorted and de-duplicated again, so entries appended or
                    // replaced above end up in name order.
                    IEnumerable<ElementAttribute> qsout = li.OrderBy(c => c.AttributeName);
                    qsout = qsout.DistinctBy(u => u.AttributeName + "|" + u.AttributeValue);
                    li = qsout.ToList();
                    // Builds a single JSON member by hand, not a whole object. Two attributes give
                    // "基础信息":{"n1":"v1","n2":"v2"}, which is not a complete JSON document on its
                    // own. JsonConvert.ToString quotes and escapes each name and value. When li is
                    // empty, param_web stays "" and parameter.data is left unset.
                    string param_web = "";
                    if (li.Count > 0)
                    {
                        param_web += "\"基础信息\":{";

                        int num_params_web = 0;
                        foreach (ElementAttribute paramWeb in li)
                        {
                            // The counter only decides whether a comma goes before the pair, so
                            // the first pair has none.
                            if (num_params_web > 0)
                            {
                                param_web += "," + JsonConvert.ToString(paramWeb.AttributeName) + ":" + JsonConvert.ToString(paramWeb.AttributeValue);
                            }
                            else
                            {
                                param_web += JsonConvert.ToString(paramWeb.AttributeName) + ":" + JsonConvert.ToString(paramWeb.AttributeValue);
                            }
                            num_params_web += 1;

                        }
                        param_web += "}";
                    }
                    if (param_web != null && param_web != "")
                    {
                        parameter.data = param_web;

                    }
                    if (parameter != null)
                    {
                        modeldt.Id = id;
                        modeldt.UniqueId = onlyId;
                        modeldt.Code = partscode;
                        modeldt.Name = name;
                        modeldt.Param = parameter;
                        if (modeldt != null)
                        {
                            // Because the key is the five-part code, elements sharing a type code
                            // and a mark collapse into one model. The later element is printed to
                            // debug output and skipped.
                            if (!modelsByCode.ContainsKey(partscode))
                            {
                                modelsByCode.Add(partscode, modeldt);
                            }
                            else
                            {
                                System.Diagnostics.Debug.Print("ContainsKey : " + partscode);
                                continue;
                            }
                        }
                    }

                }

            }
            // Only a non-empty result replaces the scene's models and rebuilds the tree. Otherwise
            // both keep their earlier contents.
            if (modelsByCode.Count > 0)
            {
                _scedt._modeldt = modelsByCode;
                AddNodeData();
            }
        }


        /// <summary>
        /// Turns the model codes into a tree with up to five levels, one per underscore segment. It
        /// resets lsTNodeData and seeds it with a root named after the first segment of the first
        /// code in the dictionary's enumeration order.
        /// </summary>
        public void AddNodeData()
        {

            Dictionary<string, ModelData> modelsByCode = _scedt._modeldt;

            List<string> listCode = new List<string>();
            foreach (ModelData md in modelsByCode.Values)
            {
                listCode.Add(md.Code);
            }

            if (listCode.Count > 0)
            {
                lsTNodeData.Clear();
                //创建节点
                string[] codeParts = listCode[0].Split('_');
                NodeData nd = new NodeData();
                nd.CodeId = codeParts[0];
                nd.Name = codeParts[0];
                nd.lsNode = new List<NodeData>();
                lsTNodeData.Add(nd);

                // The tree is built only when that first code has exactly five segments; otherwise
                // lsTNodeData keeps just the seed root. Codes from AddModelData have five segments
                // unless the appended mark or comment itself contains an underscore.
                if (codeParts.Length == 5)
                {
                    List<CodeSegments> splitCodes = CreateTreeNode(listCode);
                    //循环
                    foreach (CodeSegments nsi in splitCodes)
                    {
                        // Depth 5 is passed for every code, so each path is completed down to a
                        // leaf at level five.
                        AddTreeNode(nsi.N1, nsi.N2, nsi.N3, nsi.N4, nsi.N5, 5);

                    }

                }

            }

            // lsTNodeData is cleared only when there are codes, so with none, whatever it held
            // from an earlier call is what gets published.
            if (lsTNodeData.Count > 0)
            {
                _scedt._nodeData = lsTNodeData;
            }
        }


        /// <summary>
        /// 创建树节点数据
        /// </summary>
        List<CodeSegments> CreateTreeNode(List<string> li)
        {
            string[] codeParts;
            List<CodeSegments> splitCodes = new List<CodeSegments>();
            foreach (string strCode in li)
            {
                codeParts = strCode.Split('_');
                CodeSegments segments = new CodeSegments();
                // Segments that are missing leave the matching N fields at their default, and
                // segments beyond the fifth are ignored; for example "A_B_C" sets only N1 to N3.
                if (codeParts.Length > 0)
                    segments.N1 = codeParts[0];
                if (codeParts.Length > 1)
                    segments.N2 = codeParts[1];
                if (codeParts.Length > 2)
                    segments.N3 = codeParts[2];
                if (codeParts.Length > 3)
                    segments.N4 = codeParts[3];
                if (codeParts.Length > 4)
                    segments.N5 = codeParts[4];
                splitCodes.Add(segments);
            }
            return splitCodes;
        }

        /// <summary>
        /// Inserts one code path into lsTNodeData, adding one missing node per call and recursing
        /// until the path is complete. i limits how deep the walk goes, flag records whether this
        /// call added a node, and setting i to 0 ends the recursion.
        /// </summary>
        private void AddTreeNode(string n1, string n2, string n3, string n4, string n5, int i)
        {
            // Trace for "A_B_C_D_E" when only root A exists. Call 1 finds A, finds no B under it,
            // and adds B. Call 2 walks A→B and adds C. Call 3 adds D. Call 4 walks down to D, adds
            // the leaf, and sets i to 0.
            bool flag = false;
            foreach (NodeData nd in lsTNodeData)
            {
                // Only the first root with a matching CodeId is followed; the break at the end of
                // this branch stops the search.
                if (nd.CodeId == n1)
                {
                    if (!flag && i > 1)
                    {
                        //循环
                        foreach (NodeData nd1 in nd.lsNode)
                        {
                            if (nd1.CodeId == n2)
                            {
                                if (!flag && i > 2)
                                {
                                    foreach (NodeData nd2 in nd1.lsNode)
                                    {
                                        if (nd2.CodeId == n3)
                                        {
                                            if (!flag && i > 3)
                                            {
                                                foreach (NodeData nd3 in nd2.lsNode)
                                                {
                                                    if (nd3.CodeId == n4)
                                                    {
                                                        if (!flag && i > 4)
                                                        {
                                                            foreach (NodeData nd4 in nd3.lsNode)
                                                            {
                                                                if (nd4.CodeId == n5)
                                                                {
                                                                    //存在就跳出
                                                                    i = 0;
                                                                    break;
                                                                }
                                                            }
                                                            if (!flag)
                                                            {
                                                                // Leaves differ from inner nodes. CodeId holds the
                                                                // full five-part code, which is also the ModelData
                                                                // key, while Name is the last segment and IsModel is
                                                                // set.
                                                                NodeData nodeData = new NodeData();
                                                                nodeData.CodeId = n1 + "_" + n2 + "_" + n3 + "_" + n4 + "_" + n5;
                                                                nodeData.Name = n5;
                                                                nodeData.IsModel = true;
                                                                nodeData.lsNode = new List<NodeData>();
                                                                nd3.lsNode.Add(nodeData);
                                                                i = 0;
                                                                flag = true;

                                                            }
                                                            // Each add is followed by a break out of the loop
                                                            // that found the parent, so no list is enumerated
                                                            // after it has changed and no further siblings are
                                                            // checked.
                                                            break;
                                                        }

                                                    }

                                                }
                                                if (!flag)
                                                {
                                                    // Inner nodes use the bare segment as both CodeId
                                                    // and Name, so each level compares only that
                                                    // segment. The same segment under different parents
                                                    // gives separate nodes.
                                                    NodeData nodeData = new NodeData();
                                                    nodeData.CodeId = n4;
                                                    nodeData.Name = n4;
                                                    nodeData.lsNode = new List<NodeData>();
                                                    nd2.lsNode.Add(nodeData);
                                                    flag = true;

                                                }
                                                break;
                                            }

                                        }

                                    }

                                    if (!flag)
                                    {
                                        NodeData nodeData = new NodeData();
                                        nodeData.CodeId = n3;
                                        nodeData.Name = n3;
                                        nodeData.lsNode = new List<NodeData>();
                                        nd1.lsNode.Add(nodeData);
                                        flag = true;
                                    }
                                    break;
                                }

                            }

                        }
                        if (!flag)
                        {
                            NodeData nodeData = new NodeData();
                            nodeData.CodeId = n2;
                            nodeData.Name = n2;
                            nodeData.lsNode = new List<NodeData>();
                            nd.lsNode.Add(nodeData);
                            flag = true;
                        }

                        break;
                    }
                }
            }
            // When no root matches n1, nothing was added inside the loop, so a new root is
            // appended and the recursion continues below it. This makes a code with a new first
            // segment take five calls.
            if (!flag)
            {
                NodeData nodeData = new NodeData();
                nodeData.CodeId = n1;
                nodeData.Name = n1;
                nodeData.lsNode = new List<NodeData>();
                lsTNodeData.Add(nodeData);
                flag = true;
            }
            // The method recurses only after it has added a node and before the leaf is in place,
            // so it makes at most five calls per code.
            if (flag && i > 0)
            {
                AddTreeNode(n1, n2, n3, n4, n5, i);
            }
        }

        /// <summary>
        /// 列表
        /// </summary>
        private List<TreeViewData> GetTreeViewList()
        {
            // Scans the whole document, not the selection, for family instances and host objects
            // such as walls and floors. Hidden elements are not filtered out here.
            FilteredElementCollector collector = new FilteredElementCollector(_revitDoc);
            ElementClassFilter filter1 = new ElementClassFilter(typeof(FamilyInstance));
            ElementClassFilter filter2 = new ElementClassFilter(typeof(HostObject));
            LogicalOrFilter lof = new LogicalOrFilter(filter1, filter2);
            collector.WherePasses(lof);
            List<TreeViewData> li = new List<TreeViewData>();
            foreach (Autodesk.Revit.DB.Element e in collector)
            {
                // The id is parsed from the ElementId's string and used below to fetch the same
                // element again.
                int id = System.Convert.ToInt32(e.Id.ToString());
                TreeViewData tvd = new TreeViewData();
                string ClanId = "";
                string ClanName = "";
                string TheonlyId = "";
                string YsLbId = "";
                string YsClassification = "";
                string YsType = "";
                string partscode = "";
                string PartsCodeByType = "";
                //模型id
                ClanId = e.Id.ToString().Trim();
                //模型唯一id
                TheonlyId = e.UniqueId;
                //构件分类名称
                ClanName = e.Category.Name.Trim();
                //构件类型id
                YsLbId = e.GetTypeId().ToString().Trim();
                //构件名称
                YsType = e.Name.Trim();
                //构件编号，构件族类型
                Autodesk.Revit.DB.Parameter partsCodeParam = _revitDoc.GetElement(e.GetTypeId())?.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
                partscode = partsCodeParam?.AsString() ?? "";
                //分割,如果不是 说明可能有问题，不添加
                string[] codeParts = partscode.Split('_');
                //3个 为自创// SD_020101_S20_0001       5个为 标准 4D_31_08_01_001
                if (codeParts.Length == 3)
                {
                    // Codes are normalised to four segments. "X_Y_Z" becomes "SD_X_Y_Z" and
                    // "P_Q_R_S_T" becomes "Q_R_S_T"; any other segment count passes through
                    // unchanged.
                    partscode = "SD_" + partscode;
                }

                if (codeParts.Length == 5)
                {
                    partscode = codeParts[1] + "_" + codeParts[2] + "_" + codeParts[3] + "_" + codeParts[4];
                }

                Autodesk.Revit.DB.Element ele = _revitDoc.GetElement(new ElementId(id));
                ParasFactory factory = new ParasFactory(ele);
                SortableBindingList<Para> list = factory.CreateParas();

                // The family name comes from the first parameter named 族, through its display
                // string. Without one, YsClassification stays "" and the element is dropped at the
                // check below.
                foreach (Autodesk.Revit.DB.Parameter elemParam in ele.Parameters)
                {
                    //判断是否是族
                    if (elemParam.Definition.Name.Trim() == "族")
                    {
                        YsClassification = elemParam.AsValueString().Trim();
                        break;
                    }
                }

                // The mark is appended at most once. The first Para named 标记 sets PartsCodeByType
                // (an empty value becomes "未知"), and the check after it appends and breaks. If
                // partscode is empty, nothing is appended and the loop keeps running.
                foreach (Para paramAttr in list)
                {
                    if (paramAttr.ParaName == "标记")
                    {

                        if (paramAttr.Value != null && paramAttr.Value != "")
                        {
                            PartsCodeByType = paramAttr.Value;

                        }
                        else
                        {
                            PartsCodeByType = "未知";
                        }
                    }
                    if (partscode != "" && PartsCodeByType != "")
                    {
                        partscode = partscode + "_" + PartsCodeByType;
                        break;
                    }
                }

                // Every field except YsLbId must be non-empty, so elements that lack a type code
                // or a 标记 Para are left out of the list.
                if (ClanId != "" && ClanName != "" && TheonlyId != "" && YsClassification != "" && YsType != "" && partscode != "" && PartsCodeByType != "")
                {
                    tvd.ClanId = ClanId;
                    tvd.ClanName = ClanName;
                    tvd.TheonlyId = TheonlyId;
                    tvd.YsLbId = YsLbId;
                    tvd.YsClassification = YsClassification;
                    tvd.YsType = YsType;
                    tvd.Partscode = partscode;
                    li.Add(tvd);
                }
            }
            return li.OrderBy(c => c.Partscode).ToList();
        }
    }
}
