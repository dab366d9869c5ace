using System;
using Xunit;

namespace DownloadAgent.Tests
{
    /// <summary>
    /// A test that runs on .NET Framework only: Mono's NetTcpBinding has no ReliableSession
    /// setter, which WcfProxy.GetNetTcpBinding sets, so under Mono the test is reported skipped.
    /// </summary>
    public sealed class NetFrameworkFactAttribute : FactAttribute
    {
        public NetFrameworkFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
            {
                Skip = "Mono's NetTcpBinding has no ReliableSession setter.";
            }
        }
    }
}
