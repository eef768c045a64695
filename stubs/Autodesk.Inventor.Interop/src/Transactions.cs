// Stand-in for the CAD host's interop assembly: transactions (with undo of the work features added inside them),
// check points, and change definitions/processors with their events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Inventor
{
    public class CheckPoint { internal int Mark; }
    public class Transactions { internal int count; public int Count => count; }

    public class Transaction
    {
        internal TransactionManager Tm; internal int Mark;
        internal string DisplayName;
        public bool MergeWithPrevious { get; set; }
        /// <summary>
        /// End only counts the commit here, and MergeWithPrevious and DisplayName have no effect.
        /// </summary>
        public void End() => Tm.CommittedTransactions.count++;
        public void Abort() => Tm.UndoTo(Mark);
    }

    public class TransactionManager
    {
        readonly List<Action> undo = new List<Action>();
        internal void Record(Action a) => undo.Add(a);
        internal void UndoTo(int mark) { while (undo.Count > mark) { undo[undo.Count - 1](); undo.RemoveAt(undo.Count - 1); } }
        public Transactions CommittedTransactions { get; } = new Transactions();
        /// <summary>
        /// The document is ignored, and global and unidentified transactions behave as ordinary
        /// ones in this stub.
        /// </summary>
        public Transaction StartTransaction(_Document Document, string DisplayName) => new Transaction { Tm = this, Mark = undo.Count, DisplayName = DisplayName };
        public Transaction StartGlobalTransaction(_Document Document, string DisplayName) => StartTransaction(Document, DisplayName);
        public Transaction _StartUnidentifiedTransaction() => StartTransaction(null, null);
        public CheckPoint SetCheckPoint() => new CheckPoint { Mark = undo.Count };
        public void GoToCheckPoint(CheckPoint CheckPoint) => UndoTo(CheckPoint.Mark);
    }

    public delegate void ChangeDefinitionSink_OnReplayEventHandler(NameValueMap Context, out ChangeProcessor ResultProcessor);
    public delegate void ChangeProcessorSink_OnExecuteEventHandler(_Document Document, NameValueMap Context, ref bool Succeeded);
    public delegate void ChangeProcessorSink_OnTerminateEventHandler();

    public interface ChangeDefinitionSink_Event { event ChangeDefinitionSink_OnReplayEventHandler OnReplay; }
    public interface ChangeProcessorSink_Event
    {
        event ChangeProcessorSink_OnExecuteEventHandler OnExecute;
        event ChangeProcessorSink_OnTerminateEventHandler OnTerminate;
    }

    public class ChangeProcessor : ChangeProcessorSink_Event
    {
        internal TransactionManager Tm;
        public event ChangeProcessorSink_OnExecuteEventHandler OnExecute;
        public event ChangeProcessorSink_OnTerminateEventHandler OnTerminate;
        public bool GlobalChangeProcess { get; set; }
        public bool MergeWithPrevious { get; set; }
        public bool Transact { get; set; }

        /// <summary>Runs the OnExecute handlers; a failed change is rolled back when Transact is set.</summary>
        public void Execute(_Document Document)
        {
            // GlobalChangeProcess and MergeWithPrevious are ignored in this stub, and handlers get
            // a new, empty context map on each call.
            var t = Transact ? Tm.StartTransaction(Document, "change") : null;
            bool ok = true;
            OnExecute?.Invoke(Document, new NameValueMap(), ref ok);
            if (t != null) { if (ok) t.End(); else t.Abort(); }
            OnTerminate?.Invoke();
        }
    }

    public class ChangeDefinition : ChangeDefinitionSink_Event
    {
        internal ChangeDefinitions Owner;
        public event ChangeDefinitionSink_OnReplayEventHandler OnReplay;
        public string InternalName { get; internal set; }
        internal string DisplayName;
        public ChangeProcessor CreateChangeProcessor() => new ChangeProcessor { Tm = Owner.Tm };
        public void Delete() => Owner.List.Remove(this);
    }

    public class ChangeDefinitions : Items<ChangeDefinition>
    {
        internal TransactionManager Tm;
        public string ClientId { get; internal set; }
        public ChangeDefinition Add(string InternalName, string DisplayName)
        {
            if (List.Any(d => d.InternalName == InternalName)) throw new ArgumentException("Change definition exists: " + InternalName);
            var d = new ChangeDefinition { Owner = this, InternalName = InternalName, DisplayName = DisplayName };
            List.Add(d);
            return d;
        }
    }

    public class ChangeManager : Items<ChangeDefinitions>
    {
        internal TransactionManager Tm;
        public ChangeDefinitions Add(string ClientId) { var d = new ChangeDefinitions { ClientId = ClientId, Tm = Tm }; List.Add(d); return d; }
    }
}
