/*
 * Exports the building elements a user picks in Revit as one OBJ file per element and uploads
 * them, zipped, to the project server. Execute drives the whole run. The level dialog first sets
 * the triangulation index and GetMaterial fills myMaterialList. Each picked element's faces are
 * then triangulated, and AddMemberInfo groups its parameters and decides from its classification
 * code whether it is kept. For each kept element, GetDefault picks a colour and adds a glTF
 * material to gltfMaterials. The upload records and gltfMaterials are written as JSON beside the OBJ files
 * and the folder is zipped. The zip is hashed, registered with the server and sent in chunks
 * through the recursive Upload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using System.IO;
using System.Web.Script.Serialization;
using IXRONO.Core;
using IXRONO.Export;
using IXRONO.Utility;
using Autodesk.Revit.Utility;
using System.Threading;
using Point = System.Drawing.Point;
using Arctron.Gltf;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Management;

namespace IXRONO.Synch 
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SynchCommand : IExternalCommand
    {
        /// <summary>
        /// Index into detailLevels that picks the triangulation detail; the default 5 selects 0.35.
        /// ExportLevel is given this instance, so the dialog can change it. MeshUpAction and
        /// MeshDownAction read detailLevels at level plus or minus count, so it must stay within the
        /// array's 16 entries.
        /// </summary>
        public  uint level = 5;
        /// <summary>
        /// Read right after the level dialog closes; when true, Execute returns before touching
        /// files or the selection.
        /// </summary>
        public bool isCloseLevelForm = false;
        /// <summary>
        /// Levels of detail passed to Face.Triangulate, which takes a value from 0 (coarsest) to 1
        /// (finest). The entries rise steadily, so a higher index gives a denser mesh.
        /// </summary>
        public float[] detailLevels = new float[] { 0.05F, 0.1F,0.15F, 0.2F, 0.28F, 0.35F, 0.4f,0.45F, 0.53F, 0.6F, 0.65F, 0.7F, 0.78F, 0.85F, 0.9F, 1.0F };

        /// <summary>
        /// Filled once per run by GetMaterial and searched by GetDefault by material element id,
        /// which is stored as a string.
        /// </summary>
        private List<MyMaterial> myMaterialList = new List<MyMaterial>();
        /// <summary>
        /// Keyed by each upload's fileId and serialized as mtMaterial.json. Dictionary.Add would
        /// throw on a repeated key; each key here is a freshly generated GUID.
        /// </summary>
        Dictionary<string, Arctron.Gltf.Material> gltfMaterials = new Dictionary<string, Arctron.Gltf.Material>();

        private static ExternalCommandData m_commandData;
        public static ExternalCommandData CommandData
        {
            get { return SynchCommand.m_commandData; }
            set { SynchCommand.m_commandData = value; }
        }
        /// <summary>
        /// True means a fresh export is built: the old folder is wiped and the elements are
        /// re-exported. It is set false as soon as export starts and set true only after the server
        /// accepts the zip. While it is false the export block is skipped, and the existing zip at
        /// totalPath.zip is hashed and uploaded again.
        /// </summary>
        private bool isSuccess = true;
        /// <summary>
        /// Offset from level that MeshUpAction and MeshDownAction add or subtract when a
        /// triangulation returns null. Both methods increment it on each failure; it is reset to 1
        /// before each of them starts on a face.
        /// </summary>
        private int count = 1;
        /// <summary>
        /// Number of whole chunks in the zip, set by integer division before upload. Upload uses it
        /// as the denominator of its progress percentage.
        /// </summary>
        int chunkCount = 0;
        /// <summary>
        /// Incremented on every Upload call, so it counts the chunks sent in this command instance.
        /// </summary>
        int chunksSent = 0;
        /// <summary>
        /// Chunk size of 1 MiB (2^20 bytes), used both to size read buffers and as the fileStep
        /// sent to the server.
        /// </summary>
        private const long fileChunkSize = 1048576;
        /// <summary>
        /// Every path returns Succeeded; failures are reported only through message boxes. The
        /// order is fixed: material lookup must finish before geometry export, because GetDefault
        /// reads myMaterialList. The JSON files must exist before zipping, and the zip must exist
        /// before hashing and upload.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            // Maximum of 100 units. The parsing phase fills the first 40, and upload progress
            // covers 80 to 100.
            Progress p= new Progress(100);

            try
            {
                Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
                UIDocument uidoc = commandData.Application.ActiveUIDocument;
                // With no active document there is nothing to pick from, so the command ends
                // quietly.
                if (uidoc == null)
                {
                    TaskDialog.Show("同步模型", "无载入文档。");
                    return Result.Succeeded;
                }
                Document doc = uidoc.Document;
                ExportLevel export = new ExportLevel(this);
                // Modal dialog; ExportLevel receives this instance so it can set level and
                // isCloseLevelForm before the flags below are read.
                export.ShowDialog();
                if (isCloseLevelForm == true) {
                    return Result.Succeeded;
                }

                // The name taken from the document names both the export subfolder and the zip
                // file built beside it.
                string fileName = ExportOBJUtil.GetFileName(doc);

                // Revit同步的存储路径
                string filePath = (Path.DirectorySeparatorChar == '\\' ? "C:" : "") + @"\Revit同步";

                //判断存储目录是否存在，如果是上传成功的则直接删除掉
                if (Directory.Exists(filePath) && isSuccess == true)
                {
                    // Recursively removes the whole sync folder, including any earlier zip. This
                    // happens only when the previous run ended in a successful upload.
                    System.IO.DirectoryInfo di = new DirectoryInfo(filePath);
                    di.Delete(true);
                }
                // OBJ files and the two JSON files are later written into filePath\fileName, so
                // that folder must exist before the first FileStream below opens.
                ExportOBJUtil.CreateFolder(filePath, fileName);

                //模型导出目录
                string objPath ="";
                List<ElementId> unmatchedIds = new List<ElementId>();
                string info = "";
                int processedCount = 0;

                List<string> keyList = new List<string>();

                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();

                // The export folder; the zip is created next to it at totalPath + ".zip", outside
                // the folder being zipped.
                string totalPath = string.Format(@"{0}\{1}", filePath, fileName);

                foreach (string item in GlobalObject.codeMap.Keys)
                {
                    keyList.Add(item);
                }
                if (isSuccess == true) {
                    // Cleared before any work so that an exception or failed upload leaves the
                    // flag false, making the next run reuse the zip instead of re-exporting.
                    isSuccess = false;
                    List<Upload> uploadList = new List<Upload>();

                    //读取material
                    GetMaterial(commandData, doc);

                    //读取选择的模型
                    Selection selection = uidoc.Selection;
                    // The user drags a rectangle in the active view. Pressing Esc makes Revit
                    // throw OperationCanceledException, which lands in the outer catch.
                    List<Element> elementList = selection.PickElementsByRectangle("选择需要上传的构件").ToList();

                    int totalCount = elementList.Count;

                    // The progress dialog runs modally on its own thread so it can keep drawing
                    // while this thread does the export. Marking the thread as background keeps it
                    // from holding the process open.
                    Thread t = new Thread(new ThreadStart(() => {
                        p.StartPosition = FormStartPosition.CenterParent;
                        p.ShowDialog();
                    }));

                    //设置为后台程序
                    t.IsBackground = true;

                    t.Start();

                    foreach (Element element in elementList)
                    {
                        // Elements count toward progress whether or not they end up exported.
                        processedCount++;

                        List<Face> faceList = new List<Face>();

                        //针对扶手
                        if (element.Name.Contains("扶手"))
                        {

                            // Elements whose name contains "扶手" take their faces from GetFace
                            // instead of walking their geometry tree.
                            faceList = ExportOBJUtil.GetFace(element);
                        }

                        else
                        {
                            GeometryElement geometry = null;
                            if (element is FamilyInstance)
                            {
                                // For family instances, GetOriginalGeometry gives geometry in the
                                // family's own coordinates without the instance placement. That is
                                // why each mesh is later moved by the instance transform.
                                geometry = (element as FamilyInstance).GetOriginalGeometry(new Options() { DetailLevel = ViewDetailLevel.Fine});
                            }
                            else
                            {
                                // Other elements come back already in model coordinates;
                                // ComputeReferences is requested only on this path.
                                geometry = element.get_Geometry(new Options() { DetailLevel = ViewDetailLevel.Fine, ComputeReferences = true });
                            }

                            List<GeometryObject> objects = new List<GeometryObject>();
                            // RecursionObject flattens nested geometry (such as instances inside
                            // instances) into one list, and ObjToFace pulls the faces out of each
                            // object.
                            ExportOBJUtil.RecursionObject(geometry, ref objects);

                            foreach (GeometryObject gobj in objects)
                            {
                                faceList.AddRange(ExportOBJUtil.ObjToFace(gobj));
                            }

                        }
                        // Elements with no faces are neither uploaded nor highlighted.
                        if (faceList.Count > 0)
                        {
                            Transform transform = null;
                            // Only instances have a transform; other elements keep a null
                            // transform, and their meshes and edge points are used as they are.
                            if (element is Instance) {
                                transform = (element as Instance).GetTransform();
                            }

                            Upload upload = new Upload();

                            upload.proId = GlobalObject.projectId;
                            // A 32-character hex id with the hyphens removed. It names the OBJ
                            // file, labels the OBJ group and keys the gltfMaterials entry.
                            upload.fileId = Guid.NewGuid().ToString().Replace("-", "");
                            upload.UniqueId = element.UniqueId;
                            //是否匹配IFD编码
                            bool isMatchIfdCode = false;
                            // Filled by AddMemberInfo from the "族" and "类型" parameters. A missing
                            // parameter leaves its slot null, which concatenates as an empty
                            // string. For example, "A", "B" and id 123 give "A B [123]".
                            string[] names = new string[2];
                            // The codes are passed by ref, so they must be fields of Upload rather
                            // than properties. isMatchIfdCode stays false unless a recognised
                            // classification code is found.
                            upload.memberInfo = AddMemberInfo(element.Parameters, ref isMatchIfdCode, ref names, ref upload.code, ref upload.detailCode, ref upload.areaCode, ref upload.subitemCode);
                            upload.name = names[0] + " " + names[1] + " " + "[" + element.Id.IntegerValue + "]";

                            if (isMatchIfdCode)
                            {
                                //面的index
                                List<int> faceIndexList = new List<int>();
                                // One OBJ file per kept element, named by its fileId, inside the
                                // export folder.
                                objPath = string.Format(@"{0}\{1}\{2}.obj", filePath, fileName, upload.fileId);
                                if (File.Exists(objPath))
                                {
                                    File.Delete(objPath);
                                }
                                // Any stale file at the same path is deleted just above, so
                                // CreateNew does not fail on an existing file.
                                FileStream fs = new FileStream(objPath, FileMode.CreateNew);
                                StreamWriter sw = new StreamWriter(fs);

                                uploadList.Add(upload);

                                sw.WriteLine("g " + upload.fileId);
                                StringBuilder makeFace = new StringBuilder();

                                // Vertices, texture coordinates, normals and faces are built in
                                // separate buffers. Each OBJ index then counts within its own
                                // list, and the four lists are written in that order after the
                                // loop.
                                StringBuilder makeVertices = new StringBuilder();
                                StringBuilder makeNormals = new StringBuilder();
                                StringBuilder vts = new StringBuilder();

                                List<Autodesk.Revit.DB.XYZ> pointList = new List<XYZ>();

                                // Maps a point's raw coordinate string to its 1-based
                                // texture-coordinate index. textureIndices.Count + 1 is the next
                                // free index, so the first new point gets 1.
                                ConcurrentDictionary<string, int> textureIndices = new ConcurrentDictionary<string, int>();

                                //面索引
                                int cornerCount = 0;
                                // Counts triangles across all faces of the element. Since exactly
                                // one normal is written per triangle, it doubles as the normal
                                // index in each face line.
                                int triangleCount = 0;

                                foreach (Face face in faceList)
                                {
                                    // Collects each edge point, keyed by its coordinates to three
                                    // decimals (for example "1,234.500 0.000 2.100"), with the
                                    // point's UV on the face. Duplicate keys are skipped so each
                                    // point is stored once per face.
                                    Hashtable ht = new Hashtable();
                                    // Every face's material id is recorded, even one that later
                                    // fails to triangulate. The most common id decides the
                                    // element's colour.
                                    faceIndexList.Add(face.MaterialElementId.IntegerValue);

                                    Autodesk.Revit.DB.Mesh mesh = face.Triangulate(detailLevels[level]);

                                    //优化栏杆的构件
                                    if (element.Name.Contains("钢栏杆"))
                                    {
                                        // Elements whose name contains "钢栏杆" are always
                                        // triangulated at detailLevels[3], replacing the mesh made at
                                        // the chosen level.
                                        mesh = face.Triangulate(detailLevels[3]);
                                    }

                                    // If triangulation failed, finer levels are tried first while
                                    // level plus count is at most 10. Then coarser levels are
                                    // tried while level minus count is at least 1. For example,
                                    // level 5 with count 1 first tries index 6.
                                    count = 1;
                                    if (mesh == null && level + count <= 10) {
                                        mesh = MeshUpAction(face);
                                    }
                                    count = 1;
                                    if(mesh == null && level - count >= 1){
                                        mesh = MeshDownAction(face);

                                    }

                                    if (null == mesh)
                                    {
                                        // A face that no level could triangulate contributes no
                                        // triangles.
                                        continue;
                                    }

                                        if (transform != null) {
                                            // Moves the mesh from family coordinates into model
                                            // coordinates so it lines up with the rest of the
                                            // model.
                                            mesh = mesh.get_Transformed(transform);
                                        }

                                        //解析面包含的线
                                        foreach (EdgeArray ea in face.EdgeLoops) {
                                            // Each edge is tessellated twice, once as UV points on
                                            // this face and once as 3D points. The loop below
                                            // assumes the two lists match point for point.
                                            foreach (Edge e in ea) {
                                                IList<UV> uvList = e.TessellateOnFace(face);
                                                IList<XYZ> xyzList = e.Tessellate();
                                                for (int t2 = 0; t2 < xyzList.Count; t2++)
                                                {
                                                    XYZ cXyz = xyzList[t2];
                                                    if (transform != null) {
                                                        cXyz = transform.OfPoint(xyzList[t2]);
                                                    }
                                                    if (!ht.ContainsKey(string.Format("{0:N3}", cXyz.X) + " " + string.Format("{0:N3}", cXyz.Y) + " " + string.Format("{0:N3}", cXyz.Z)))
                                                    {
                                                        ht.Add(string.Format("{0:N3}", cXyz.X) + " " + string.Format("{0:N3}", cXyz.Y) + " " + string.Format("{0:N3}", cXyz.Z), uvList[t2]);
                                                    }
                                                }
                                            }
                                        }


                                        // Each triangle produces three vertex lines, one normal
                                        // line and one face line.
                                        for (int t1 = 0; t1 < mesh.NumTriangles; t1++)
                                        {
                                            string makeFacesString = "f ";

                                            MeshTriangle meshTriangle = mesh.get_Triangle(t1);


                                            //index的索引值
                                            triangleCount++;


                                            // One normal per triangle, taken from its vertex
                                            // order; all three corners share it.
                                            XYZ normalXyz = GetNormal(meshTriangle.get_Vertex(0), meshTriangle.get_Vertex(1), meshTriangle.get_Vertex(2));

                                            for (int j = 0; j < 3; j++)
                                            {
                                                //Vectex  存储顶点坐标
                                                XYZ point = meshTriangle.get_Vertex(j);
                                                int ind = 0;
                                                // Converts feet to metres and swaps axes so Revit's
                                                // Z-up becomes OBJ's Y-up: x = X, y = Z, z = -Y. For
                                                // example, (10, 2, 3) ft becomes "v 3.048 0.9144
                                                // -0.6096". A vertex line is written for every
                                                // corner, even a repeated one.
                                                string v1 = string.Format("v {0} {1} {2}", point.X * 0.3048, point.Z * 0.3048, -point.Y * 0.3048);
                                                //顶点
                                                makeVertices.AppendLine(v1);

                                                // A texture coordinate is written only the first
                                                // time a raw coordinate appears within this element.
                                                // It is projected onto the plane facing the
                                                // triangle's normal.
                                                if (!textureIndices.TryGetValue(point.X + "," + point.Y + "," + point.Z, out ind)) {
                                                    textureIndices.GetOrAdd(point.X + "," + point.Y + "," + point.Z, textureIndices.Count + 1);
                                                    string vtsStr = "";


                                                    //法线方向为X轴
                                                    if (Math.Abs(normalXyz.X) == 1)
                                                    {
                                                        // The exact comparison with 1 matches only triangles
                                                        // whose normal lies exactly on an axis.
                                                        vtsStr = string.Format("vt {0} {1} \r\n", point.Y * 0.3048, point.Z * 0.3048);
                                                    }
                                                    //法线方向为Y轴
                                                    else if (Math.Abs(normalXyz.Y) == 1)
                                                    {
                                                        vtsStr = string.Format("vt {0} {1} \r\n", point.X * 0.3048, point.Z * 0.3048);
                                                    }
                                                    //法线方向为Z轴
                                                    else if (Math.Abs(normalXyz.Z) == 1)
                                                    {
                                                        vtsStr = string.Format("vt {0} {1} \r\n", point.X*0.3048, point.Y*0.3048);
                                                    }else {
                                                        // Triangles whose normal is not exactly axis-aligned
                                                        // get the fixed coordinate (1, 5) instead of a
                                                        // projection.
                                                        vtsStr = string.Format("vt {0} {1} \r\n", 1, 5);
                                                    }

                                                    vts.Append(vtsStr);
                                                }

                                                // Kept in metres with Y negated, for the bounding
                                                // box below; the axes are reordered only when the
                                                // centre string is built.
                                                XYZ tem_point = new XYZ(point.X*0.3048, -point.Y*0.3048, point.Z*0.3048);
                                                pointList.Add(tem_point);

                                                // Looks up the texture index assigned to this
                                                // coordinate, whether it was added just now or by an
                                                // earlier triangle.
                                                int textureIndex = textureIndices[point.X + "," + point.Y + "," + point.Z];
                                                // Every corner adds a new vertex line, so the
                                                // running corner count is also the vertex index. The
                                                // first triangle becomes "f 1/1/1 2/2/1 3/3/1"
                                                // (vertex/texture/normal).
                                                cornerCount++;
                                                //面的索引
                                                makeFacesString = makeFacesString + cornerCount + "/" + textureIndex + "/" + triangleCount + " ";
                                            }

                                            //法线应该是三角面的，而非点
                                            string v2 = string.Format("vn {0} {1} {2} \r\n", normalXyz.X, normalXyz.Z, -normalXyz.Y);

                                            // The normal uses the same axis swap as the vertices
                                            // so the two stay consistent.
                                            makeNormals.Append(v2);
                                            // Removes the trailing space left after the third
                                            // corner.
                                            makeFacesString = makeFacesString.Substring(0, makeFacesString.Length - 1);

                                            makeFace.AppendLine(makeFacesString);

                                        }

                                }

                                // Bounding box of every written vertex; an element none of whose
                                // faces could be triangulated gets its centre at the origin. The
                                // centre string is built from these in OBJ axis order: X, then
                                // Revit's up axis, then negated Revit Y.
                                if (pointList.Count == 0) pointList.Add(XYZ.Zero);
                                double maxX = pointList.Max(a => a.X);
                                double maxY = pointList.Max(a => a.Y);
                                double maxZ = pointList.Max(a => a.Z);

                                double minX = pointList.Min(a => a.X);
                                double minY = pointList.Min(a => a.Y);
                                double minZ = pointList.Min(a => a.Z);

                                // Material ids are grouped and ordered by how many faces use them,
                                // most frequent first. Each group's key and count go into a GroupCount,
                                // and GetDefault receives materialCounts[0].num.
                                List<GroupCount<int, int>> materialCounts = faceIndexList.GroupBy(item => item)
                                .OrderByDescending(gro => gro.Count())
                                .Select(gro => new GroupCount<int, int>(gro.Key,gro.Count())).ToList();

                                // Also adds this element's entry to gltfMaterials as a side effect, so
                                // it runs exactly once per exported element.
                                upload.color = GetDefault(upload.fileId, materialCounts[0].num);

                                //obj是右手坐标系
                                upload.cPoint = (maxX - (maxX - minX) / 2) + "," + (maxZ - (maxZ - minZ) / 2) + "," + (maxY - (maxY-minY) / 2);

                                // OBJ indices count within each list across the whole file, so
                                // each list is written in full, in the same order it was indexed.
                                sw.WriteLine(makeVertices);
                                sw.WriteLine(vts);
                                sw.WriteLine(makeNormals);
                                sw.WriteLine(makeFace);

                                sw.Flush();
                                // Closing the writer flushes the element's file before the next
                                // element starts; fs.Close follows on the already-closed stream.
                                sw.Close();
                                fs.Close();
                            }
                            else
                            {
                                // Elements with faces but no recognised code are gathered so they
                                // can be selected, and so highlighted, after upload.
                                unmatchedIds.Add(element.Id);
                                info = "检测到无法匹配的IFD编码构件，已高亮显示";
                            }
                        }
                        // percent is the share of picked elements processed, and barValue maps it
                        // onto the first 40% of the bar. For example, 3 of 10 elements gives
                        // percent 30 and barValue 12.
                        int percent = (int)(((double)(processedCount) / totalCount)*100);
                        int barValue = (int)(percent * 0.4);
                        p.ProgressUpdate(barValue, (barValue + "%"), "正在解析数据............................................." + percent + "%");

                    }

                    // With nothing matched, the command ends before any files are written or
                    // zipped.
                    if (uploadList.Count == 0) {
                        p.Close();
                        System.Windows.Forms.MessageBox.Show("暂无可匹配上传构件");
                        return Result.Succeeded;

                    }

                    // Both JSON files are written inside the export folder so the zip below
                    // includes them with the OBJ files.
                    string mFilePath = totalPath + "\\upload.json";

                    string mPath = totalPath+"\\mtMaterial.json";

                    if (File.Exists(mFilePath))
                    {
                        File.Delete(mFilePath);
                    }
                    //增大javaScriptSerializer.MaxJsonLength默认值
                    javaScriptSerializer.MaxJsonLength = Int32.MaxValue;

                    // MaxJsonLength is raised just before this call so that large upload lists and
                    // parameter sets serialize without hitting the serializer's default limit.
                    string uploadJson = javaScriptSerializer.Serialize(uploadList);
                    File.AppendAllText(mFilePath, uploadJson, Encoding.UTF8);

                    string materialJson = javaScriptSerializer.Serialize(gltfMaterials);
                    File.AppendAllText(mPath, materialJson, Encoding.UTF8);

                    ZipHelper zipHelper = new ZipHelper();
                    // Packs the export folder into a sibling zip; the progress dialog is passed in
                    // so zipping can report on it.
                    zipHelper.Zip(totalPath, totalPath + ".zip", null, p);
                }

                //文件Hash值的计算
                string md5 = GetMD5HashFromFile(totalPath + ".zip");
                // Name and size are read from disk, so they describe the zip as it exists now,
                // including one kept from an earlier failed run.
                FileInfo uploadFileInfo = new FileInfo(totalPath + ".zip");

                        //检验文件是否能上传
                        string insertFileParam = "projectId=model&fileName="+uploadFileInfo.Name+"&fileSize="+uploadFileInfo.Length+"&fileMd5="+md5;
                        // Registers the file by name, size and hash. A response code of 200 lets
                        // the upload continue, and its result is the file id used later in
                        // UploadModelZip. Any other code skips the remaining steps, and the
                        // command then closes the progress dialog and returns.
                        string insertFileResult = API.FileInsertFile(insertFileParam);
                        ApiResult<string> insertFileResponse = javaScriptSerializer.Deserialize<ApiResult<string>>(insertFileResult);
                        if (insertFileResponse.code == 200)
                        {
                            // fileChildId is left empty and fileStep announces the chunk size the
                            // client will use.
                            string preparedUploadParam = "fileChildId=&fileMd5=" + md5 + "&fileSize=" + uploadFileInfo.Length+"&fileStep="+ fileChunkSize;

                            string preparedUploadResult = API.FilePreparedUpload(preparedUploadParam);
                            ApiResult<PreparedUpload> preparedUploadResponse = javaScriptSerializer.Deserialize<ApiResult<PreparedUpload>>(preparedUploadResult);
                            if (preparedUploadResponse.code == 200)
                            {
                                PreparedUpload preparedUpload = preparedUploadResponse.result;
                                bool uploadResult = true;
                                // Status 0 skips sending chunks and goes straight to
                                // UploadModelZip. Otherwise sending starts at the offset and child
                                // id the server returns.
                                if (preparedUpload.status != 0)
                                {
                                    // FileShare.None keeps other writers off the zip while chunks
                                    // are read from it.
                                    FileStream fileStream = new FileStream(totalPath + ".zip", FileMode.Open, FileAccess.Read, FileShare.None);

                                    //需要上传的分片总数

                                    chunkCount = (int)(fileStream.Length / fileChunkSize);

                                    // Integer division floors the chunk count; for example, a 2.5
                                    // MiB zip gives 2, although three chunks are sent. Upload
                                    // clamps its percentage for that reason.
                                    uploadResult = Upload(preparedUpload.fileChildId, md5, preparedUpload.start.ToString(), fileChunkSize, fileStream,p);
                                    fileStream.Close();
                                }

                                if (uploadResult)
                                {
                                    // Links the uploaded file, by the id from FileInsertFile, to
                                    // the current project.
                                    string uploadModelZipParam = "fileId=" + insertFileResponse.result.ToString()+"&projectId="+GlobalObject.projectId+"&remark=";
                                    string uploadModelZipResult = API.UploadModelZip(uploadModelZipParam);
                                    ApiResult<string> uploadModelZipResponse = javaScriptSerializer.Deserialize<ApiResult<string>>(uploadModelZipResult);
                                    if (uploadModelZipResponse.code == 200)
                                    {
                                        //删除文件夹及其中的文件
                                        System.IO.DirectoryInfo di = new DirectoryInfo(filePath);
                                        // On success the whole sync folder, zip included, is
                                        // removed and isSuccess is reset, so the next run starts a
                                        // fresh export.
                                        di.Delete(true);
                                        isSuccess = true;
                                        if (!string.IsNullOrEmpty(info))
                                        {
                                            System.Windows.Forms.MessageBox.Show("上传完成！"+info);
                                            // Selecting the unmatched elements highlights them in
                                            // the view. This happens only when at least one
                                            // element lacked a recognised code.
                                            uidoc.Selection.SetElementIds(unmatchedIds);
                                        }
                                        else
                                        {
                                            System.Windows.Forms.MessageBox.Show("上传完成！");
                                        }

                                    }
                                    else
                                    {
                                        // Failure branches leave isSuccess false, so the next run
                                        // skips re-export and retries with the zip already on
                                        // disk.
                                        p.Close();
                                        isSuccess = false;
                                        System.Windows.Forms.MessageBox.Show(uploadModelZipResponse.result.ToString());
                                        return Result.Succeeded;
                                    }
                                }
                                else
                                {
                                    p.Close();
                                    isSuccess = false;
                                    System.Windows.Forms.MessageBox.Show("上传失败！");
                                    return Result.Succeeded;
                                }
                            }
                        }
            }
            catch (Exception e)
            {
                // Any exception, including a cancelled pick, is shown in full; the progress dialog
                // is then closed and Succeeded returned.
                System.Windows.Forms.MessageBox.Show(e.ToString());
                p.Close();
            }
            p.Close();
            return Result.Succeeded;
        }
        /// <summary>
        /// Tries detailLevels at level + count. On null it increments the shared count and recurses
        /// until level + count passes 10, then returns null. With level 5 it can try indices 6 to
        /// 10.
        /// </summary>
        private Autodesk.Revit.DB.Mesh MeshUpAction(Face face) {
            Autodesk.Revit.DB.Mesh mesh = face.Triangulate(detailLevels[level + count]);
            if (mesh == null) {
                count++;
                if (level + count <= 10)
                {
                    return MeshUpAction(face);
                }
                else {
                    return mesh;
                }
            }
            else {
                return mesh;
            }

        }
        /// <summary>
        /// Mirror of MeshUpAction toward coarser levels. It tries level - count and, on null,
        /// increments count and recurses while level - count is at least 1. With level 5 and count
        /// 1 it tries indices 4 down to 1.
        /// </summary>
        private Autodesk.Revit.DB.Mesh MeshDownAction(Face face) {
            Autodesk.Revit.DB.Mesh mesh = face.Triangulate(detailLevels[level - count]);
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
        /// Sends one chunk starting at the server-given offset. If the response code is 200 and the
        /// status is non-zero, it calls itself with the next offset and child id. Recursion depth
        /// therefore equals the number of chunks, and it returns true only when every chunk's
        /// response is 200.
        /// </summary>
        public bool Upload(string fileChildId,string md5, string start, long fileStep, FileStream zipStream,Progress progress)
        {

            chunksSent++;

            //选择本地文件指定位置进行读取流
            zipStream.Seek(int.Parse(start), SeekOrigin.Begin);//偏移位置  
            // The buffer shrinks to what remains when the last chunk is short. For a 2.5 MiB file
            // starting at 2 MiB, it becomes 0.5 MiB.
            byte[] chunk = new byte[fileStep];
            if (zipStream.Length - zipStream.Position < chunk.Length)
            {
                chunk = new byte[zipStream.Length - zipStream.Position];
            }
            zipStream.Read(chunk, 0, chunk.Length);
            Dictionary<string, string> formFields = new Dictionary<string, string>();
            formFields.Add("fileChildId", fileChildId);
            formFields.Add("fileMd5", md5);
            formFields.Add("start", start);
            // Reports the actual bytes in this chunk, which is less than fileStep for the final
            // piece.
            formFields.Add("fileStep", chunk.Length.ToString());
            formFields.Add("isThumbnail", "0");

            // The chunk bytes go in the request together with the form fields above.
            string uploadFileResult = API.FileUpload(chunk, formFields);
            JavaScriptSerializer js = new JavaScriptSerializer();
            js.MaxJsonLength = Int32.MaxValue;
            ApiResult<PreparedUpload> uploadFileResponse = js.Deserialize<ApiResult<PreparedUpload>>(uploadFileResult);

            //检查文件上传的情况
            if (uploadFileResponse.code == 200)
            {
                PreparedUpload preparedUpload = uploadFileResponse.result;
                if (preparedUpload.status != 0)
                {
                    //rangeValue表示百分比
                    int rangeValue = (int)(((double)chunksSent/chunkCount)* 100);
                    if (rangeValue > 100) rangeValue = 100;
                    int barValue = (int)(rangeValue * 0.2)+80;
                    progress.ProgressUpdate(barValue, (barValue+"%"), "正在上传数据............................................." + rangeValue + "%");
                    return Upload(preparedUpload.fileChildId, md5, preparedUpload.start.ToString(), fileStep, zipStream,progress);
                }
                return true;
            }
            else
            {
                return false;
            }

        }
        /// <summary>
        /// 文件转 MD5 值
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetMD5HashFromFile(string fileName)
        {
            try
            {
                // Hashes the whole file as a stream. Any failure is rethrown with the method name
                // added, and in Execute that reaches the outer catch.
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                StringBuilder hashstring = new StringBuilder();

                for (int i = 0; i < retVal.Length; i++)
                {
                    // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 becomes a
                    // 32-character string.
                    hashstring.Append(retVal[i].ToString("x2"));
                }

                return hashstring.ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks up the element's main material by id. A found material gets a glTF entry named
        /// after its texture file, with a white base colour and alpha = (100 - transparency) / 100.
        /// Its RGB is returned as 0–1 floats. For example, 255, 128, 0 at 20% transparency gives
        /// "1,0.5019608,0,0.8". An unknown id gives a glTF entry named "default" and returns
        /// "0.5,0.5,0.5,1".
        /// </summary>
        private string GetDefault(string fileId,int id) {
            string str = "default";
            AlphaMode am = AlphaMode.BLEND;
            List<float> colors = new List<float>();

            MyMaterial myMaterial = myMaterialList.Find(a => a.id == id.ToString());

            if (myMaterial != null)
            {
                //材质
                str = myMaterial.materialFileName;
                gltfMaterials.Add(fileId, new Arctron.Gltf.Material()
                {
                    AlphaMode = am,
                    Name = str,
                    PbrMetallicRoughness = new PbrMetallicRoughness()
                    {
                        BaseColorFactor = new double[] { 1.0,1.0,1.0, (100 - myMaterial.transparency)/100.0},
                        MetallicFactor = 0.5,
                        RoughnessFactor = 0.0
                    }
                });
                colors.Add(myMaterial.red == null ? 0.5F : float.Parse(myMaterial.red) / 255);
                colors.Add(myMaterial.green == null ? 0.5F : float.Parse(myMaterial.green) / 255);
                colors.Add(myMaterial.blue == null ? 0.5F : float.Parse(myMaterial.blue) / 255);
                colors.Add((100 - myMaterial.transparency)/100f);
            }
            else
            {
                gltfMaterials.Add(fileId, new Arctron.Gltf.Material()
                {
                    AlphaMode = am,
                    Name = str,
                    PbrMetallicRoughness = new PbrMetallicRoughness()
                    {
                        BaseColorFactor = new double[] { 1.0,1.0,1.0,1.0},
                        MetallicFactor = 0.5,
                        RoughnessFactor = 0.0
                    }
                });

                colors.Add(0.5F);
                colors.Add(0.5F);
                colors.Add(0.5F);
                colors.Add(1F);
            }

            return colors[0] + ","
                + colors[1] + ","
                + colors[2] + ","
                +colors[3];
        }

        /// <summary>
        /// The normal is the cross product of the two edges leaving p1, scaled to unit length. Its
        /// direction follows the right-hand rule, so reversing the vertex order flips it.
        /// </summary>
        private XYZ GetNormal(XYZ p1, XYZ p2, XYZ p3)
        {

            XYZ p1p2 = p2 - p1;
            XYZ p1p3 = p3 - p1;


            //相乘
            XYZ xyz = p1p2.CrossProduct(p1p3);
            //求出Normal方向的数值

            return xyz.Normalize();
        }
        /// <summary>
        /// Walks every parameter of an element, grouping non-empty values by the parameter group's
        /// display label and dropping exact key/value repeats within a group. Along the way it
        /// records the family and type names and the region and subitem codes, and splits the
        /// classification code into code and detailCode. If that code is not in
        /// GlobalObject.codeMap it returns at once with isIFD false. Parameters after that point
        /// are then not read, names included.
        /// </summary>
        private List<InfoClass> AddMemberInfo(ParameterSet _paramSet,ref bool isIFD,ref string[] names,ref string code , ref string detailCode, ref string areaCode , ref string branchCode)
        {
            List<InfoClass> infoClass = new List<InfoClass>();



            string paramValue = string.Empty;
            string paramName = string.Empty;
            //分组
            string paramGroup = string.Empty;

            foreach (Parameter param in _paramSet)
            {
                if (param == null)
                {
                    continue;
                }
                if (param.Definition == null)
                {
                    continue;
                }
                // The label is the localized display text, so the "常规" comparisons below match
                // only when it is returned in that language.
                paramGroup = LabelUtils.GetLabelFor(param.Definition.ParameterGroup);//获取分组

                paramName = param.Definition.Name;//获取参数标题
                // Numeric and element-id values use AsValueString, which gives the formatted text
                // shown in the UI, units included. String parameters use their raw text.
                switch (param.StorageType)
                {
                    case StorageType.Double:
                        paramValue = param.AsValueString();
                        break;

                    case StorageType.ElementId:
                        paramValue = param.AsValueString();
                        break;

                    case StorageType.Integer:
                        paramValue = param.AsValueString();
                        break;

                    case StorageType.String:
                        paramValue = param.AsString();
                        break;
                    case StorageType.None:
                        paramValue = param.AsValueString();
                        break;
                    default:
                        paramValue = "<未知值>";
                        break;
                }

                // Null and placeholder values become empty, which keeps them out of the grouped
                // info and the code checks.
                if (paramValue == null || paramValue == "null" || paramValue == "<未知值>") paramValue = "";
                if ("族" == paramName) {
                    names[0] = paramValue;
                }else if ("类型" == paramName)
                {
                    names[1] = paramValue;
                }

                if (paramValue != "")
                {

                    if (paramName == "IFD编码" && paramGroup == "常规")
                    {
                        //将IFD编码中的'—'替换为‘_’
                        string result = Regex.Replace(paramValue, @"[ \[ \] \^ \ _*×――(^)|'$%~!@$…&%￥—+=<>《》!！??？:：•`·、。，；,.;\""‘’“”-]", "_");
                        // After the listed punctuation, spaces and dashes are replaced with '_',
                        // the value must contain at least one '_'. Text before the last '_' is the
                        // code looked up in codeMap, and text after it is detailCode. For example,
                        // "12-34-56" gives code "12_34" and detailCode "56".
                        if (result.LastIndexOf("_") < 0) return infoClass;
                        code = result.Substring(0, result.LastIndexOf("_"));
                        isIFD = GlobalObject.codeMap.ContainsKey(code);
                        // An unrecognised code ends the scan early, returning only the groups
                        // gathered so far.
                        if (!isIFD) return infoClass;
                        detailCode = result.Substring(result.LastIndexOf("_") + 1, result.Length - result.LastIndexOf("_") - 1);

                    }
                    else if (paramName == "区域编码" && paramGroup == "常规")
                    {
                        areaCode = paramValue;
                    }
                    else if (paramName == "分项编码" && paramGroup == "常规")
                    {
                        branchCode = paramValue;
                    }
                    // Finds the first group with the same label and adds the pair unless an
                    // identical key/value already exists there. Otherwise a new group is created
                    // below. Groups keep the order in which their labels first appear.
                    bool isSame = false;
                    InfoKV infoKV = new InfoKV();
                    infoKV.key = paramName.Trim();
                    infoKV.value = paramValue.Trim();

                    if (infoClass.Count > 0)
                    {
                        foreach (var item in infoClass)
                        {
                            //如果匹配的话
                            if (paramGroup == item.value)
                            {
                                foreach (var item1 in item.info)
                                {
                                    if (item1.key == infoKV.key && item1.value == infoKV.value)
                                    {
                                        isSame = true;
                                        break;
                                    }
                                }
                                //如果不相同则添加进来
                                if (!isSame)
                                {
                                    item.info.Add(infoKV);
                                    isSame = true;
                                }
                                break;
                            }
                        }
                    }



                    if (!isSame)
                    {
                        InfoClass nextClass = new InfoClass();
                        nextClass.value = paramGroup;
                        nextClass.info = new List<InfoKV>();
                        nextClass.info.Add(infoKV);
                        infoClass.Add(nextClass);
                    }
                }

            }
            return infoClass;
        }

        /// <summary>
        /// 获取关联材质信息
        /// </summary>
        /// <param name="commandData"></param>
        public void GetMaterial(Autodesk.Revit.UI.ExternalCommandData commandData, Document _doc)
        {
            // Reads every Material element in the document into myMaterialList. Each record holds
            // the material's colour and transparency (only when its colour is valid) and the
            // texture file name found in its appearance asset, which stays empty when there is
            // none. Materials that have no appearance asset are still added.
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            FilteredElementCollector collector = new FilteredElementCollector(_doc);
            ElementClassFilter classFilter = new ElementClassFilter(typeof(Autodesk.Revit.DB.Material));
            collector.WherePasses(classFilter);
            var materialElements = collector.ToElements();

            // Library appearance assets from the application, used when a material's rendering
            // asset comes back with no properties.
            AssetSet assetsBrowserAssets = app.get_Assets(Autodesk.Revit.Utility.AssetType.Appearance);

            foreach (var item in materialElements)
            {
                Autodesk.Revit.DB.Material material = item as Autodesk.Revit.DB.Material;
                if (material != null)
                {
                    MyMaterial myMaterial = new MyMaterial();
                    myMaterial.id = material.Id.IntegerValue.ToString();
                    myMaterial.name = material.Name;
                    myMaterial.materialFileName = "";
                    myMaterial.shininess = material.Shininess;
                    myMaterial.smoothness = material.Smoothness;
                    ElementId appId = material.AppearanceAssetId;
                    // When the colour is invalid the colour fields stay unset, and GetDefault then
                    // gives any element that uses this material the default grey.
                    if (material.Color.IsValid)
                    {
                        myMaterial.red = material.Color.Red.ToString();
                        myMaterial.green = material.Color.Green.ToString();
                        myMaterial.blue = material.Color.Blue.ToString();
                        myMaterial.transparency = material.Transparency;
                    }

                    if (appId != ElementId.InvalidElementId)
                    {
                        //获得关联元素
                        AppearanceAssetElement associatedAssetElem = _doc.GetElement(appId) as AppearanceAssetElement;
                        if (associatedAssetElem != null)
                        {
                            //获得渲染资产
                            Autodesk.Revit.Utility.Asset renderAsset = associatedAssetElem.GetRenderingAsset();
                            if (renderAsset != null)
                            {
                                // An empty rendering asset is matched by name and library against
                                // the application's assets, and the texture name is read from the
                                // match.
                                if (renderAsset.Size == 0)
                                {
                                    if (assetsBrowserAssets == null)
                                    {
                                        // When no library assets are available, the loop moves on
                                        // before adding this material, so it is left out of
                                        // myMaterialList.
                                        continue;
                                    }
                                    foreach (Autodesk.Revit.Utility.Asset libraryAsset in assetsBrowserAssets)
                                    {
                                        if (libraryAsset.Name == renderAsset.Name && libraryAsset.LibraryName == renderAsset.LibraryName)
                                        {
                                            ReadMaterialAsset(libraryAsset, material.Id.ToString(), ref myMaterial.materialFileName);
                                        }
                                    }
                                }
                                else
                                {
                                    // A populated rendering asset is read directly for its bitmap
                                    // property.
                                    ReadMaterialAssetProperty(renderAsset, material.Id.ToString(), material.Name, ref myMaterial.materialFileName);
                                }
                            }
                        }
                    }
                    // Added even when no texture was found; materialFileName then stays empty.
                    myMaterialList.Add(myMaterial);
                }

            }

        }
        /// <summary>
        /// 获取渲染材质信息
        /// </summary>
        public void ReadMaterialAsset(Autodesk.Revit.Utility.Asset asset,string strMaterialId ,ref string fileName)
        {

            string assetName = asset.Name;


            // Checks the asset's properties in order and stops at the first that produces a file
            // name, so later bitmaps are ignored.
            for (int i = 0; i < asset.Size; i++)
            {

                AssetProperty prop = asset[i];

                ReadMaterialAssetProperty(prop,strMaterialId,assetName, ref fileName);
                if (fileName != "") return;

            }
        }

        /// <summary>
        /// 读取资产属性中的贴图文件名
        /// </summary>
        /// <param name="prop"></param>
        public void ReadMaterialAssetProperty(AssetProperty prop,string strMaterialId,string strName, ref string fileName)
        {
            // Searches one property for a texture file name. String properties named
            // "unifiedbitmap_Bitmap" are reduced to their last path segment. Nested assets are
            // searched through ReadMaterialAsset, and connected properties, such as a texture
            // attached to a colour, are searched recursively. The search stops once fileName is
            // non-empty.
            if (prop != null)
            {
                switch (prop.Type)
                {

                    //字符串
                    case AssetPropertyType.String:
                        AssetPropertyString assetString = prop as AssetPropertyString;
                        if (assetString != null)
                        {

                            if (assetString.Name == "unifiedbitmap_Bitmap")
                            {
                                if (assetString.Value != null && assetString.Value != "")
                                {
                                    // Splits on '|', '\\' and '/' in turn and keeps only the last
                                    // piece. For example, "C:\Textures\Brick.png" gives
                                    // "Brick.png", and "a/b.png|c/d.png" gives "d.png".
                                    if (assetString.Value.Contains("|"))
                                    {
                                        string[] pathParts = assetString.Value.Split('|');
                                        if (pathParts.Length > 0)
                                        {
                                            string[] nameParts = pathParts[pathParts.Length - 1].Split('/');
                                            if (nameParts.Length > 0)
                                            {
                                                fileName = nameParts[nameParts.Length - 1];
                                            }
                                        }
                                    }
                                    else if (assetString.Value.Contains("\\"))
                                    {
                                        string[] pathParts = assetString.Value.Split('\\');
                                        if (pathParts.Length > 0)
                                        {
                                            string[] nameParts = pathParts[pathParts.Length - 1].Split('/');
                                            if (nameParts.Length > 0)
                                            {
                                                fileName = nameParts[nameParts.Length - 1];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        fileName = assetString.Value;
                                    }

                                    // A second pass strips any '/' or '|' still left from the
                                    // branch above.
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
                        break;

                    case AssetPropertyType.Asset:
                        Autodesk.Revit.Utility.Asset child = prop as Autodesk.Revit.Utility.Asset;

                        // A nested asset is searched property by property for the same bitmap
                        // name.
                        ReadMaterialAsset(child, strMaterialId,ref fileName);

                        break;
                    default:
                        break;

                }
                // Once a name is found, connected properties are not visited, so the first texture
                // found wins.
                if (fileName != "") return;

                if (prop.NumberOfConnectedProperties == 0)
                    return;

                // Connected properties hold attached sub-assets such as textures, and each is
                // searched in the same way.
                IList<AssetProperty> connectedProperties = prop.GetAllConnectedProperties();
                foreach (AssetProperty connected in connectedProperties)
                {
                    ReadMaterialAssetProperty(connected, strMaterialId, strName, ref fileName);
                }

            }
        }



    }
}
