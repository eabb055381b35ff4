namespace DORSANEX.Plugin.Implementation.Etw
{
  public partial class StreamingHandleFactory
  {
    /// <summary>
    /// Eight random lower-case letters and digits for a file name.
    /// </summary>
    internal static string GenerateRandomString()
    {
      const string alphabet = "abcdefghijklmnopqrstuvwxyz0123456789";
      var chars = new char[8];
      lock (ourRandom)
      {
        for (var i = 0; i < chars.Length; i++)
          chars[i] = alphabet[ourRandom.Next(alphabet.Length)];
      }

      return new string(chars);
    }
  }
}
