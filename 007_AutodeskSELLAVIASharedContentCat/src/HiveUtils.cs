/*
 * Prepares this process's environment before native components load. SetProductInfo writes two
 * fixed product variables. SetRealDWGPath asks an engine manager for the installed RealDWG engine
 * and publishes its folder through REALDWG_PATH and PATH. Environment.SetEnvironmentVariable
 * changes only this process and the children it starts later.
 */
using GalveLin;
using Autodesk.SELLAVIASharedContent.Constants;
using System;
using System.Runtime.InteropServices;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public static class HiveUtils
    {
        public static void SetProductInfo()
        {
            Environment.SetEnvironmentVariable("PRODUCT_LINE_CODE", "CIV3D");
            Environment.SetEnvironmentVariable("PRODUCT_NAME", "Autodesk Infrastructure Parts Editor");
        }

        /// <summary>
        /// Returns true only when the engine reports Installed, its location is non-empty and both
        /// variables are written; otherwise it returns false, and an exception's message is printed
        /// to the console first.
        /// </summary>
        public static bool SetRealDWGPath()
        {
            try
            {
                CEngineManager engMgr = Wrapper.GetEngineManager("CIV3D", ProductConstants.kMainName_ReleaseYear, "en-US");
                CEngineInformation engInfo = engMgr.ConstructRequiredEngine2(eEngineType.RealDWG, 26, 0);
                if (engInfo.QueryStatus() != eEngineStatus.Installed)
                    return false;

                string strRealdwgPath = engInfo.QueryLocation();
                if (string.IsNullOrEmpty(strRealdwgPath))
                    return false;
                Environment.SetEnvironmentVariable("REALDWG_PATH", strRealdwgPath);

                string strPath = Environment.GetEnvironmentVariable("PATH");
                if (!string.IsNullOrEmpty(strPath))
                {
                    // The engine folder goes in front so it is searched before existing entries.
                    // For example, location D:\R and PATH C:\x give D:\R;C:\x on Windows, and an
                    // empty PATH becomes just D:\R.
                    strPath = strRealdwgPath + System.IO.Path.PathSeparator + strPath;
                }
                else
                {
                    strPath = strRealdwgPath;
                }
                Environment.SetEnvironmentVariable("PATH", strPath);
            }
            catch (ExternalException e)
            {
                Console.WriteLine("Code: " + e.ErrorCode.ToString() + ", Message: " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: \"" + e.Message + "\"");
                return false;
            }
            return true;
        }
    }
}
