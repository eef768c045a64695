/*
 * Adds further CaUtils helpers working on the active Inventor document and on plain values. A
 * named lighting style is created on demand with three point lights and activated, angles are
 * converted between degrees and radians, and file or path names are made valid by swapping
 * forbidden characters for underscores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Runtime.InteropServices;

using System.Security.Cryptography;

using System.Drawing;
using Inventor;
using System.IO;
using SyneLor.Globals;
using Path = System.IO.Path;


namespace MinoVia.AutoGenerate.Common
{
    internal partial class CaUtils
    {
        public static System.Drawing.Bitmap CreateHelpImage(Camera camera, int width, int height, int originWith, int originHeight, System.Drawing.Color background, String imageFile)
        {
            System.Drawing.Bitmap bmp = null;
            return bmp;
        }

        public static void AdjustCamera()
        {
        }
        
        /// <summary>
        /// Looks up a lighting style by a fixed name in the active part or assembly, chosen by
        /// isAssembly; if the lookup throws, the style is created with three view-relative point
        /// lights and shadow settings and made the active style. An existing style is left as is
        /// and not activated here. Any failure, including an active document of the other type,
        /// returns false; otherwise true.
        /// </summary>
        public static bool SetLightingStyle(bool isAssembly = false)
        {
            try
            {
                LightingStyles styles = null;
                AssemblyDocument assDoc = null;
                PartDocument partDoc = null;
                if (isAssembly)
                {
                    assDoc = CaAddInGlobals.ActiveDocument as AssemblyDocument;
                    styles = assDoc.LightingStyles;
                } else
                {                    
                    partDoc = CaAddInGlobals.ActiveDocument as PartDocument;
                    styles = partDoc.LightingStyles;
                }
                
                LightingStyle defaultStyle = null;
                
                try
                {
                    // The indexer throws for an unknown name, which is how a missing style is
                    // detected.
                    defaultStyle = styles["Kameleon"];
                }
                catch (Exception)
                {
                    defaultStyle = styles.Add("Kameleon");

                    Light light1 = defaultStyle.Lights.Add(LightTypeEnum.kPointLight);
                    Light light2 = defaultStyle.Lights.Add(LightTypeEnum.kPointLight);
                    Light light3 = defaultStyle.Lights.Add(LightTypeEnum.kPointLight);
                    List<Light> l = new List<Light>();
                    l.Add(light1);
                    l.Add(light2);
                    l.Add(light3);
                    // All three lights get the same settings; only their directions differ below.
                    foreach (Light light in l)
                    {
                        light.LightDefinitionType = LightDefinitionTypeEnum.kViewLightDefinition;
                        light.ConstantAttenuation = 1;
                        light.Intensity = 1;
                        light.QuadraticAttenuation = 0;
                        light.SpotLightCutoffAngle = 0.5;
                        light.SpotLightFalloff = 0.5;
                        light.SpotLightInnerAngle = 0.30000001192092896;
                        light.LinearAttenuation = 0;

                        light.Position = CaAddInGlobals.Application.TransientGeometry.CreatePoint(0, 0, 0);
                        
                        light.Color = CaAddInGlobals.Application.TransientObjects.CreateColor(179, 182, 205);
                        light.Color = CaAddInGlobals.Application.TransientObjects.CreateColor(255, 255, 255);
      
                        light.On = true;
                    }


                    Light lgt = light1;
                    
                    lgt.Direction = CaAddInGlobals.Application.TransientGeometry.CreateVector(-0.30593399230627694, -0.3420201433256687, -0.8884968283066811);



                    lgt = light2;
                    
                    lgt.Direction = CaAddInGlobals.Application.TransientGeometry.CreateVector(-0.482087, 0.642788, 0.595328);

                    lgt = light3;
                    
                    // light3 shines straight along -Z.
                    lgt.Direction = CaAddInGlobals.Application.TransientGeometry.CreateVector(0, 0, -1);
                    defaultStyle.Ambience = 0.4000000059604645;
                    defaultStyle.AmbientShadowIntensity = 50;
                    defaultStyle.Brightness = 0.5;
                    defaultStyle.ShadowDensity = 50;
                    defaultStyle.ShadowDirection = ShadowDirectionEnum.kShadowDirectionTopRight;
                    defaultStyle.ShadowSoftness = 50;
                    if (isAssembly)
                    {
                        assDoc.ActiveLightingStyle = defaultStyle;
                    } else
                    {
                        partDoc.ActiveLightingStyle = defaultStyle;
                    }
                    
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// DegreeToRadian(180) returns π; RadianToDegree is its inverse, turning π back into 180.
        /// </summary>
        public static double DegreeToRadian(double angle)
        {
           return Math.PI * angle / 180.0;
        }
        public static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        /// <summary>
        /// Replaces each character that is invalid in a file name, or in a path when isPath is
        /// true, with '_', then collapses runs of underscores into one, so "a:b*?c" becomes
        /// "a_b__c" and then "a_b_c"; underscores already in the name are collapsed too. fileName
        /// must not be null.
        /// </summary>
        public static string getValidFileName(string fileName, bool isPath=false)
        {
                        
            char[] invalids = Path.GetInvalidFileNameChars();
            if (isPath)
            {
                invalids = Path.GetInvalidPathChars();
            }
            while (fileName.IndexOfAny(invalids) > -1)
            {
                foreach (char c in invalids)
                {
                    if (fileName.IndexOf(c) > -1)
                        fileName = fileName.Replace(c, '_');
                }
            }
            // A single Replace is not enough, since it turns "___" into "__"; the loop repeats
            // until no double underscore is left.
            while (fileName.Contains("__"))
            {
                fileName = fileName.Replace("__", "_");
            }
            return fileName;
        }
    }
}
