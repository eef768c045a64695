/*
 * Carries repository operations in two forms: event args that hand an opcode, an optional byte
 * buffer and a value to handlers, and a serializer that writes the opcode and buffer through
 * ISerializable. Serialization stores the opcode under "$$OC", plus the buffer under "$$B" when
 * the opcode is DatabaseOp. Deserializing reads them back and, for DatabaseOp, passes the buffer
 * to the database of the PartsRepository given as the streaming context, which reverts that
 * operation.
 */
using System;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Serializable lets formatters handle the type; rebuilding it goes through the
    /// SerializationInfo constructor below.
    /// </summary>
    [Serializable]
    internal class RepositoryOperationSerializer : System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Opcode compared against RepositoryOperationOccurredEventArgs.DatabaseOp to decide
        /// whether a buffer is written or read.
        /// </summary>
        protected short m_opcode;
        /// <summary>
        /// Set only by the opcode/object constructor; for DatabaseOp it must be the byte array that
        /// GetObjectData casts, and the deserializing constructor leaves it null.
        /// </summary>
        protected object m_object;

        internal RepositoryOperationSerializer (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) 
        {
            // Any failure, including a context that is not a PartsRepository or a missing "$$B"
            // entry, propagates to the caller.
            try {
                m_opcode = info.GetInt16 ("$$OC");
                // Only DatabaseOp (1) carries a buffer; NoOp (0) and any other code stop after the
                // opcode is read.
                if (m_opcode == RepositoryOperationOccurredEventArgs.DatabaseOp) {
                    byte [] buff = (byte [])info.GetValue ("$$B", typeof (byte [])) as byte [];
                    PartsRepository repo = context.Context as PartsRepository;

                    // Rebuilding the object reverts the operation in the repository database; the
                    // buffer is not kept in m_object afterwards.
                    repo.Database.RevertOperation (buff);
                }
            }
            catch (Exception ) {
                throw;
            }
        }

        internal RepositoryOperationSerializer (short opcode, object obj) {
            m_opcode = opcode;
            m_object = obj;
        }

        protected virtual void GetOperationCode (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) 
        {
            info.AddValue ("$$OC", m_opcode);
        }

        /// <summary>
        /// Reads back the same "$$OC" key that GetOperationCode writes.
        /// </summary>
        protected virtual short ToOperationCode (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) 
        {
            return (info.GetInt16 ("$$OC"));
        }

        #region ISerializable Members

        /// <summary>
        /// Writes "$$OC" first, then "$$B" only for DatabaseOp; any exception is caught and
        /// dropped, so a failed cast leaves info holding just the opcode.
        /// </summary>
        public virtual void GetObjectData (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) 
        {
            try {
                this.GetOperationCode (info, context);
                if (this.OperationCode == RepositoryOperationOccurredEventArgs.DatabaseOp) {
                    byte [] buffer = (byte [])m_object;

                    info.AddValue ("$$B", (object)buffer, typeof (byte []));
                }
            }
            catch (Exception ) {
            }
        }

        #endregion

        public short OperationCode {
            get {
                return (m_opcode);
            }
        }
        
        public object ObjectData {
            get {
                return (m_object);
            }
        }
    }

    /// <summary>
    /// Class that is used as the EventArgs returned for repository operations.
    /// </summary>
    public class RepositoryOperationOccurredEventArgs : IDisposable
    {
        /// <summary>
        /// Opcode values used by both classes; the serializer tests for DatabaseOp alone.
        /// </summary>
        public const short NoOp = 0;
        public const short DatabaseOp = 1;

        short m_opcode;
        byte [] m_buffer;
        object m_object;
        
        internal RepositoryOperationOccurredEventArgs (short opcode,
            byte [] buffer, object obj) 
        {
            m_buffer = buffer;
            m_opcode = opcode;
            m_object = obj;
        }

        /// <summary>
        /// Method to dispose the instance of this class.
        /// </summary>
        public void Dispose () {
        }

        /// <summary>
        /// Operation code
        /// </summary>
        public short OpCode {
            get {
                return (m_opcode);
            }
        }

        /// <summary>
        /// Buffer if applicable
        /// </summary>
        public byte [] Buffer {
            get {
                return (m_buffer);
            }
        }
        
        /// <summary>
        /// Length of the buffer
        /// </summary>
        public int Length {
            get {
                // A null buffer reports 0, so an operation without a buffer has Length 0 rather
                // than throwing.
                return (m_buffer != null ? m_buffer.Length : 0);
            }
        }

        /// <summary>
        /// Property object if applicable
        /// </summary>
        public object Value {
            get {
                return (m_object);
            }
        }
    }
}
