// Stand-in for a Roslyn internal (Microsoft.CodeAnalysis.Debugging.PortableCustomDebugInfoKinds): the ids of the
// custom debug information records of the portable PDB format.
using System;

namespace Microsoft.CodeAnalysis.Debugging
{
  public static class PortableCustomDebugInfoKinds
  {
    public static readonly Guid AsyncMethodSteppingInformationBlob = new Guid("54FD2AC5-E925-401A-9C2A-F94F171072F8");
    public static readonly Guid StateMachineHoistedLocalScopes = new Guid("6DA9A61E-F8C7-4874-BE62-68BC5630DF71");
    public static readonly Guid DynamicLocalVariables = new Guid("83C563C4-B4F3-47D5-B824-BA5441477EA8");
    public static readonly Guid TupleElementNames = new Guid("ED9FDF71-8879-4747-8ED3-FE5EDE3CE710");
    public static readonly Guid EncLocalSlotMap = new Guid("755F52A8-91C5-45BE-B4B8-209571E552BD");
    public static readonly Guid EncLambdaAndClosureMap = new Guid("A643004C-0240-496F-A783-30D64F4979DE");
  }
}
