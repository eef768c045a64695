/*
 * Checks for exactly three arguments and passes workbook, sheet and output path to the
 * SchemaXlsx2Json constructor; otherwise it prints usage and returns 1.
 */
using System;

namespace Autodesk.SELLAVIASharedContent.AdiCtSchemaXlsx2Json
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: AdiCtSchemaXlsx2Json <workbook.xlsx> <sheet> <output.json>");
                return 1;
            }
            new SchemaXlsx2Json(args[0], args[1], args[2]);
            return 0;
        }
    }
}
