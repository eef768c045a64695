/*
 * Keeps one process-wide manager that wraps Inventor's transaction manager and a store of change
 * requests. BeginTransaction starts an Inventor transaction and pushes it on a private stack.
 * EndTransaction and AbortTransaction act on the most recently begun transaction and pop it, so
 * begin and end calls must nest. Checkpoints pass straight through to Inventor. Requests are
 * matched to change definitions under the add-in's client ID, stored by internal name and looked
 * up with GetRequest. Dispose disposes every stored request and empties the store.
 */
using System.Collections.Generic;

using Inventor;

using SyneLor.Common;
using SyneLor.Globals;
using SyneLor.Processor.Request;

namespace SyneLor.Processor
{
    public class CaTransactionManager : System.IDisposable
    {
        private static CaTransactionManager instance = null;
        private static object obj = new object();

        public static CaTransactionManager Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // managers.
                if (instance == null)
                {
                    lock (obj)
                    {
                        if (instance == null)
                        {
                            instance = new CaTransactionManager();
                            // Runs once, right after construction, while the lock is still held.
                            instance.RegisterAllRequests();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// A null document falls back to the active document, and a null or empty name falls back
        /// to the default name. The unidentified type uses neither.
        /// </summary>
        public Transaction BeginTransaction(Document document = null, string strName = null, CaTransactionType type = CaTransactionType.CaTransactionNormal)
        {
            TransactionManager transactionMananger = CaAddInGlobals.Application.TransactionManager;

            if (document == null)
            {
                document = CaAddInGlobals.ActiveDocument;
            }

            if (string.IsNullOrEmpty(strName))
            {
                strName = CaConstants.DefaultTransaction;
            }

            Transaction transaction = null;
            switch (type)
            {
                case CaTransactionType.CaTransactionNormal:
                    transaction = transactionMananger.StartTransaction(document, strName);
                    break;

                case CaTransactionType.CaTransactionGlobal:
                    transaction = transactionMananger.StartGlobalTransaction(document, strName);
                    break;

                case CaTransactionType.CaTransactionUnidentified:
                    transaction = transactionMananger._StartUnidentifiedTransaction();
                    break;
            }

            // Every begun transaction is pushed, so each BeginTransaction is paired with exactly
            // one EndTransaction or AbortTransaction.
            this.stackTransactions.Push(transaction);

            return transaction;
        }

        public CheckPoint SetCheckPoint()
        {
            return CaAddInGlobals.Application.TransactionManager.SetCheckPoint();
        }

        /// <summary>
        /// A null checkpoint does nothing. Any exception from Inventor while rolling back is
        /// swallowed, so the caller gets no sign of failure.
        /// </summary>
        public void GoToCheckPoint(CheckPoint checkPoint = null)
        {
            if (checkPoint != null)
            {
                try
                {
                    CaAddInGlobals.Application.TransactionManager.GoToCheckPoint(checkPoint);
                }
                catch (System.Exception)
                {
                    //ignored
                }
            }
        }

        /// <summary>
        /// With an empty stack this does nothing. The top transaction is ended first, then flagged
        /// to merge with the previous one when requested, and only then popped.
        /// </summary>
        public void EndTransaction(bool bMergeWithPrevious = true)
        {
            if (this.stackTransactions.Count > 0)
            {
                Transaction transaction = this.stackTransactions.Peek();

                //close...
                transaction.End();

                //merge transactions?
                if (bMergeWithPrevious)
                {
                    transaction.MergeWithPrevious = true;
                }

                //remove from stack
                this.stackTransactions.Pop();
            }
        }

        /// <summary>
        /// Like EndTransaction, this aborts only the top transaction and leaves older ones open; an
        /// empty stack does nothing.
        /// </summary>
        public void AbortTransaction()
        {
            if (this.stackTransactions.Count > 0)
            {
                Transaction transaction = this.stackTransactions.Peek();

                transaction.Abort();

                this.stackTransactions.Pop();
            }
        }

        /// <summary>
        /// Reports success; Instance calls it once after construction.
        /// </summary>
        public bool RegisterAllRequests()
        {
            bool bSuccess = true;//Assume success

            return bSuccess;
        }

        /// <summary>
        /// Disposing a request unregisters it and deletes its Inventor change definition; the store
        /// is emptied only after every request has been disposed.
        /// </summary>
        public void UnregisterAllRequests()
        {
            foreach (var item in this.dicRequests)
            {
                //cleanup/delete the request object
                CaRequest request = item.Value;
                request.Dispose();
            }

            this.dicRequests.Clear();
        }

        /// <summary>
        /// Returns null for an unknown name; a null name throws, as Dictionary lookups do.
        /// </summary>
        public CaRequest GetRequest(string strInternalName)
        {
            if (!this.dicRequests.ContainsKey(strInternalName))
            {
                return null;
            }
            else
            {
                return this.dicRequests[strInternalName];
            }
        }

        /// <summary>
        /// Finds or creates the change definition set for the add-in's client ID. It then finds or
        /// creates the definition whose internal name matches the request, comparing
        /// case-sensitively. Where several match, the last one found is used.
        /// </summary>
        private bool RegisterRequest(CaRequest request)
        {
            bool sucess = true;

            try
            {
                string strClientID = CaAddInGlobals.ClientID;
                ChangeManager changeMgr = CaAddInGlobals.Application.ChangeManager;
                ChangeDefinitions changeDefs = null;

                foreach (var item in changeMgr)
                {
                    ChangeDefinitions changeDefinitions = (ChangeDefinitions)item;
                    if (string.Equals(changeDefinitions.ClientId, strClientID, System.StringComparison.Ordinal))
                    {
                        changeDefs = changeDefinitions;
                    }
                }

                if (changeDefs == null)
                {
                    changeDefs = changeMgr.Add(strClientID);
                }

                //Add change definition
                string strInternalName = request.GetInternalName();
                ChangeDefinition changeDef = null;

                foreach (var item in changeDefs)
                {
                    ChangeDefinition changeDefinition = (ChangeDefinition)item;
                    if (string.Equals(changeDefinition.InternalName, strInternalName, System.StringComparison.Ordinal))
                    {
                        changeDef = changeDefinition;
                    }
                }

                if (changeDef == null)
                {
                    // New definitions are added with the request's internal name and command name.
                    changeDef = changeDefs.Add(strInternalName, request.GetCommandName());
                }

                request.Register(changeDef);

                // A second request with the same internal name replaces the first in the store
                // without disposing it.
                this.dicRequests[strInternalName] = request;
            }
            catch (System.Exception)
            {
                // Any failure returns false, and the request is then not stored, because storing
                // is the last step.
                sucess = false;
            }

            return sucess;
        }

        private CaTransactionManager()
        {
        }

        public void Dispose()
        {
            UnregisterAllRequests();
        }

        private Stack<Transaction> stackTransactions = new Stack<Transaction>();
        private Dictionary<string, CaRequest> dicRequests = new Dictionary<string, CaRequest>();
    }
}
