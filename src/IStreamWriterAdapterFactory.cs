/*
 * Makes IStreamWriterAdapter writers over a stream, with a given encoding, buffer size and
 * leave-open flag.
 */
using System.IO;
using System.Text;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Creates <see cref="IStreamWriterAdapter"/> instances.
  /// </summary>
  internal interface IStreamWriterAdapterFactory
  {
    IStreamWriterAdapter Create(Stream stream, Encoding encoding, int bufferSize, bool leaveOpen);
  }
}
