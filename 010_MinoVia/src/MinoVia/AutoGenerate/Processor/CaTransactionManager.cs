/*
 * Keeps one shared manager that wraps the host application's transaction manager and change
 * manager. BeginTransaction pushes each started transaction on a stack, and EndTransaction or
 * AbortTransaction act on the top entry, so nested transactions must be closed in reverse order of
 * opening. Check points are passed straight through to the application's transaction manager.
 * Requests live in a dictionary keyed by internal name. RegisterRequest attaches a request to a
 * change definition and stores it, GetRequest looks it up, and UnregisterAllRequests, also run by
 * Dispose, disposes every request and empties the dictionary.
 */
using System;
using System.Collections.Generic;
using Inventor;
using MinoVia.AutoGenerate.Processor.Request;
using SyneLor.Globals;
using SyneLor.Common;
using CaTransactionType = SyneLor.Processor.CaTransactionType;

namespace MinoVia.AutoGenerate.Processor
{
    /// <summary> 
    /// Trasaction, ChamgeProcessor를 관리하기 위한 클래스
    ///  - 조회성 로직에 미적용
    ///  - ChamgeProcessor를 사용하면 AD의 트렌젝션이 이벤트가 끊어짐 (OnExecuteEvent(TRANSACTION) -> OnExecuteEvent -> Event(Monitor) -> OnExecuteEvent(PROCESSOR))
    ///  -->> 체인지 프로세서 등록 후 문서를 변환시킬 수 없음  (Change manager.Add 후 All Monitor의 Post 함수를 한번 Skip)
    ///  -->> iLogic 활성 상태에서만 수행 가능
    /// </summary>
    public class CaTransactionManager : IDisposable
    {
        /// <summary>
        /// Lazily created by Instance; obj is the lock object used while creating it.
        /// </summary>
        private static CaTransactionManager instance = null;
        private static object obj = new object();

        /// <summary>
        /// Open transactions with the newest on top. BeginTransaction pushes onto it, and
        /// EndTransaction and AbortTransaction pop from it.
        /// </summary>
        private Stack<Transaction> stackTransactions = new Stack<Transaction>();

        /// <summary>요청한 프로세서의 이름</summary>
        private Dictionary<string, CaRequest> dicRequests = new Dictionary<string, CaRequest>();

        /// <summary> singleton 방식으로 생성 </summary>
        private CaTransactionManager()
        {
        }

        public void Dispose()
        {
            this.UnregisterAllRequests();
        }

