using System.Collections.Generic;
using IXRONO.Core;
using IXRONO.Export;

namespace IXRONO.NewExport
{
    /// <summary>
    /// 交给 RevitCore.AddGeometry 的构件数据
    /// </summary>
    public class ComponentInfo
    {
        public string ComponentID;
        public string ModelID;
        public string pID;
        public string ComponentInfoName;
        public string materialFileName;
        public float[] point;
        public float[] rotate;
        public float[] scale;
        public int[] color;
        public int transparency;
        public float[] Vertices;
        public int[] Faces;
        public float[] Uvs;
        public int[] uvNum;
        public string uvName;
        public float[] uvColor;
        public List<InfoClass> modelAttr;
        public List<MaterialSubSet> mSubSet;
    }

    public class ComponentBaseInfo
    {
        public string componentID;
        public string modelID;
        public string componentInfoName;
        public string materialFileName;
        public List<InfoClass> modelAttr;
        public float[] specular = new float[4];
        public float[] ambient = new float[4];
        public float[] diffuse = new float[4];
        public float[] emissive = new float[4];
        public int[] color;
        public int transparency;
        public float[] point = new float[3];
        public float[] rotate = new float[3];
        public float[] scale = new float[3];
    }

    /// <summary>
    /// 族/类型树节点
    /// </summary>
    public class ComponentTree
    {
        public string id;
        public string pId;
        public string name;
    }
}
