// Stand-in for Unity Gaming Services Core: initialisation and the services' common exception.
// The stand-in services keep their state in the cloud folder, so there is nothing to start.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync(InitializationOptions options = null) => Task.CompletedTask;
    }

    public class InitializationOptions
    {
    }

    public class RequestFailedException : Exception
    {
        public RequestFailedException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public int ErrorCode { get; }
    }
}

namespace Unity.Services.Core.Environments
{
    public static class EnvironmentsOptionsExtensions
    {
        // The stand-in has one environment: the cloud folder.
        public static InitializationOptions SetEnvironmentName(this InitializationOptions self, string environmentName) => self;
    }
}
