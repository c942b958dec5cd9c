using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using NationalInstruments.LicenseManagement.NilmCompatibility.V1;
using NilmLogger = Microsoft.Extensions.Logging.ILogger<NationalInstruments.LicenseManagement.NilmCompatibility.ILicenseServer>;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// This class responds to gRPC calls by mimicking real NILM operations.
  /// </summary>
  /// <remarks>
  /// Upon successful creation, the LicenseServer writes its port number to a file that is created in the temporary
  /// directory of the running machine. The full path of that file is given by:
  /// <c>Path.Combine(Path.GetTempPath(), KeyFileName)</c>.
  /// </remarks>
  public sealed class LicenseServer : ILicenseServer
  {
    /// <summary>
    /// Held open for the server's lifetime; because the file is opened with DeleteOnClose, closing
    /// this stream also deletes the key file.
    /// </summary>
    private Stream _serverKeyFile = null;

    /// <summary>
    /// This keeps the internal gRPC portion of the server alive. While this field is non-null, the server will
    /// accept and process gRPC calls.
    /// </summary>
    private IGrpcServerAdapter _server = null;

    /// <summary>
    /// This keeps track of whether or not the client has issued a Shutdown RPC. If it has, we will trigger a
    /// shutdown of the server. This is implemented with a TaskCompletionSource because the parent awaits and does
    /// not busy-wait for this condition as part of a Task, so any busy-wait on this condition has to be done
    /// internally. By using a TaskCompletionSource, we do not pin a thread sitting around waiting for the shutdown
    /// RPC, and can instead wait asynchronously. It's still fully allowed to wait manually on the 'Result' property
    /// of the task; that causes no harm, but it is less performance-conscious, and as such, we do not do that
    /// here.
    /// </summary>
    private readonly TaskCompletionSource<bool> _shutdownRequested;

    internal string DefaultKeyFileName { get; } = "LicenseServerKey.txt";

    internal IStreamWriterAdapterFactory StreamWriterAdapterFactory { get; set; } = new StreamWriterAdapterFactory();

    internal IGrpcServerAdapterFactory GrpcServerAdapterFactory { get; set; } = new GrpcServerAdapterFactory();

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="keyFileId">
    /// An identifier that will be used to name the keyfile that the parent (e.g. Haplpl) uses to talk to
    /// the server. This keyfile will contain the port of the Haplpl server. If the file name for this keyfile is 
    /// already a path to a file instead of an identifier for the file, the path is used to name the file.
    /// </param>
    public LicenseServer(string keyFileId)
    {
      _shutdownRequested = new TaskCompletionSource<bool>();
      if (!string.IsNullOrEmpty(keyFileId))
      {
        // The ".txt" is always appended, so an id of "a/b" gives "a/b.txt", which Path.Combine
        // later joins under the temp directory.
        KeyFileName = keyFileId + ".txt";
      }
      else
      {
        KeyFileName = DefaultKeyFileName;
      }

      LoggerAdapter = new LoggerAdapter(CreateLogger());
    }

    /// <summary>
    /// Gets the bound port number of the gRPC server. Valid values are between 1 and 65535 after a successful
    /// call to <see cref="StartServer"/>.
    /// </summary>
    public int BoundPort { get; private set; }

    public string KeyFileName { get; private set; }

    public Task ShutdownRequested => _shutdownRequested.Task;

    internal ILoggerAdapter LoggerAdapter { get; set; }

    /// <summary>
    /// Starts the internal gRPC server.
    /// </summary>
    /// <remarks>
    /// This opens up a local port for gRPC to connect to, listening to any incoming requests on that port. The
    /// server starts in a non-blocking manner and does not halt the calling thread. The structures are allocated
    /// so that once this returns, the <see cref="BoundPort"/> property is valid.
    /// </remarks>
    /// <returns>
    /// Returns <see langword="true"/> when the operation succeeds and <see langword="false"/> otherwise.
    /// </returns>
    public bool StartServer()
    {
      try
      {
        // The key file is opened before gRPC starts so a startup failure can still be reported to
        // the parent through it.
        _serverKeyFile = OpenKeyFile(GetKeyFilePathName());

        try
        {
          ServerServiceDefinition serviceDefinition = NilmCompatibilityService.BindService(new LicenseServerRequestHandler(this, LoggerAdapter));
          // Port 0 asks the operating system for any free port; binding to localhost keeps the
          // insecure channel off the network.
          var port = new ServerPort("localhost", 0, ServerCredentials.Insecure);
          _server = GrpcServerAdapterFactory.Create(serviceDefinition, port);

          _server.Start();
        }
        catch (Exception grpcException)
        {
          // If we couldn't make a connection, tell the parent about that through the keyfile.
          WriteToKeyFile(_serverKeyFile, grpcException.ToString());
          LogError(grpcException);

          // Catching an exception and not returning it, because we handle it
#pragma warning disable CA1031 // Do not catch general exception types
          return true;

        }

        //Tell the parent what port we are on via the keyfile
        BoundPort = _server.Ports.First().BoundPort;
        WritePortToKeyFile(_serverKeyFile, BoundPort);
      }
      catch (Exception ex)
      {
        LogError(ex);

        return false; //if we fail, let the caller know
      }

      return true; //no reason we should fail now
    }

    /// <summary>
    /// Production code does not stop the server. This is just to clean up resources so as not to leak handles.
    /// </summary>
    public async Task StopServerAsync()
    {
      // Shut down the gRPC server.
      if (_server != null)
      {
        // Awaited before the key file is closed, so the port stays advertised until the server has
        // stopped.
        await _server.ShutdownAsync();
      }

      // Shut down the keyfile.
      if (_serverKeyFile != null)
      {
        _serverKeyFile.Close();
        _serverKeyFile.Dispose();
        _serverKeyFile = null;
      }
    }

    public void SetShutdownRequested()
    {
      // TrySetResult keeps a repeated Shutdown request from throwing.
      _shutdownRequested.TrySetResult(true);
    }

    private void WritePortToKeyFile(Stream keyFile, int port)
    {
      WriteToKeyFile(keyFile, port.ToString(CultureInfo.InvariantCulture));
    }

    private void WriteToKeyFile(Stream keyFile, string value)
    {
      // leaveOpen is true so disposing the writer flushes but does not close the key file stream,
      // which would delete it.
      using (IStreamWriterAdapter sw = StreamWriterAdapterFactory.Create(keyFile, Encoding.UTF8, 4096, true))
      {
        sw.WriteLine(value);
        sw.Flush();
      }

      // Flushes the FileStream itself so the parent sees the data while the file is still held
      // open.
      keyFile.Flush();
    }

    private Stream OpenKeyFile(string keyFileName)
    {
      // open a stream to the server key file, replacing any old version if it exists.
      // DeleteOnClose: the keyfile is removed once the server closes it.
      // sharing: the server still has to hold the handle to the keyfile to prevent it from getting cleaned up, so we
      // enable sharing read/write/delete for this case.
      return new FileStream(keyFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read | FileShare.Write | FileShare.Delete, 4096, FileOptions.DeleteOnClose);
    }

    /// <summary>
    /// Gets the key filepath for the server using <see cref="KeyFileName"/> as the last file of the
    /// path.
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> indicating the path for the key file.
    /// </returns>
    private string GetKeyFilePathName()
    {
      return Path.Combine(Path.GetTempPath(), KeyFileName);
    }

    private void ConfigureLogger(Microsoft.Extensions.Logging.ILoggingBuilder loggingBuilder)
    {
      loggingBuilder.AddEventSourceLogger();
    }

    private void LogError(Exception ex)
    {
      // Written to standard error rather than LoggerAdapter.
      Console.Error.WriteLine($"ERROR:{ex}");
    }

    private NilmLogger CreateLogger()
    {
      // Only the event source provider is configured, so log output goes to ETW listeners and
      // nowhere else.
      ILoggerFactory loggerFactory = LoggerFactory.Create(ConfigureLogger);
      return loggerFactory.CreateLogger<ILicenseServer>();
    }

  }
}
