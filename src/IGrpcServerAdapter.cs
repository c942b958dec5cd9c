using System.Collections.Generic;
using System.Threading.Tasks;
using Grpc.Core;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// A gRPC server that can be started and shut down.
  /// </summary>
  internal interface IGrpcServerAdapter
  {
    IEnumerable<ServerServiceDefinition> Services { get; }

    IEnumerable<ServerPort> Ports { get; }

    Task ShutdownAsync();

    void Start();
  }
}