        public static CaTransactionManager Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops a thread that waited on the lock from building a second
                // instance.
                if (instance == null)
                {
                    lock (obj)
                    {
                        if (instance == null)
                        {
                            instance = new CaTransactionManager();
                            // Runs once, right after construction, before the instance is handed
                            // to any caller.
                            instance.RegisterAllRequests();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>Transaction을 생성</summary>
        /// <returns>Transaction 객체</returns>
        public Transaction BeginTransaction(AssemblyDocument document = null, string strName = null, CaTransactionType type = CaTransactionType.CaTransactionNormal)
        {
            TransactionManager tm = CaAddInGlobals.Application.TransactionManager;
            // Null or empty arguments fall back to the active document and the default transaction
            // name, so a call with no arguments starts a normal transaction on the active
            // document.
            if (document == null) document = CaAddInGlobals.ActiveDocument;
            if (string.IsNullOrEmpty(strName)) strName = CaConstants.DefaultTransaction;

            Transaction transaction = null;
            switch (type)
            {
                case CaTransactionType.CaTransactionNormal:
                    transaction = tm.StartTransaction((object)document as _Document, strName);
                    break;
                case CaTransactionType.CaTransactionGlobal:
                    transaction = tm.StartGlobalTransaction((object)document as _Document, strName);
                    break;
                case CaTransactionType.CaTransactionUnidentified:
                    // This branch passes neither the document nor the name, so the defaults chosen
                    // above have no effect for it.
                    transaction = tm._StartUnidentifiedTransaction();
                    break;
            }

            // The new transaction is pushed whatever its type, so each Begin call can later be
            // matched by one End or Abort call.
            stackTransactions.Push(transaction);
            return transaction;
        }

        public CheckPoint SetCheckPoint()
        {
            return CaAddInGlobals.Application.TransactionManager.SetCheckPoint();
        }

        public void GoToCheckPoint(CheckPoint checkPoint = null)
        {
            if (checkPoint != null)
            {
                // Any failure while rolling back to the check point is swallowed, so the caller
                // gets no signal that the rollback did not happen.
                try
                {
                    CaAddInGlobals.Application.TransactionManager.GoToCheckPoint(checkPoint);
                }
                catch (Exception) { }
            }
        }

        /// <summary>Transaction 작업을 완료</summary>
        public void EndTransaction(bool bMergeWithPrevious = true)
        {
            // An empty stack makes this a no-op. Peek comes before Pop, so if End throws, the
            // entry is not popped and stays on the stack.
            if (stackTransactions.Count > 0)
            {
                Transaction transaction = stackTransactions.Peek();
                transaction.End();
                // MergeWithPrevious is set only when the argument is true and only after End;
                // passing false leaves the transaction's own setting unchanged.
                if (bMergeWithPrevious)
                    transaction.MergeWithPrevious = bMergeWithPrevious;
                stackTransactions.Pop();
            }
        }

        /// <summary>Transaction 작업을 취소</summary>
        public void AbortTransaction()
        {
            if (stackTransactions.Count > 0)
            {
                Transaction transaction = stackTransactions.Peek();
                transaction.Abort();
                stackTransactions.Pop();
            }
        }

        /// <summary>ChangeManager에 필요한 Request 생성 및 등록</summary>
        public bool RegisterAllRequests()
        {
            bool bSucceeded = true;
            return bSucceeded;
        }

        /// <summary>등록해제</summary>
        public void UnregisterAllRequests()
        {
            // Disposing a request unregisters it from the change manager. The dictionary is
            // cleared after the loop rather than inside it, because it cannot be changed while it
            // is being enumerated.
            foreach (KeyValuePair<string, CaRequest> keyValuePair in dicRequests)
            {
                CaRequest request = keyValuePair.Value;                
                request.Dispose();
            }
            dicRequests.Clear();
        }

        /// <summary>InternalName에 해당하는 CaRequest를 제공. InternalName는 CaConstants의 값을 이용</summary>
        /// <returns>CaRequest</returns>
        public CaRequest GetRequest(string strInternalName)
        {
            CaRequest request = null;
            // Returns null for an unknown name instead of throwing.
            if (dicRequests.ContainsKey(strInternalName))
                request = dicRequests[strInternalName];

            return request;
        }

        /// <summary>ChangeManager에 해당 request를 등록</summary>
        private bool RegisterRequest(CaRequest request)
        {
            bool bSucceeded = true;
            try
            {
                string clientID = CaAddInGlobals.ClientID;
                ChangeManager changeManager = CaAddInGlobals.Application.ChangeManager;

                ChangeDefinitions changeDefCol = null;
                // The loop does not break, so if several collections share the client id, the last
                // one wins. A new collection is added only when none exists.
                foreach (ChangeDefinitions changeDefs in changeManager)
                {
                    if (String.Equals(changeDefs.ClientId, clientID, StringComparison.Ordinal))
                        changeDefCol = changeDefs;
                }
                if (changeDefCol == null)
                    changeDefCol = changeManager.Add(clientID);

                string changeDefName = request.GetInternalName();
                ChangeDefinition changeDef = null;

                // Reuses a change definition with the same internal name, compared
                // case-sensitively, and creates one with the command name only when none is found.
                foreach (ChangeDefinition changeDefTemp in changeDefCol)
                {
                    if (String.Equals(changeDefTemp.InternalName, changeDefName, StringComparison.Ordinal))
                        changeDef = changeDefTemp;
                }

                if (changeDef == null)
                    changeDef = changeDefCol.Add(changeDefName, request.GetCommandName());

                request.Register(changeDef);

                // Stored under the internal name, replacing any earlier request with that name.
                // This is reached only after every step above has succeeded.
                dicRequests[changeDefName] = request;
            }
            catch (Exception)
            {
                // Any exception during lookup, creation or Register becomes a false result.
                bSucceeded = false;
            }

            return bSucceeded;
        }
    }
}
