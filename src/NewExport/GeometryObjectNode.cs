/*
 * Wraps one Revit geometry object in a node whose reference is set once at construction.
 */
using Autodesk.Revit.DB;

namespace IXRONO.NewExport
{
    public class GeometryObjectNode
    {
        public GeometryObject GeometryObject { get; private set; }
        public GeometryObjectNode(GeometryObject geometryObject)
        {
            GeometryObject = geometryObject;
        }
    }
}
