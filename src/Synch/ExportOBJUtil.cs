using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;

namespace IXRONO.Synch
{
    public class ExportOBJUtil
    {
        /// <summary>
        /// 构件的所有面（模型坐标），实例取其 GetInstanceGeometry
        /// </summary>
        public static List<Face> GetFace(Element element)
        {
            List<GeometryObject> objects = new List<GeometryObject>();
            RecursionObject(element.get_Geometry(new Options() { DetailLevel = ViewDetailLevel.Fine, ComputeReferences = true }), ref objects);
            List<Face> faces = new List<Face>();
            foreach (GeometryObject obj in objects)
            {
                faces.AddRange(ObjToFace(obj));
            }
            return faces;
        }

        /// <summary>
        /// 展开几何：实例替换为其几何中的对象
        /// </summary>
        public static void RecursionObject(GeometryElement geometry, ref List<GeometryObject> objects)
        {
            if (geometry == null)
            {
                return;
            }
            foreach (GeometryObject obj in geometry)
            {
                if (obj is GeometryInstance)
                {
                    RecursionObject((obj as GeometryInstance).GetInstanceGeometry(), ref objects);
                }
                else
                {
                    objects.Add(obj);
                }
            }
        }

        public static List<Face> ObjToFace(GeometryObject obj)
        {
            List<Face> faces = new List<Face>();
            Solid solid = obj as Solid;
            if (solid != null)
            {
                foreach (Face face in solid.Faces)
                {
                    faces.Add(face);
                }
            }
            return faces;
        }

        /// <summary>
        /// 文档标题（去掉扩展名）
        /// </summary>
        public static string GetFileName(Document doc)
        {
            string title = doc.Title;
            return title.Contains(".") ? title.Substring(0, title.LastIndexOf('.')) : title;
        }

        public static void CreateFolder(string path, string name)
        {
            Directory.CreateDirectory(Path.Combine(path, name));
        }
    }
}
