using System.Collections.Generic;
using IXRONO.Core;
using IXRONO.Export;

namespace IXRONO.Synch
{
    /// <summary>
    /// upload.json 中的一个构件
    /// </summary>
    public class Upload
    {
        public string proId;
        public string fileId;
        public string UniqueId;
        public string name;
        public string color;
        public string cPoint;
        public string code;
        public string detailCode;
        public string areaCode;
        public string subitemCode;
        public List<InfoClass> memberInfo;
    }

    /// <summary>
    /// 分组结果：num 为组的键（材质id），count 为个数
    /// </summary>
    public class GroupCount<TKey, TCount>
    {
        public TKey num;
        public TCount count;

        public GroupCount(TKey num, TCount count)
        {
            this.num = num;
            this.count = count;
        }
    }

    public class ApiResult<T>
    {
        public int code;
        public T result;
    }

    public class PreparedUpload
    {
        public string fileChildId;
        public long start;
        public int status;
    }

    public class SceneData
    {
        public Dictionary<string, ModelData> _modeldt;
        public List<NodeData> _nodeData;
    }

    public class ModelData
    {
        public string Id;
        public string UniqueId;
        public string Code;
        public string Name;
        public ModelParameter Param;
    }

    public class ModelParameter
    {
        public string data;
    }

    public class ElementAttribute
    {
        public string AttributeName;
        public string AttributeValue;
    }

    public class JsonSceneData
    {
        public string JDBH;
    }

    public class JsonModelData
    {
        public string BH;
    }

    public class JsonTaskData
    {
        public string JDBH;
    }
}
