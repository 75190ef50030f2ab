using System.Threading;
using System.Windows;

namespace Microsoft.Shell
{
    /// <summary>
    /// Lets only one instance of the application run, through a named system mutex that the first
    /// instance holds until Cleanup.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex _singleInstanceMutex;

        /// <summary>
        /// Returns true only in the first running instance; a later start gets false while the
        /// first one still holds the mutex.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            bool firstInstance;
            _singleInstanceMutex = new Mutex(true, uniqueName, out firstInstance);
            return firstInstance;
        }

        /// <summary>
        /// Releases the mutex, so that the application can be started again.
        /// </summary>
        public static void Cleanup()
        {
            if (_singleInstanceMutex != null)
            {
                _singleInstanceMutex.ReleaseMutex();
                _singleInstanceMutex.Close();
                _singleInstanceMutex = null;
            }
        }
    }
}
