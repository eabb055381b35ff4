/*
 * Integer-to-bool conversions treating any nonzero value as true, as used when checking Win32 BOOL
 * results such as DuplicateHandle and CloseHandle.
 */
namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
  internal static class ValueTypeEx
  {
    internal static bool ToBool(this int value) { return value != 0; }
    internal static bool ToBool(this uint value) { return value != 0; }
    internal static bool ToBool(this byte value) { return value != 0; }
    internal static int ToInt(this bool value) { return value ? 1 : 0; }
  }
}
