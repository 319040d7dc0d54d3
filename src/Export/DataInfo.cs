/*
 * Plain classes for an export payload. DataInfo holds lists of family instances, family symbols,
 * materials and levels, whose entries carry integer ids and names. Detailed properties are nested
 * as InfoClass entries, each a value with a list of InfoKV key/value pairs. No field has an
 * initializer except FamilyInstanceRgbInfo.color, so lists stay null until assigned.
 */
using System.Collections.Generic;

namespace IXRONO.Export
{
    public class DataInfo
    {
        /// <summary>
        /// All four lists are null until a caller creates them. Serializers and readers must allow
        /// for null as well as empty.
        /// </summary>
        public List<FamilyInstanceInfo> familyInstances;
        public List<FamilySymbolInfo> familySymbols;
        public List<MaterialInfo> materials;
        public List<LevelInfo> levels;
    }
    public class FamilyInstanceInfo
    {
        public int id;
        public int levelId;
        public int transparency;
        public int color;
        public int colorFilter;
        public int materialId;
        public int familySymbolId;
        public string levelName;
        public string materialFileName;
        public string modelId;
        public string familyName;
        public string familySymbolName;
        public string uniteCode;
        public string detailCode;
        public List<InfoClass> memberInfo;
    }
    /// <summary>
    /// Has the same fields as FamilyInstanceInfo, except that color is a three-element int array
    /// instead of a single int.
    /// </summary>
    public class FamilyInstanceRgbInfo
    {
        public int id;
        public int levelId;
        public int transparency;
        /// <summary>
        /// Starts as a length-3 array of zeros, so it is never null unless reassigned. Index order
        /// follows whatever writes it.
        /// </summary>
        public int[] color= new int[3];
        public int colorFilter;
        public int materialId;
        public int familySymbolId;
        public string levelName;
        public string materialFileName;
        public string modelId;
        public string familyName;
        public string familySymbolName;
        public string uniteCode;
        public string detailCode;
        public List<InfoClass> memberInfo;
    }

    /// <summary>
    /// A value plus a list of key/value details, used for instance, symbol and material properties.
    /// </summary>
    public class InfoClass
    {
        public string value;
        public List<InfoKV> info;
    }
    public class InfoKV
    {
        public string key;
        public string value;
    }
    public class FamilySymbolInfo
    {
        public int id;
        public string familySymbolName;
        public int materialId;
        public List<InfoClass> familySymbolInfo;
    }
    public class MaterialInfo
    {
        public int id;
        public string materialName;
        public List<InfoClass> materialInfo;
    }
    public class LevelInfo
    {
        public int id;
        public string name;
    }
}
