/*
 * Tests for a bridge through which native code drives the host's rule add-in using raw COM
 * interface pointers: activation, rule checks, enabling and disabling rules, delayed running,
 * resolving dependencies and refusing objects of the wrong type.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.iLogic.Automation.Inventor;
using Inventor;
using TalveLor;
using Xunit;

namespace Tests
{
    public class Part011TalveLorTests
    {
        [Fact]
        public void Part011_Interop_ActivatesEnablesAndRunsADocumentsRules()
        {
            var server = new Autodesk.Inventor.Interop.InventorServer();
            var doc = server.Documents.Add(DocumentTypeEnum.kPartDocumentObject, "", true);
            var addIn = (AutomationAddIn)server.ApplicationAddIns.ItemById["{3BDD8D79-2179-4B11-8A5A-257B1C0263AC}"];
            // RunCount on the returned rule shows how many times the bridge made it run.
            var rule = addIn.iLogicService.AddRule(doc, "R1", "Parameter(\"A\", \"B\") = 1");
            // GetIUnknownForObject yields the same kind of IUnknown pointers that native callers
            // pass in.
            IntPtr pServer = Marshal.GetIUnknownForObject(server), pDoc = Marshal.GetIUnknownForObject(doc);

            var interop = new ILogicAutomationInterop(pServer);
            interop.Activate();
            Assert.True(addIn.Activated);
            Assert.True(interop.HasRules(pDoc));
            // A pointer to a plain object, not a document, yields false.
            Assert.False(interop.HasRules(Marshal.GetIUnknownForObject(new object())));
            // The entry point that native code calls hands the answer on.
            Assert.Equal(true, typeof(TalveLorAsssembly).Assembly.GetType("TalveLor.InteropModule").GetMethod("HasRules", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { pServer, pDoc }));

            interop.DisableRules();
            interop.RunRules(pDoc);
            // While rules are disabled, RunRules does not run them.
            Assert.Equal(0, rule.RunCount);
            interop.EnableRules();
            interop.RunRules(pDoc);
            Assert.Equal(1, rule.RunCount);

            interop.EnterDelayedRuleRunningMode();
            interop.RunRules(pDoc);
            Assert.Equal(1, rule.RunCount);
            interop.ExitDelayedRuleRunningMode(true);
            // Delayed mode holds the run back, and leaving it with true runs it once.
            Assert.Equal(2, rule.RunCount);

            interop.Deactivate();
            Assert.False(addIn.Activated);
        }

        [Fact]
        public void Part011_ResolveFindsADependencyBesideTheBridge()
        {
            var args = new ResolveEventArgs("AdiCtShortcut, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null");
            // The resolver locates the named assembly beside the bridge from its full display
            // name.
            Assert.Equal("AdiCtShortcut", TalveLorAsssembly.ResolveEventHandler(null, args).GetName().Name);
        }

        [Fact]
        public void Part011_Interop_RejectsAnObjectThatIsNoServer()
        {
            // A server of a different type from the expected one is refused, and the message names
            // the type that was expected.
            var ex = Assert.Throws<TalveLor.Exceptions.IncompatibleApplicationRuntimeException>(() => new ILogicAutomationInterop(Marshal.GetIUnknownForObject(new InventorServer())));
            Assert.Contains("Inventor.InventorServer", ex.Message);
        }
    }
}
