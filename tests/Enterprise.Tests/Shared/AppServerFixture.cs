using System;
using Stubs;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary> One stand-in server for all tests that reach the servers. </summary>
    public class AppServerFixture : IDisposable
    {
        public AppServer Server { get; } = AppServer.Start();

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("AppServer")]
    public class AppServerCollection : ICollectionFixture<AppServerFixture>
    {
    }
}
