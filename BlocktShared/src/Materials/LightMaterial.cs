/*
 * Holds lighting parameters for a material: diffuse and specular colours, a specular power and a
 * specular intensity. The parameterless constructor supplies 0.8 grey diffuse, 0.3 grey specular,
 * power 32 and intensity 0.3.
 */
using Microsoft.Xna.Framework;

namespace BlocktShared.Materials
{
    public class LightMaterial
    {
        private Vector3 diffuseColor;
        private Vector3 specularColor;
        private float specularPower;
        private float specularIntensity;

        public Vector3 DiffuseColor
        {
            get { return diffuseColor; }
            set { diffuseColor = value; }
        }

        public Vector3 SpecularColor
        {
            get { return specularColor; }
            set { specularColor = value; }
        }

        public float SpecularPower
        {
            get { return specularPower; }
            set { specularPower = value; }
        }

        public float SpecularIntensity
        {
            get { return specularIntensity; }
            set { specularIntensity = value; }
        }
        /// <summary>
        /// The Vector3(float) constructor sets all three components, so both colours are neutral
        /// greys.
        /// </summary>
        public LightMaterial() :
            this(new Vector3(0.8f),
            new Vector3(0.3f),
            32,
            0.3f)
        { }
        public LightMaterial(
            Vector3 diffuseColor,
            Vector3 specularColor,
            float specularPower,
            float specularIntensity)
        {
            this.diffuseColor = diffuseColor;
            this.specularColor = specularColor;
            this.specularPower = specularPower;
            this.specularIntensity = specularIntensity;
        }

    }
}
