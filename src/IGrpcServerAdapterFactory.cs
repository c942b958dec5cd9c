using Grpc.Core;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Creates <see cref="IGrpcServerAdapter"/> instances.
  /// </summary>
  internal interface IGrpcServerAdapterFactory
  {
    IGrpcServerAdapter Create(ServerServiceDefinition serviceDefinition, ServerPort port);
  }
}
