/*
 * Property bag for activation data: an integer type plus strings named licenceId, mac, mb, cpu,
 * other, versionNumber and createDate.
 */
namespace IXRONO.Core
{
    public class ActivationSoftware
    {
        public int type { set; get; }

        public string licenceId { set; get; }

        public string mac { set; get; }

        public string mb { set; get; }

        public string cpu { set; get; }

        public string other { set; get; }

        public string versionNumber { set; get; }
        public string createDate { set; get; }
    }
}
