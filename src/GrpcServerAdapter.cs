using System.Collections.Generic;
using System.Threading.Tasks;
using Grpc.Core;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Adapter for Grpc Server class.
  /// </summary>
  internal sealed class GrpcServerAdapter : IGrpcServerAdapter
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="GrpcServerAdapter"/> class.
    /// </summary>
    /// <param name="serviceDefinition">
    /// The service definition containing the service rpcs to expose on the server being created.
    /// </param>
    /// <param name="port">
    /// The port configuration to use when creating the underlying server.
    /// </param>
    public GrpcServerAdapter(ServerServiceDefinition serviceDefinition, ServerPort port)
    {
      // The server holds exactly one service and one port; Start must be called before the port's
      // bound number is meaningful.
      InnerServer = new Server
      {
        Services = { serviceDefinition },
        Ports = { port },
      };
    }

    /// <summary>
    /// Gets the <see cref="ServerServiceDefinition"/> for the underlying Grpc server.
    /// </summary>
    /// <value>
    /// Gets the <see cref="ServerServiceDefinition"/> for the underlying Grpc server.
    /// </value>
    public IEnumerable<ServerServiceDefinition> Services => InnerServer.Services;

    /// <summary>
    /// Gets the <see cref="ServerPort"/> for the underlying Grpc server.
    /// </summary>
    /// <value>
    /// Gets the <see cref="ServerPort"/> for the underlying Grpc server.
    /// </value>
    public IEnumerable<ServerPort> Ports => InnerServer.Ports;

    /// <summary>
    /// Owned by this adapter; callers reach the Grpc server only through Start, ShutdownAsync and
    /// the two read-only views.
    /// </summary>
    private Server InnerServer { get; set; }

    /// <summary>
    /// Shutdown the underlying Grpc server.
    /// </summary>
    /// <returns>
    /// Task returned by the underlying call to Grpc server shutdown.
    /// </returns>
    public Task ShutdownAsync()
    {
      // The returned task completes only once in-flight calls finish, so awaiting it is what makes
      // shutdown complete.
      return InnerServer.ShutdownAsync();
    }

    /// <summary>
    /// Start the underlying Grpc server.
    /// </summary>
    public void Start()
    {
      // With port 0 the operating system picks the port during Start, so Ports is read for the
      // real number only after this returns.
      InnerServer.Start();
    }
  }
}
