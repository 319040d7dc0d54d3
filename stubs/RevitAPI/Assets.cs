// Stand-in for Revit's API: rendering assets and their properties, read from a model's AppearanceAssetElement.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Utility;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.Utility
{
    /// <summary>
    /// Builds a rendering Asset tree from an element's JSON. GetRenderingAsset clones the stored
    /// asset, so each call gives a new tree, and From turns every node and its connected properties
    /// into property objects.
    /// </summary>
    public enum AssetType
    {
        Appearance = 4, Structural, Thermal
    }

    public enum AssetPropertyType
    {
        APT_Unknown, APT_Boolean, APT_Enum, APT_Integer, APT_Float, APT_Double, APT_DoubleArray2d, APT_DoubleArray3d, APT_DoubleArray4d,
        APT_Double44, APT_String, APT_Time, APT_Distance, APT_Asset, APT_Reference, APT_Int64, APT_UInt64, APT_List, APT_FloatArray,
        Unknown = APT_Unknown, Boolean = APT_Boolean, Integer = APT_Integer, Double = APT_Double, DoubleArray4d = APT_DoubleArray4d,
        String = APT_String, Distance = APT_Distance, Asset = APT_Asset, Reference = APT_Reference, List = APT_List
    }

    public class AssetProperty
    {
        internal List<AssetProperty> connected = new List<AssetProperty>();
        public string Name { get; internal set; }
        public AssetPropertyType Type { get; internal set; }
        public int NumberOfConnectedProperties => connected.Count;
        public IList<AssetProperty> GetAllConnectedProperties() => connected.ToList();

        internal static AssetProperty From(JToken j)
        {
            AssetProperty p;
            JToken v = j["value"];
            // Only Asset, Boolean and Double4 are recognized here; any other type, numbers
            // included, becomes a string property, whereas Revit gives integer, double and
            // distance values their own property classes.
            switch ((string)j["type"])
            {
                case "Asset":
                    var a = new Asset { LibraryName = (string)j["library"] ?? "" };
                    a.props.AddRange((j["props"] ?? new JArray()).Select(From));
                    p = a;
                    break;
                case "Boolean":
                    p = new AssetPropertyBoolean { Value = (bool)v };
                    break;
                case "Double4":
                    p = new AssetPropertyDoubleArray4d { Value = v.Select(d => (double)d).ToArray() };
                    break;
                default:
                    p = new AssetPropertyString { Value = (string)v };
                    break;
            }
            p.Type = p is Asset ? AssetPropertyType.APT_Asset : p is AssetPropertyBoolean ? AssetPropertyType.APT_Boolean :
                p is AssetPropertyDoubleArray4d ? AssetPropertyType.APT_DoubleArray4d : AssetPropertyType.APT_String;
            p.Name = (string)j["name"] ?? "";
            p.connected.AddRange((j["connected"] ?? new JArray()).Select(From));
            return p;
        }
    }

    public class Asset : AssetProperty
    {
        internal List<AssetProperty> props = new List<AssetProperty>();
        public string LibraryName { get; internal set; }
        public int Size => props.Count;
        public AssetProperty this[int i] => props[i];
    }

    public class AssetPropertyString : AssetProperty
    {
        public string Value { get; set; }
    }

    public class AssetPropertyBoolean : AssetProperty
    {
        public bool Value { get; set; }
    }

    public class AssetPropertyInteger : AssetProperty
    {
        public int Value { get; set; }
    }

    public class AssetPropertyDouble : AssetProperty
    {
        public double Value { get; set; }
    }

    public class AssetPropertyDistance : AssetPropertyDouble
    {
    }

    public class AssetPropertyDoubleArray2d : AssetProperty
    {
        public double[] Value { get; set; }
    }

    public class AssetPropertyDoubleArray4d : AssetProperty
    {
        public double[] Value { get; set; }
    }

    public class AssetPropertyList : AssetProperty
    {
        /// <summary>
        /// Always empty in this stub, unlike Revit, which returns the list's items.
        /// </summary>
        public IList<AssetProperty> GetValue() => new List<AssetProperty>();
    }

    public class AssetSet : IEnumerable
    {
        internal List<Asset> items = new List<Asset>();
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}

namespace Autodesk.Revit.DB
{
    public class AppearanceAssetElement : Element
    {
        public Asset GetRenderingAsset()
        {
            var j = (JObject)(json["asset"]?.DeepClone() ?? new JObject());
            j["type"] = "Asset";
            return (Asset)AssetProperty.From(j);
        }
    }
}
