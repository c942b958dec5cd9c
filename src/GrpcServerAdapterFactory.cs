using Grpc.Core;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Factory for creating <see cref="IGrpcServerAdapter"/> instances.
  /// </summary>
  internal sealed class GrpcServerAdapterFactory : IGrpcServerAdapterFactory
  {
    /// <summary>
    /// Create an instance of <see cref="IGrpcServerAdapter"/>.
    /// </summary>
    /// <param name="serviceDefinition">
    /// The service definition to use when creating the <see cref="IGrpcServerAdapter "/> instance.
    /// </param>
    /// <param name="port">
    /// The port to use when creating the <see cref="IGrpcServerAdapter"/>.
    /// </param>
    /// <returns>
    /// An instance of <see cref="IGrpcServerAdapter"/>.
    /// </returns>
    public IGrpcServerAdapter Create(ServerServiceDefinition serviceDefinition, ServerPort port)
    {
      // Each call builds a new, unstarted server; the caller owns it and must Start and later shut
      // it down.
      return new GrpcServerAdapter(serviceDefinition, port);
    }
  }
}
