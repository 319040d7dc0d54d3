/*
 * Plain mutable holder for one material's appearance values, where every property passes straight
 * through to its backing field with no validation.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IXRONO.Core
{
    public class MaterialSubSet
    {
        /// <summary>
        /// The array is stored and returned by reference, so later changes the caller makes to it
        /// show up here, and its length is never checked.
        /// </summary>
        private float[] color;
        public float[] Color
        {
          get
          {
            return this.color;
          }

          set
          {
            this.color = value;
          }
        }
        private string name;
        public string Name
        {
          get
          {
            return this.name;
          }

          set
          {
            this.name = value;
          }
        }
        private string materialFileName;
        public string MaterialFileName
        {
          get
          {
            return this.materialFileName;
          }

          set
          {
            this.materialFileName = value;
          }
        }
        /// <summary>
        /// No range is enforced on shininess or smoothness, so any float, including negative
        /// values, is kept as given.
        /// </summary>
        private float shininess;
        public float Shininess
        {
          get
          {
            return this.shininess;
          }

          set
          {
            this.shininess = value;
          }
        }
        private float smoothness;
        public float Smoothness
        {
          get
          {
            return this.smoothness;
          }

          set
          {
            this.smoothness = value;
          }
        }
        public MaterialSubSet() : base()
        {
        }
    }
}
