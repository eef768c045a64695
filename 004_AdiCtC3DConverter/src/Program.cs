using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AdiCtC3DConverter
{
    /// <summary>
    /// this is the main console application contains all the necessary codes to generate an AutoCAD Plant 3D Content (.content) file
    /// or catalog from given part family content files
    /// </summary>
    /// 
    class Program
    {
        /// <summary>
        /// The converter takes the mode as its first parameter. 
        /// If there are not enough parameters or the mode is unknown we print the command line instructions and exit
        /// if it is -content we understand that this to be content generation mode. We would require the input file path, the destination path and the content file name to be provided as the second, third and fourth parameter respectively
        /// if it is -catalog we understand that this to be catalog generation mode. We would require input folder path , the output folder path, the name of the catalog, the specification to be converted 
        /// and the catalog unit (mm or in) to be provided as the second , third, fourth, fifth and sixth parameter respectively
        /// The fifth parameter can be specified as " " if we want to export all the specifications (for ex : -catalog "input folder" "output folder" "output catalog name" "" in )
        /// the return values are : 0 for success, 1 for error, 2 for errors in catalog generation and 3 for success with addional warnings
        /// If there are any errors in catalog conversion then AdiCtC3DConversionService.ErrorList would contain the errors 
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        [STAThread]
        static int Main(string[] args)
        {
            // Only the first argument is checked against the mode strings, so a single argument of
            // any kind falls through to the help text and exit code 1.
            if (args.Length > 1)
            {
 
                // Mode matching is ordinal and case-sensitive, so "-Content" or "-CATALOG" reach
                // the help branch.
                if (string.Equals(args[0], "-content"))
                {

                    // We would be expecting only 3 parameters after the mode (4 in total) for content generation , the input file path,
                    // the output folder path and the content file name; any error would result in the console exiting with a 1
                    if (args.Length != 4)
                    {
                        return 1;
                    }

                    // Extract the input path and the output folder
                    var sourceFolder = args[1];
                    var outputFolder = args[2];

                    // CreateDirectory does nothing when the folder already exists, so no existence
                    // check is needed here.
                    Directory.CreateDirectory(outputFolder);
                    // args[3] is the content file name, written into the output folder.
                    if (AdiCtC3DConversionService.Convert2Content(sourceFolder, outputFolder, args[3]))
                    {
                        System.Console.WriteLine("The Catalog Content Has been created successfully at {0}", outputFolder);
                        return 0;
                    }
                    else
                    {
                        System.Console.WriteLine("There has been some error in Catalog Content Creation");
                        // A failed content conversion returns 2, the same code the catalog mode
                        // uses for errors found during catalog generation.
                        return 2;
                    }


                }
                else if (string.Equals(args[0], "-catalog"))
                {
                    // We would be expecting at least 3 parameters after the mode for catalog generation, the input folder path,
                    // the output folder path and the catalog name; any error would result in the console exiting with a 1
                    if (args.Length < 4)
                    {
                        return 1;
                    }

                    // Extract the folder path for the input folder where we have all the existing json content
                    var sourceFolder = args[1];

                    var outputFolder = args[2];
                    var catalogName = args[3];

                    List<string> selectedSpecList = new List<string>();

                    // The part family list is optional; an empty or blank fifth argument leaves
                    // the list empty, which means every piping family is exported.
                    if (args.Length > 4)
                    {
                        // Split the selected part family list got as the input by commas 
                        selectedSpecList.AddRange(args[4].Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries));
                    }

                    // Any unit other than exactly "in" is treated as metric, including "mm", "MM"
                    // or a typo.
                    var catalogUnit = "in";

                    if (args.Length > 5)
                    {
                        // Extract the unit of the catalog if not provided the default value would be taken.
                        catalogUnit = args[5];
                    }
                    List<string> selectedFiles = new List<string>();

                    // The search is recursive, so .ACItem files in every subfolder of the source
                    // folder are considered.
                    string[] fileArray = Directory.GetFiles(sourceFolder, "*.ACItem", SearchOption.AllDirectories);
                    foreach (string file in fileArray)
                    {
                        // A new instance per file keeps data from one file out of the next.
                        Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.JSONPartFamily sourcePartFamily = new Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.JSONPartFamily();
                        try
                        {
                            sourcePartFamily.ReadFromFile(file);
                            // Files that fail to read or lack a PartContentDomain entry throw and
                            // are skipped silently by the empty catch, so they never reach the
                            // selected list.
                            if (sourcePartFamily.EmbeddedData["PartContentDomain"].ToString() == "Piping")
                            {
                                // Ids are compared exactly and case-sensitively against the split
                                // list, so "a, b" and "a,b" select the same families.
                                if (selectedSpecList.Count == 0 || selectedSpecList.Contains(sourcePartFamily.PartFamilyId.ToString()))
                                {
                                    // Add the file to the list to be part of the catalog generation process only if the selected spec list is empty (all Spec need to be exported) or 
                                    // if the selected spec list contains the PartFamilyId corresponding the part family described through this file
                                    selectedFiles.Add(file);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                    if (!Directory.Exists(outputFolder))
                        Directory.CreateDirectory(outputFolder);
                    // The log is written beside the source files rather than in the output folder,
                    // named after the catalog, for example "MyCat.Export.Log.html".
                    AdiCtC3DConversionService.LogFilePath = System.IO.Path.Combine(sourceFolder, catalogName+ ".Export.Log.html"); 
                    // The selected list may be empty, for example when no family id matched, and
                    // is still passed to the conversion.
                    if (AdiCtC3DConversionService.Convert2Catalog(selectedFiles.ToArray(), outputFolder, catalogName, catalogUnit == "in" ? "Imperial" : "Metric"))
                    {
                        // A true result can still carry collected errors, which are reported as
                        // code 2 rather than success.
                        if (AdiCtC3DConversionService.ErrorList.Count == 0)
                        {
                            if (!AdiCtC3DConversionService.HasAdditionalWarnings)
                            {
                                System.Console.WriteLine("The Catalog has been created successfully at {0}", outputFolder);
                                return 0;
                            }
                            else
                            {
                                System.Console.WriteLine("The Catalog has been created successfully at {0} with warnings", outputFolder);
                                return 3;
                            }
                        }
                        else
                        {
                            System.Console.WriteLine("There has been some errors in the Catalog Creation");
                            return 2;
                        }
                    }
                    else
                    {
                        // A false result from the conversion prints nothing and returns 1.
                        return 1;
                       
                    }




                }
                else
                {
                    // in case we hit here it means that mode specified is neither of -catalog or -content we hence fill exit the application and return with a 1 indicating an error
                    PrintHelp();
                    return 1;
                }
            }
            else
            {
                //Not enough number of parameters we print the command line instructions and exit
                PrintHelp();
                return 1;

            }

        }

        static void PrintHelp()
        {
            System.Console.WriteLine("============== Export single .content file ==============");
            System.Console.WriteLine("AdiCtC3DConverter -content parameter1 parameter2 parameter3");
            System.Console.WriteLine(" parameter1: single json file path");
            System.Console.WriteLine(" parameter2: output folder");
            System.Console.WriteLine(" parameter3: .content file name");
            System.Console.WriteLine("============== Export pressure pipe catalog ==============");
            System.Console.WriteLine("AdiCtC3DConverter -catalog parameter1 parameter2 parameter3 parameter4 parameter5");
            System.Console.WriteLine(" parameter1: source catalog folder");
            System.Console.WriteLine(" parameter2: output folder");
            System.Console.WriteLine(" parameter3: output catalog name");
            System.Console.WriteLine(" parameter4: selected part family list seperated by comma");
            System.Console.WriteLine(" parameter5: unit, in for imperial or mm for metric");
        }


    }
}
