/*
 * Opens or creates a named system mutex that other processes can share by that name, and wraps
 * waiting and releasing so that errors are logged instead of thrown. The mutex starts unowned, so
 * a thread must wait on it before it can release it.
 */
using System;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ESECCrmi
{
    internal class MutexClass
    {
        private Mutex m_mutex;

        internal MutexClass(string mutexName)
        {
            try
            {
                // Allow access to everyone
                SecurityIdentifier sid = new SecurityIdentifier("S-1-1-0");

                MutexSecurity mutexSecurity = new MutexSecurity();
                // S-1-1-0 is the well-known Everyone SID: everyone may wait on and release the
                // mutex, but is denied reading or changing its permissions.
                MutexAccessRule deniedRule = new MutexAccessRule(sid, MutexRights.ReadPermissions | MutexRights.ChangePermissions, AccessControlType.Deny);
                mutexSecurity.AddAccessRule(deniedRule);

                MutexAccessRule allowRule = new MutexAccessRule(sid, MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
                mutexSecurity.AddAccessRule(allowRule);

                bool wasCreated;
                // When a mutex with this name already exists, it is opened and the given security
                // is not applied; initiallyOwned false means constructing this object takes no
                // ownership.
                m_mutex = new Mutex(false, mutexName, out wasCreated, mutexSecurity);

            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error creating mutex {0}: {1}", mutexName, ex.Message);
            }

        }

        internal void WaitOne()
        {
            try
            {
                m_mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                GfiLogging.GFILog.LogWarning("Mutex obtained because it was abandoned by another process.");
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error waiting on mutex: {0}", ex.Message);
            }
        }

        internal void WaitOne(int timeout)
        {
            try
            {
                m_mutex.WaitOne(timeout, false);
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error waiting on mutex: {0}", ex.Message);
            }
        }

        internal void ReleaseMutex()
        {
            try
            {
                m_mutex.ReleaseMutex();
            }
            catch (Exception ex)
            {
                GfiLogging.GFILog.LogError("Error releasing mutex: {0}", ex.Message);
            }
        }
    }
}
