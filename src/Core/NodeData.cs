using System.Collections.Generic;

namespace IXRONO.Core
{
    /// <summary>
    /// 编码树节点；IsModel 的节点对应一个构件
    /// </summary>
    public class NodeData
    {
        public string CodeId;
        public string Name;
        public bool IsModel;
        public List<NodeData> lsNode;
    }

    public class NodeData2 : NodeData
    {
    }

    public class NodeData3 : NodeData
    {
    }

    /// <summary>
    /// 编码按 '_' 拆开的五段
    /// </summary>
    public class CodeSegments
    {
        public string N1;
        public string N2;
        public string N3;
        public string N4;
        public string N5;
    }
}
