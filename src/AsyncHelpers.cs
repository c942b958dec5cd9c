using System.Threading.Tasks;

namespace NationalInstruments.LicenseManagement.NilmCompatibility
{
  /// <summary>
  /// Extension methods for Task and Task&lt;TResult&gt; to improve expressively.
  /// </summary>
  public static class AsyncHelpers
  {
    /// <summary>
    /// Discards the result of an asynchronous operation.
    /// </summary>
    /// <param name="task">
    /// The task whose result to ignore.
    /// </param>
    public static void IgnoreAwaitTag(this Task task)
    {
    }
  }
}
