/*
 * Backslash delimiter: Normalize turns forward slashes into backslashes, then strips leading
 * backslashes.
 */
namespace Torritix.Obviria.FrameworkCore.IO
{
  public struct BackSlash : IPathDelimiter
  {
    public string Delimiter => "\\";

    public string Normalize(string sourcePath)
    {
      return sourcePath.Replace("/", Delimiter).TrimStart(System.Convert.ToChar(Delimiter));
    }
  }
}
