/*
 * Bit flags combined with |; ApplicationChecker sets the first three and JSShellManager tests
 * them.
 */
using System;

namespace Dalriria.Core.Messenger
{
    [Flags]
    public enum JSApplicationState
    {
        Authenticated = 1,
        HasConnectivity = 2,
        DalririaReachable = 4,
        UploadComplete = 8,
        UploadFailed = 16
    }
}
