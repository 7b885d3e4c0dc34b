// Stand-in for Unity Relay (Unity.Services.Relay): allocations and their join codes live in the
// cloud store ("relay"), shared by every process on one cloud folder. No relay server exists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Stubs;
using Unity.Services.Core;
using Unity.Services.Relay.Models;

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; } = Guid.NewGuid();
    }

    public class JoinAllocation
    {
        public Guid AllocationId { get; } = Guid.NewGuid();
        internal Guid HostId; // the host's allocation: the session this joins
        internal JoinAllocation(Guid hostId) { HostId = hostId; }
    }
}

namespace Unity.Services.Relay
{
    public enum RelayExceptionReason { AllocationNotFound, JoinCodeNotFound }

    public class RelayServiceException : RequestFailedException
    {
        public RelayExceptionReason Reason { get; }
        public RelayServiceException(RelayExceptionReason reason, string message) : base((int)reason, message) { Reason = reason; }
    }

    // One host allocation: its join code, the scene its host loaded, clients joined so far.
    internal class RelaySession
    {
        public string JoinCode, Scene;
        public ulong Clients;
    }

    internal class RelayData
    {
        public Dictionary<Guid, RelaySession> Sessions = new Dictionary<Guid, RelaySession>();

        // Edits the shared store under its lock.
        internal static T Change<T>(Func<RelayData, T> change)
        {
            T result = default;
            CloudStore.Change<RelayData>("relay", d => { result = change(d); });
            return result;
        }
    }

    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();
        const string CodeChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public Task<Allocation> CreateAllocationAsync(int maxConnections)
        {
            return Run(() => RelayData.Change(d =>
            {
                var a = new Allocation();
                d.Sessions[a.AllocationId] = new RelaySession();
                return a;
            }));
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            return Run(() => RelayData.Change(d =>
            {
                if (!d.Sessions.TryGetValue(allocationId, out RelaySession s))
                    throw new RelayServiceException(RelayExceptionReason.AllocationNotFound, "Not Found: allocation not found");
                while (s.JoinCode == null || d.Sessions.Values.Count(x => x.JoinCode == s.JoinCode) > 1)
                    s.JoinCode = new string(Enumerable.Range(0, 6).Select(i => CodeChars[Random.Shared.Next(CodeChars.Length)]).ToArray());
                return s.JoinCode;
            }));
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            return Run(() => RelayData.Change(d =>
            {
                foreach (var s in d.Sessions)
                    if (string.Equals(s.Value.JoinCode, joinCode, StringComparison.OrdinalIgnoreCase))
                        return new JoinAllocation(s.Key);
                throw new RelayServiceException(RelayExceptionReason.JoinCodeNotFound, "Not Found: join code not found");
            }));
        }

        // Completed task, or a faulted one as the service's calls fail.
        static Task<T> Run<T>(Func<T> call)
        {
            try { return Task.FromResult(call()); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }
    }
}
