/*
 * Turns the faces of each selected Revit element into a Wavefront OBJ text file, with one vertex,
 * one texture pair and one per-triangle normal for every triangle corner. Faces come from
 * ExportOBJUtil: GetFace for elements whose name contains the marker text, or else RecursionObject
 * to flatten the element geometry and ObjToFace to collect the faces. Every face is triangulated,
 * and each point is moved into model space by the instance transform when there is one. Points are
 * then converted from feet to metres, swapped to a Y-up layout and buffered, then written in the
 * order v, vt, vn, f. After the loop a fixed message dialog is shown and the command reports
 * success.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace IXRONO.Check
{
    [Transaction(TransactionMode.Manual)]
    class CheckCommand : IExternalCommand
    {
        /// <summary>
        /// 命令执行方法
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Document doc = uidoc.Document;
            string objPath = "";
            Selection sel = uidoc.Selection;
            // Each selected element is handled on its own, and all of them write to the same path,
            // so the file left on disk holds the last selected element that produced faces.
            foreach (ElementId id in sel.GetElementIds())
            {
                Element e = doc.GetElement(id);
                List<Face> facelist = new List<Face>();
                if (e.Name.Contains("扶手"))
                {
                    facelist = IXRONO.Synch.ExportOBJUtil.GetFace(e);
                }
                else
                {
                    GeometryElement ge = null;
                    if (e is FamilyInstance)
                    {
                        // Family instances use their original family geometry, which is not yet
                        // placed in the model, so the instance transform read below is what moves
                        // the points into model coordinates.
                        ge = (e as FamilyInstance).GetOriginalGeometry(new Autodesk.Revit.DB.Options() { DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine });
                    }
                    else
                    {
                        ge = e.get_Geometry(new Autodesk.Revit.DB.Options() { DetailLevel = Autodesk.Revit.DB.ViewDetailLevel.Fine, ComputeReferences = true });
                    }
                    List<GeometryObject> objlist = new List<GeometryObject>();
                    // RecursionObject fills objlist through the ref parameter, and each collected
                    // object is then turned into faces.
                    IXRONO.Synch.ExportOBJUtil.RecursionObject(ge, ref objlist);
                    foreach (GeometryObject obj in objlist)
                    {
                        facelist.AddRange(IXRONO.Synch.ExportOBJUtil.ObjToFace(obj));
                    }
                }
                // An element that yields no faces writes nothing and leaves any earlier file
                // untouched, because the delete and create happen only inside this branch.
                if (facelist.Count > 0)
                {
                    Transform tf = null;
                    // Only Instance elements carry a transform; for any other element tf stays
                    // null and points are written as the mesh gives them.
                    if (e is Instance)
                    {
                        tf = (e as Instance).GetTransform();
                    }
                    List<int> f = new List<int>();
                    objPath = @"F:\UV测试\uv.obj";
                    if (File.Exists(objPath))
                    {
                        File.Delete(objPath);
                    }
                    FileStream fs = new FileStream(objPath, FileMode.Create);
                    StreamWriter sw = new StreamWriter(fs);
                    // fsCounter numbers the written vertices and texture pairs together, and
                    // triangleCounter numbers the normals. Both run across all faces of the
                    // element, so the 1-based OBJ indices stay valid within the single group.
                    int fsCounter = 0;
                    sw.WriteLine("g uv");
                    StringBuilder fsVertex = new StringBuilder();
                    StringBuilder fsIndices = new StringBuilder();
                    StringBuilder fsNormal = new StringBuilder();
                    StringBuilder sUV = new StringBuilder();
                    List<XYZ> xyzs = new List<XYZ>();
                    //region|面片定位点
                    ConcurrentDictionary<string, int> pointDir = new ConcurrentDictionary<string, int>();
                    Hashtable pointHt = new Hashtable();
                    int triangleCounter = 0;
                    foreach (Autodesk.Revit.DB.Face currentFace in facelist)
                    {
                        // Triangulate takes a level of detail between 0 and 1; a null mesh adds
                        // nothing to the output.
                        Mesh m = currentFace.Triangulate(0.5);
                        if (null == m)
                        {

                        }
                        else
                        {
                            ConcurrentDictionary<string, UV> cd = new ConcurrentDictionary<string, UV>();//存储face每个三角形的UV
                            for (int j = 0; j < m.NumTriangles; j++)//存储几何物体的面 https://help.autodesk.com/sdk/mobile/learn/getting_started/Ref/html/d1c01336-713b-3dd5-a369-1523ccf0c770.html?author=ADN%20DevTech
                            {
                                string face = "f ";
                                MeshTriangle mt = m.get_Triangle(j);
                                triangleCounter = triangleCounter + 1;
                                XYZ normal = GetNormal(mt.get_Vertex(0), mt.get_Vertex(1), mt.get_Vertex(2));

                                for (int k = 0; k < 3; k++)//循环三角面下三个顶点，读取三角面每个顶点的空间点
                                {
                                    XYZ localPosition = mt.get_Vertex(k);


                                    XYZ position = mt.get_Vertex(k);
                                    if (tf != null)
                                        position = tf.OfPoint(position);
                                    int fsIndex = 0;
                                    // Feet to metres with Y and Z swapped and Y negated, so a
                                    // point at (1, 2, 3) ft becomes "v 0.3048 0.9144 -0.6096".
                                    string curPoint = string.Format(@"v {0} {1} {2}", position.X * 0.3048, position.Z * 0.3048, -position.Y * 0.3048);
                                    fsVertex.AppendLine(curPoint);
                                    string uvStr = "";



                                    // The untransformed point is projected because the face is in
                                    // the same coordinates as its mesh. When projection fails, the
                                    // pair (0, 1) is written instead, so the vt count still equals
                                    // the v count.
                                    IntersectionResult projectedResult = currentFace.Project(localPosition);
                                    if (projectedResult != null)
                                    {
                                        uvStr = string.Format("vt {0} {1} \r\n", projectedResult.UVPoint.U, projectedResult.UVPoint.V);
                                    }
                                    else
                                    {
                                        uvStr = string.Format("vt {0} {1} \r\n", 0, 1);
                                    }


                                    sUV.Append(uvStr);
                                    XYZ v = new XYZ(position.X * 0.3048, -position.Y * 0.3048, position.Z * 0.3048);
                                    xyzs.Add(v);
                                    fsCounter = fsCounter + 1;
                                    // Vertex and texture index share fsCounter, and the normal
                                    // index is the triangle number, so the second triangle gives
                                    // "f 4/4/2 5/5/2 6/6/2".
                                    face = face + fsCounter + "/" + fsCounter + "/" + triangleCounter + " ";
                                }
                                // Normals get the same axis swap as positions but no scaling,
                                // since they are unit vectors.
                                string normalStr = string.Format("vn {0} {1} {2} \r\n", normal.X, normal.Z, -normal.Y);
                                fsNormal.Append(normalStr);
                                // Drops the trailing space left after the third index.
                                face = face.Substring(0, face.Length - 1);
                                fsIndices.AppendLine(face);
                            }
                        }
                    }
                    // Sections are written only after every face is processed, so all v, vt and vn
                    // lines come before the f lines that refer to them.
                    sw.WriteLine(fsVertex);
                    sw.WriteLine(sUV);
                    sw.WriteLine(fsNormal);
                    sw.WriteLine(fsIndices);
                    sw.Flush();
                    sw.Close();
                    fs.Close();
                }
            }

            // Shown once after all elements, whatever was selected or written; success is returned
            // even when no file was produced.
            TaskDialog.Show("验证", "当前用户还未登录，请先登录后再使用。");

            return Result.Succeeded;
        }

        /// <summary>
        /// Cross product of the edges p2-p1 and p3-p1, normalised, so its direction follows the
        /// vertex order and swapping p2 with p3 flips it. For (0,0,0), (1,0,0), (0,1,0) the result
        /// is (0,0,1).
        /// </summary>
        private XYZ GetNormal(XYZ p1, XYZ p2, XYZ p3)
        {
            XYZ vEC = p2 - p1;
            XYZ vED = p3 - p1;
            return vEC.CrossProduct(vED).Normalize();
        }
    }
}
