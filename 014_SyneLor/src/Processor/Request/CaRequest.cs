/*
 * Base class for an operation run through an Inventor change definition. Register keeps the
 * definition and hooks its OnReplay event. Each Execute call creates a new change processor, hooks
 * its OnExecute and OnTerminate events and runs it on a document. Inventor then calls OnExecute,
 * which hands the work to the subclass's OnCommit, and OnTerminate, which unhooks and drops the
 * processor. Replay starts from OnReplay instead; when it ends, RequestContext is cleared. Dispose
 * unregisters the request and deletes its definition.
 */
using System;
using System.Runtime.InteropServices;

using Inventor;

using SyneLor.Globals;

namespace SyneLor.Processor.Request
{
    public abstract class CaRequest : IDisposable
    {
        public abstract string GetInternalName();

        public abstract string GetCommandName();

        public bool IsTransact
        {
            set { this.isTransact = value; }
            get { return this.isTransact; }
        }

        public object RequestContext { get; set; }

        public void Register(ChangeDefinition changeDef)
        {
            this.changeDef = changeDef;
            // The delegates are kept in fields because removing a COM event handler needs the same
            // delegate instance that was added.
            this.onReplayDelegate = new ChangeDefinitionSink_OnReplayEventHandler(this.OnReplay);
            this.onExecuteDelegate = new ChangeProcessorSink_OnExecuteEventHandler(this.OnExecute);
            this.onTerminateDelegate = new ChangeProcessorSink_OnTerminateEventHandler(this.OnTerminate);

            ComAwareEventInfo evnt = new ComAwareEventInfo(typeof(ChangeDefinitionSink_Event), "OnReplay");
            evnt.AddEventHandler(this.changeDef, this.onReplayDelegate);
        }

        /// <summary>
        /// A second call skips both steps, since each one checks for null first.
        /// </summary>
        public void UnRegister()
        {
            if (this.changeDef != null)
            {
                ComAwareEventInfo evnt = new ComAwareEventInfo(typeof(ChangeDefinitionSink_Event), "OnReplay");
                evnt.RemoveEventHandler(this.changeDef, this.onReplayDelegate);

                this.changeDef.Delete();
                this.changeDef = null;
            }

            this.DeinitChangeProcessor();
        }

        /// <summary>
        /// Register must come first: without a change definition the processor cannot be created,
        /// and the exception is caught so false is returned. Merging is requested only when at
        /// least one committed transaction exists.
        /// </summary>
        public bool Execute(Document document, bool bGlobalChangeProc = false, bool bMergeWithPrevious = false)
        {
            bool sucess = true;

            try
            {
                this.InitChangeProcessor();

                if (bGlobalChangeProc)
                {
                    this.changeProcessor.GlobalChangeProcess = true;
                }

                if (bMergeWithPrevious)
                {
                    TransactionManager transactionManager = CaAddInGlobals.Application.TransactionManager;

                    if (transactionManager.CommittedTransactions.Count > 0)
                    {
                        this.changeProcessor.MergeWithPrevious = true;
                    }
                }

                // Transact follows IsTransact, which is false unless a caller sets it.
                this.changeProcessor.Transact = this.isTransact;
                this.changeProcessor.Execute(document);
            }
            catch (Exception)
            {
                sucess = false;
            }

            return sucess;
        }

        public void Dispose()
        {
            this.UnRegister();
        }

        protected abstract bool OnCommit(Document document);

        /// <summary>
        /// Gives Inventor a new processor for the replay and marks it, so OnTerminate clears
        /// RequestContext afterwards.
        /// </summary>
        protected virtual void OnReplay(NameValueMap context, out ChangeProcessor resultProcessor)
        {
            this.InitChangeProcessor();

            resultProcessor = this.changeProcessor;

            this.isReplay = true;
        }

        /// <summary>
        /// The cast yields null when the document is not a Document. OnCommit's result becomes the
        /// success flag passed back to Inventor.
        /// </summary>
        protected virtual void OnExecute(_Document document, NameValueMap context, ref bool succeeded)
        {
            succeeded = this.OnCommit(document as Document);
        }

        protected virtual void OnTerminate()
        {
            this.DeinitChangeProcessor();

            if (this.isReplay)
            {
                this.RequestContext = null;
                this.isReplay = false;
            }
        }

        private void InitChangeProcessor()
        {
            this.changeProcessor = changeDef.CreateChangeProcessor();

            ComAwareEventInfo evnt = new ComAwareEventInfo(typeof(ChangeProcessorSink_Event), "OnExecute");
            evnt.AddEventHandler(this.changeProcessor, this.onExecuteDelegate);

            ComAwareEventInfo evnt2 = new ComAwareEventInfo(typeof(ChangeProcessorSink_Event), "OnTerminate");
            evnt2.AddEventHandler(this.changeProcessor, this.onTerminateDelegate);
        }

        private void DeinitChangeProcessor()
        {
            if (this.changeProcessor != null)
            {
                ComAwareEventInfo evnt = new ComAwareEventInfo(typeof(ChangeProcessorSink_Event), "OnExecute");
                evnt.RemoveEventHandler(this.changeProcessor, this.onExecuteDelegate);

                ComAwareEventInfo evnt2 = new ComAwareEventInfo(typeof(ChangeProcessorSink_Event), "OnTerminate");
                evnt2.RemoveEventHandler(this.changeProcessor, this.onTerminateDelegate);

                this.changeProcessor = null;
            }
        }

        private ChangeDefinitionSink_OnReplayEventHandler onReplayDelegate;
        private ChangeProcessorSink_OnExecuteEventHandler onExecuteDelegate;
        private ChangeProcessorSink_OnTerminateEventHandler onTerminateDelegate;
        private ChangeDefinition changeDef;
        private ChangeProcessor changeProcessor;
        /// <summary>
        /// True from OnReplay until the following OnTerminate.
        /// </summary>
        private bool isReplay = false;
        private bool isTransact = false;
    }
}
