// Stand-in for the IDE front end's protocol model of coverage (JetBrains.Rider.Model.RdDotCoverUnityConfigurationParameters):
// how the front end asks to start the Unity editor under coverage: the editor's path and its arguments.
using JetBrains.Rd;

namespace JetBrains.Rider.Model
{
  public class RdDotCoverUnityConfigurationParameters
  {
    public RdDotCoverUnityConfigurationParameters(string path, string arguments)
    {
      Path = path;
      Arguments = arguments;
    }

    public string Path { get; }
    public string Arguments { get; }

    public static readonly CtxReadDelegate<RdDotCoverUnityConfigurationParameters> Read = (ctx, reader) =>
      new RdDotCoverUnityConfigurationParameters(reader.ReadString(), reader.ReadString());

    public static readonly CtxWriteDelegate<RdDotCoverUnityConfigurationParameters> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Path);
      writer.Write(value.Arguments);
    };

    public override string ToString() => $"{Path} {Arguments}";
  }
}
