using System.Collections.Generic;

namespace Microsoft.Shell
{
    /// <summary>
    /// This interface should be implemented by any class that will be instantiated via
    /// SingleInstance and wants to handle command line args
    /// </summary>
    public interface ISingleInstanceApp
    {
        /// <summary>
        /// Receives the command line of a second launch; returns whether it was handled.
        /// </summary>
        bool SignalExternalCommandLineArgs(IList<string> args);
    }
}
