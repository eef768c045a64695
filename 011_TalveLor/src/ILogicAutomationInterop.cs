/*
 * Wraps a raw Inventor server COM pointer and exposes the iLogic automation add-in's rule service
 * through a few plain calls. The constructor turns the IUnknown pointer into an InventorServer
 * object, throwing if it is of another type, then looks up the automation add-in once and caches
 * it. Every public method after that goes through that add-in's iLogicService. Activate first
 * writes a listing of the service's public members to the error log, then activates the add-in.
 */
using TalveLor;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.Inventor.Interop;

namespace TalveLor
{
    public class ILogicAutomationInterop
    {
        // Constructors.
        public ILogicAutomationInterop(System.IntPtr inventorServer)
        {
            // GetObjectForIUnknown throws on a zero pointer; the result is then tested with as, so
            // an object of the wrong type gives null instead of a cast exception.
            var applicationObject = Marshal.GetObjectForIUnknown(inventorServer);

            this.inventorApplication = applicationObject as Autodesk.Inventor.Interop.InventorServer;

            if (inventorApplication == null)
                throw new Exceptions.IncompatibleApplicationRuntimeException(System.String.Format("Instance of InvetorServer type was expected but an instance of {0} type was passed. The Instance of InventorServer could not be retrieved.", applicationObject.GetType()));

            this.automationAddIn = this.GetAutomationAddIn();
        }

        #region Public interface.
        // Public methods.
        public void Activate()
        {
            // The member listing is logged on every Activate call, before the add-in itself is
            // activated.
            this.EnumerateAutomationAPI();
            this.automationAddIn.Activate();
        }

        public void Deactivate()
        {
            this.automationAddIn.Deactivate();
        }

        public System.Boolean HasRules(System.IntPtr inventorDocumentObject)
        {
            // The document pointer is converted on each call and passed as dynamic, so the
            // service's HasRules overload is bound at run time against the document's actual type.
            dynamic inventorDocument = Marshal.GetObjectForIUnknown(inventorDocumentObject);

            return this.automationAddIn.iLogicService.HasRules(inventorDocument);
        }

        public void EnableRules()
        {
            // The flag is set on the service object, not on a particular document.
            this.automationAddIn.iLogicService.EnableRuleInterpreter = true;
        }

        public void DisableRules()
        {
            this.automationAddIn.iLogicService.EnableRuleInterpreter = false;
        }

        public void RunRules(System.IntPtr inventorDocumentObject)
        {
            dynamic inventorDocument = Marshal.GetObjectForIUnknown(inventorDocumentObject);

            this.automationAddIn.iLogicService.RunRules(inventorDocument);
        }

        public void EnterDelayedRuleRunningMode()
        {
            // Pairs with ExitDelayedRuleRunningMode, whose runRules argument is handed straight to
            // the service.
            this.automationAddIn.iLogicService.EnterDelayedRuleRunningMode();
        }

        public void ExitDelayedRuleRunningMode(System.Boolean runRules)
        {
            this.automationAddIn.iLogicService.ExitDelayedRuleRunningMode(runRules);
        }
        #endregion
        private Autodesk.iLogic.Automation.Inventor.AutomationAddIn GetAutomationAddIn()
        {
            // The as cast yields null when the item found under this id is not an AutomationAddIn.
            return this.inventorApplication.ApplicationAddIns.ItemById["{3BDD8D79-2179-4B11-8A5A-257B1C0263AC}"] as Autodesk.iLogic.Automation.Inventor.AutomationAddIn;
        }

        // Private data members.
        private Autodesk.Inventor.Interop.InventorServer inventorApplication = null;
        private Autodesk.iLogic.Automation.Inventor.AutomationAddIn automationAddIn = null;

        // Private methods.
        private void EnumerateAutomationAPI()
        {
            // Held as dynamic so that GetType is called on the runtime service object.
            dynamic automationObject = this.automationAddIn.iLogicService;

            System.Type automationServiceType = automationObject.GetType();

            // This fallback header survives only when the type reference is null.
            System.String metadataDescription = "== <unknown type name> ==";

            if (System.Object.ReferenceEquals(automationServiceType, null) == false)
                metadataDescription = System.String.Format("---- {0} ----", automationServiceType.FullName);

            // The parameterless GetMembers returns public members only.
            System.Reflection.MemberInfo[] metaElements = automationServiceType.GetMembers();

            System.Collections.Generic.List<System.String> metaDataCollection = new System.Collections.Generic.List<System.String>();

            metaDataCollection.Add(metadataDescription);

            // Each member becomes one entry, for example a method named RunRules is written as
            // "<Method> RunRules".
            foreach (System.Reflection.MemberInfo metaElement in metaElements)
                metaDataCollection.Add(System.String.Format("<{0}> {1}", metaElement.MemberType, metaElement.Name));

            // The header is logged first, then one LogError call per member entry.
            ErrorLoggingService errorService = ErrorLoggingService.Instance;

            foreach (System.String metaDataEntry in metaDataCollection)
                errorService.LogError(metaDataEntry);
        }
    }
}
