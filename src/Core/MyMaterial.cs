namespace IXRONO.Core
{
    public class MyMaterial
    {
        public string id;
        public string name;
        public string red;
        public string green;
        public string blue;
        public int transparency;
        public int shininess;
        public int smoothness;
        public string materialFileName;
    }
}
