/*
 * Searches the Inventor server's loaded add-ins for the iLogic add-in and returns its automation
 * object, or null when nothing matches. A match on either the class id string or the client id
 * counts, both compared case-insensitively, and the loop stops at the first hit.
 */
using System;
using Inventor;

namespace MinoVia.AutoGenerate
{
    public static class CaILogicAddin
    {
        public static object GetiLogicAutomation(InventorServer app)
        {
            ApplicationAddIns addIns = app.ApplicationAddIns;
            ApplicationAddIn iLogicAddIn = null;

            //find iLogic add-in by GUID
            string iLogicGuid = "{3bdd8d79-2179-4b11-8a5a-257b1c0263ac}";
            foreach (ApplicationAddIn addIn in addIns)
            {
                if (String.Equals(addIn.ClassIdString, iLogicGuid, StringComparison.OrdinalIgnoreCase) ||
                    String.Equals(addIn.ClientId, iLogicGuid, StringComparison.OrdinalIgnoreCase))
                {
                    iLogicAddIn = addIn;
                    break;
                }
            }

            //load automation interface
            if (iLogicAddIn == null)
            {
                return null;
            }
            return iLogicAddIn.Automation;
        }

    }
}
