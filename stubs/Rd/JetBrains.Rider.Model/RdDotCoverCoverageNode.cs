// Stand-in for the IDE front end's protocol model of coverage (JetBrains.Rider.Model.RdDotCoverCoverageNode): a node
// of a snapshot's coverage tree as the front end shows it: id, name, icon, coverage, statements and the priority by
// which siblings are ordered. Plain data, carried by value.
using JetBrains.Rd;
using JetBrains.Rd.Impl;

namespace JetBrains.Rider.Model
{
  public class RdDotCoverCoverageNode
  {
    public RdDotCoverCoverageNode(int id, string name, IconModel icon, int coveragePercent, int totalStatements, int uncoveredStatements, byte priority)
    {
      Id = id;
      Name = name;
      Icon = icon;
      CoveragePercent = coveragePercent;
      TotalStatements = totalStatements;
      UncoveredStatements = uncoveredStatements;
      Priority = priority;
    }

    public int Id { get; }
    public string Name { get; }
    public IconModel Icon { get; }
    public int CoveragePercent { get; }
    public int TotalStatements { get; }
    public int UncoveredStatements { get; }
    public byte Priority { get; }

    private static readonly CtxReadDelegate<string> ReadNullableString = SerializersEx.NullableClass(Serializers.ReadString);
    private static readonly CtxWriteDelegate<string> WriteNullableString = SerializersEx.NullableClass(Serializers.WriteString);

    public static readonly CtxReadDelegate<RdDotCoverCoverageNode> Read = (ctx, reader) =>
      new RdDotCoverCoverageNode(reader.ReadInt(), reader.ReadString(), new IconModel(ReadNullableString(ctx, reader)), reader.ReadInt(),
        reader.ReadInt(), reader.ReadInt(), reader.ReadByte());

    public static readonly CtxWriteDelegate<RdDotCoverCoverageNode> Write = (ctx, writer, value) =>
    {
      writer.Write(value.Id);
      writer.Write(value.Name);
      WriteNullableString(ctx, writer, value.Icon?.Name);
      writer.Write(value.CoveragePercent);
      writer.Write(value.TotalStatements);
      writer.Write(value.UncoveredStatements);
      writer.Write(value.Priority);
    };

    public override string ToString() =>
      $"#{Id} {Name} [{Icon}] {CoveragePercent}% ({TotalStatements - UncoveredStatements}/{TotalStatements} statements) priority {Priority}";
  }
}
