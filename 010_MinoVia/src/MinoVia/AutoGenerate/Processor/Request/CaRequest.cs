/*
 * Base class for a unit of document change that runs through the host's change manager; subclasses
 * supply the internal name, the command name and the OnCommit work. Register keeps the change
 * definition and subscribes to its replay event. Execute and OnReplay each create a fresh change
 * processor from that definition and hook its execute and terminate events. OnExecute forwards to
 * OnCommit, and OnTerminate unhooks the processor, so Register has to run before either of them.
 */
using System;
using Inventor;

namespace MinoVia.AutoGenerate.Processor.Request
{
    /// <summary> CaTransactionManager의 ChangeManager에 등록한 데이터 </summary>
    public abstract class CaRequest : IDisposable
    {
        /// <summary>
        /// The delegates are kept in fields so the same instances that were added can later be
        /// removed with -=.
        /// </summary>
        private ChangeDefinitionSink_OnReplayEventHandler onReplayDelegate;
        private ChangeProcessorSink_OnExecuteEventHandler onExecuteDelegate;
        private ChangeProcessorSink_OnTerminateEventHandler onTerminateDelegate;
        private ChangeDefinition changeDef;
        private ChangeProcessor changeProcessor;
        /// <summary>
        /// Set by OnReplay and cleared in OnTerminate, which then also drops RequestContext.
        /// </summary>
        private bool isReplay = false;   
        private bool isTransact = true;

        public object RequestContext { get; set; }
        public bool IsTransact { get { return isTransact; } set { isTransact = value; } }

        public void Dispose()
        {
            this.UnRegister();
        }

        /// <summary>요청 명령의 이름(ILogic, 체인지 프로세서에 등록할 이름)</summary>
        public abstract string GetInternalName();

        /// <summary>요청 명령의 이름</summary>
        public abstract string GetCommandName();

        /// <summary>문서 변경 실행 시 처리 함수</summary>
        protected abstract bool OnCommit(Document document);

        /// <summary>체인지 매니저에 요청 명령 등록 (체인지 프로세서는 실행할 때마다 생성)</summary>
        public void Register(ChangeDefinition changeDef)
        {
            this.changeDef = changeDef;
            // Only the replay handler is attached here; the execute and terminate handlers are
            // attached each time a processor is created.
            this.onReplayDelegate = new ChangeDefinitionSink_OnReplayEventHandler(this.OnReplay);
            this.onExecuteDelegate = new ChangeProcessorSink_OnExecuteEventHandler(this.OnExecute);
            this.onTerminateDelegate = new ChangeProcessorSink_OnTerminateEventHandler(this.OnTerminate);
            this.changeDef.OnReplay += this.onReplayDelegate;
        }

        /// <summary>체인지 매니저에서 요청 명령 등록 해제</summary>
        public void UnRegister()
        {
            if (this.changeDef != null)
            {
                this.changeDef.OnReplay -= this.onReplayDelegate;
                // Deletes the change definition as well as unhooking it. Setting the field to null
                // makes a second UnRegister, such as a Dispose after UnRegister, skip this block.
                this.changeDef.Delete();
                this.changeDef = null;
            }

            this.DeinitChangeProcessor();
        }

        public bool Execute(Document document, bool bGlobalChangeProc = false, bool bMergeWithPrevious = false)
        {
            bool bSucceeded = true;

            try
            {
                // If Register has not been called, changeDef is null and this throws; the catch
                // below turns that into a false result.
                this.InitChangeProcessor();
                if (bGlobalChangeProc)
                {
                    this.changeProcessor.GlobalChangeProcess = true;
                }
                if (bMergeWithPrevious)
                {
                    TransactionManager trMgr = SyneLor.Globals.CaAddInGlobals.Application.TransactionManager;
                    // Merging is requested only when at least one committed transaction exists to
                    // merge into.
                    if (trMgr.CommittedTransactions.Count > 0)
                        this.changeProcessor.MergeWithPrevious = true;
                }
                // Transact is true unless a caller has changed it through IsTransact.
                this.changeProcessor.Transact = this.isTransact;

                this.changeProcessor.Execute(document as _Document);
            }
            catch (Exception)
            {
                bSucceeded = false;
            }

            return bSucceeded;
        }
                
        /// <summary> 필요 문서변환 작업 후 체인지 프로세서로 처리됨 </summary>
        protected virtual void OnReplay(NameValueMap context, out ChangeProcessor resultProcessor)
        {
            this.InitChangeProcessor();
            resultProcessor = this.changeProcessor;
            this.isReplay = true;
        }

        /// <summary>Execute되면 문서 변환 로직 수행 </summary>
        protected virtual void OnExecute(_Document document, NameValueMap context, ref bool succeeded)
        {
            succeeded = this.OnCommit(document as Document);
        }

        /// <summary>체인지 프로세스가 종료되면 처리(OnReplay 작업도 완료됨) </summary>
        protected virtual void OnTerminate()
        {
            this.DeinitChangeProcessor();
            // RequestContext is reset only after a replay, so a context set for a direct Execute
            // call survives the terminate.
            if (this.isReplay)
            {
                this.RequestContext = null;
                this.isReplay = false;
            }
        }

        private void InitChangeProcessor()
        {
            this.changeProcessor = this.changeDef.CreateChangeProcessor();
            this.changeProcessor.OnExecute += this.onExecuteDelegate;
            this.changeProcessor.OnTerminate += this.onTerminateDelegate;
        }

        private void DeinitChangeProcessor()
        {
            if (this.changeProcessor != null)
            {
                this.changeProcessor.OnExecute -= this.onExecuteDelegate;
                this.changeProcessor.OnTerminate -= this.onTerminateDelegate;
                this.changeProcessor = null;
            }
        }
    }
}
