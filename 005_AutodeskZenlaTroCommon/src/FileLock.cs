/*
 * Holds a file open as a lock across processes. The wait constructor opens the file and also takes
 * a blocking Win32 byte-range lock over all of it. The LockType constructor relies on the sharing
 * mode alone: shared lets other shared openers in, and exclusive keeps every other opener out.
 * UpgradeLock and DowngradeLock switch between these modes by closing and reopening the stream
 * while they hold a companion ".tlck" file opened without sharing, so a concurrent switch by
 * another holder fails instead of interleaving. Dispose closes the stream, and DropFile closes it
 * and then deletes the file.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Autodesk.ZenlaTro.Common
{
    public class FileLock : IDisposable
    {
        /// <summary>
        /// These are the low and high 32-bit halves of the locked length, kept so that the same
        /// range can be passed to UnlockFileEx.
        /// </summary>
        private uint _lockedBytesHi;
        private uint _lockedBytesLo;

        public FileStream FileStream { get; private set; }

        public bool Locked { get; private set; }

        // if true then wait until lock is done
        // if false return result immediately
        public bool IsWaitLock { get; private set; }
        public LockType LockType { get; private set; }
        public string LockFileName { get; private set; }

        /// <summary>
        /// The values match the Win32 LockFileEx flags. Only the exclusive flag is passed, so the
        /// call waits for the lock instead of failing at once.
        /// </summary>
        [Flags]
        public enum LockFileOptions : uint
        {
            LOCKFILE_FAIL_IMMEDIATELY = 0x00000001,
            LOCKFILE_EXCLUSIVE_LOCK = 0x00000002
        }

        // create file lock
        public FileLock(string path, bool wait)
        {
            LockType = LockType.Undefined;
            Locked = false;
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException();
            }

            IsWaitLock = wait;

            // In wait mode the file is opened shareable, so several processes can open it and
            // queue on LockFileEx. Otherwise the unshared open is itself the lock and fails while
            // anyone else has the file open.
            FileShare share = IsWaitLock ? FileShare.ReadWrite : FileShare.None;
            try
            {            
                FileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, share);
                LockFileName = path;
            }
            catch { }
            
            // An open failure was swallowed above and leaves FileStream null, so Locked comes out
            // false.
            Locked = LockFile();
        }

        public FileLock(string path, LockType locktype)
        {
            LockType = LockType.Undefined;
            Locked = false;
            OpenStream(path, locktype);
        }

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LockFileEx(
            [In] SafeFileHandle hFile,
            [In] LockFileOptions dwFlags,
            [In] uint dwReserved,
            [In] uint nNumberOfBytesToLockLow,
            [In] uint nNumberOfBytesToLockHigh,
            [In] ref NativeOverlapped lpOverlapped
            );

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool UnlockFileEx(
            [In] SafeFileHandle hFile,
            [In] uint dwReserved,
            [In] uint nNumberOfBytesToLockLow,
            [In] uint nNumberOfBytesToLockHigh,
            [In] ref NativeOverlapped lpOverlapped
            );

        public void Dispose()
        {
            CloseStream();
        }

        public void DropFile()
        {
            CloseStream();
            if (!string.IsNullOrEmpty(LockFileName))
            {
                try
                {
                    System.IO.File.Delete(LockFileName);
                }
                catch { }
                
            }
        }

        // upgrade file lock from shared to exclusive
        public bool UpgradeLock()
        {
            if (LockType == LockType.Exclusive)
                return true;
                
            string tempName = TemporaryLockName();
            FileLock tempLock = null;
            
            try
            {
                // The companion lock is opened without waiting, so while another holder is
                // switching modes this returns false at once.
                tempLock = new FileLock(tempName, false);
                if (tempLock.Locked)
                {
                    CloseStream();
                    OpenStream(LockFileName, LockType.Exclusive);
                    // The exclusive open fails while another process still has the file open; in
                    // that case the shared mode is reopened and false is returned.
                    if (!this.Locked)  // reopen the shared lock
                    {
                        OpenStream(LockFileName, LockType.Shared);
                        return false;
                    }
                }
                else
                    return false;
            }
            finally
            {
                // The companion file is deleted on every path, including the early returns of
                // false.
                if (tempLock != null)
                {
                    tempLock.DropFile();
                    tempLock.Dispose();
                }
            }
            
            return Locked;
        }

        // downgrade file lock from exclusive to shared
        public bool DowngradeLock()
        {
            if (LockType == LockType.Shared)
                return true;
            
            string tempName = TemporaryLockName();
            FileLock tempLock = null;

            try
            {
                tempLock = new FileLock(tempName, false);
                if (tempLock.Locked)
                {
                    CloseStream();
                    OpenStream(LockFileName, LockType.Shared);
                }
                else
                    return false;
            }
            finally
            {
                if (tempLock != null)
                {
                    tempLock.DropFile();
                    tempLock.Dispose();
                }
            }
            
            return Locked;
        }

        private string TemporaryLockName()
        {
            return string.Format("{0}.{1}", LockFileName, "tlck");
        }

        private void OpenStream(string path, LockType locktype)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException();
                
            // Every open made here counts as a wait lock but takes no byte-range lock. A failed
            // open leaves Locked false and LockType unchanged.
            IsWaitLock = true;
            FileShare share = locktype == LockType.Shared ? FileShare.ReadWrite : FileShare.None;
            Locked = false;
            try
            {
                FileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, share);
                Locked = true;
                this.LockType = locktype;
                LockFileName = path;
            }
            catch { }
        }

        private void CloseStream()
        {
            Locked = false;
            LockType = LockType.Undefined;
            if (FileStream != null)
            {
                FileStream.Close();
                FileStream = null;
            }
            
        }

        private bool LockFile()
        {
            // Without wait, a readable stream opened without sharing counts as the lock; a failed
            // open is no lock in either mode.
            if (!IsWaitLock || FileStream == null)
                return FileStream != null && FileStream.CanRead;

            // An empty file is locked as one byte. Example: a length of 5 splits into Lo 5 and Hi
            // 0, and a length of 2^32+3 splits into Lo 3 and Hi 1.
            long lockLength = FileStream.Length == 0 ? 1L : FileStream.Length;
            byte[] bb = BitConverter.GetBytes((ulong)lockLength);
            _lockedBytesLo = BitConverter.ToUInt32(bb, 0);
            _lockedBytesHi = BitConverter.ToUInt32(bb, 4);

            // A zeroed overlapped structure starts the range at offset 0.
            NativeOverlapped nativeOverlapped = new NativeOverlapped();
            return LockFileEx(
                FileStream.SafeFileHandle,
                LockFileOptions.LOCKFILE_EXCLUSIVE_LOCK,
                0, _lockedBytesLo, _lockedBytesHi, ref nativeOverlapped);

        }

        private bool UnlockFile()
        {
            if (FileStream == null)
                return true;
            // A non-wait lock took no byte range, so there is nothing to release.
            if (!IsWaitLock)
                return true;
            if (!FileStream.CanRead)
            {
                _lockedBytesLo = _lockedBytesHi = 0;
                return true;
            }
            NativeOverlapped nativeOverlapped = new NativeOverlapped();
            bool bRes = UnlockFileEx(FileStream.SafeFileHandle, 0,
                                     _lockedBytesLo, _lockedBytesHi, ref nativeOverlapped);
            _lockedBytesLo = _lockedBytesHi = 0;
            return bRes;
        }
    }
}
