// Stand-in for the host's rule add-in: it keeps the rules added to each document, runs them when the interpreter is
// enabled (or later, in delayed mode) and counts the runs. Also the server as part 011 names it
// (Autodesk.Inventor.Interop.InventorServer): the host's server with this add-in loaded.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Autodesk.iLogic.Automation.Inventor
{
    public class iLogicRule
    {
        public string Name { get; internal set; }
        public bool SilentOperation { get; set; }
        public bool AutomaticOnParamChange { get; set; }
        public int RunCount { get; internal set; }
    }

    public class iLogicAutomation
    {
        readonly AutomationAddIn addIn;
        readonly Dictionary<object, List<iLogicRule>> rules = new Dictionary<object, List<iLogicRule>>();
        readonly List<object> delayed = new List<object>();
        bool delay;
        internal iLogicAutomation(AutomationAddIn addIn) { this.addIn = addIn; }

        public bool EnableRuleInterpreter { get; set; } = true;

        /// <summary>
        /// RuleText is discarded in this stub, so no rule code runs; unlike iLogic, RunRules only
        /// raises each rule's RunCount.
        /// </summary>
        public iLogicRule AddRule(object Document, string RuleName, string RuleText)
        {
            if (!rules.TryGetValue(Document, out var list)) rules[Document] = list = new List<iLogicRule>();
            if (list.Any(r => r.Name == RuleName)) throw new ArgumentException("Rule exists: " + RuleName);
            var rule = new iLogicRule { Name = RuleName };
            list.Add(rule);
            return rule;
        }

        IEnumerable<iLogicRule> get_Rules(object Document) => rules.TryGetValue(Document, out var list) ? list : new List<iLogicRule>();

        public bool HasRules(object Document) => get_Rules(Document).Any();

        public void RunRules(object Document)
        {
            if (!addIn.Activated) throw new COMException("The rule add-in is not activated.");
            if (!EnableRuleInterpreter) return;
            if (delay) { delayed.Add(Document); return; }
            foreach (var r in get_Rules(Document)) r.RunCount++;
        }

        public void EnterDelayedRuleRunningMode() => delay = true;

        public void ExitDelayedRuleRunningMode(bool RunRules)
        {
            delay = false;
            var docs = delayed.Distinct().ToList();
            delayed.Clear();
            if (RunRules) foreach (var d in docs) this.RunRules(d);
        }
    }

    public class AutomationAddIn : global::Inventor.ApplicationAddIn
    {
        public AutomationAddIn()
        {
            ClassIdString = ClientId = "{3bdd8d79-2179-4b11-8a5a-257b1c0263ac}";
            iLogicService = new iLogicAutomation(this);
        }
        public bool Activated { get; private set; }
        public iLogicAutomation iLogicService { get; }
        public override object Automation => iLogicService;
        public void Activate() => Activated = true;
        public void Deactivate() => Activated = false;
    }
}

namespace Autodesk.Inventor.Interop
{
    /// <summary>The host's server with the rule add-in loaded, as a host starts it.</summary>
    public class InventorServer : global::Inventor.InventorServerObject
    {
        public InventorServer() { ApplicationAddIns.Add(new Autodesk.iLogic.Automation.Inventor.AutomationAddIn()); }
    }
}
