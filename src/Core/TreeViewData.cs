/*
 * Plain data holder with string properties for one tree node (ids, names, classification, type and
 * part code), with no behavior.
 */
namespace IXRONO.Core
{
    public class TreeViewData
    {
        public string ClanId { get; set; }
        public string ClanName { get; set; }
        public string TheonlyId { get; set; }
        public string YsLbId { get; set; }

        public string YsClassification { get; set; }

        public string YsType { get; set; }

        public string Partscode { get; set; }

    }
}
