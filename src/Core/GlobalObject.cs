using System.Collections.Generic;

namespace IXRONO.Core
{
    /// <summary>
    /// 登录后的全局状态：项目编码库（编码 -> 名称）、当前项目、导出选项
    /// </summary>
    public class GlobalObject
    {
        public static Dictionary<string, string> codeMap = new Dictionary<string, string>();
        public static string projectId = "";
        public static bool isExportSelect = false;
    }
}
