/*
 * Bundles a job identifier string with a Windows identity as one value.
 */
using System.Security.Principal;

namespace Welbeza.Services.Engines.DAMEngine
{
    public struct ProcessJobInput
    {
        public string JobID;
        public System.Security.Principal.WindowsIdentity User;
    }
}
