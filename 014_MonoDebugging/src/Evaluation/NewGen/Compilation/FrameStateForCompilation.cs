/*
 * Carries the stopped frame's data that expression compilation needs, plus the named user objects
 * exposed to the expression; both types only store their constructor arguments.
 */
using System.Collections.Generic;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.MetadataAndPdb;

namespace Mono.Debugging.Evaluation.NewGen.Compilation
{
	public class UserObject
	{
		public UserObject (string name, string fullName, string type)
		{
			Name = name;
			FullName = fullName;
			Type = type;
		}

		public string Name { get; }
		public string FullName { get; }
		public string Type { get; }
	}

	public class FrameStateForCompilation
	{
		public DebuggerModuleMetadata ContextMethodModule { get; }
		public int MethodToken { get; }
		public int ILOffset { get; }
		/// <summary>
		/// Null makes the compiler read the token from the method body itself.
		/// </summary>
		public int? LocalSigToken { get; }
		public IManagedSymbolMethod SymbolMethod { get; }
		public IManagedSymbolReader SymbolReader { get; }
		public IReadOnlyList <UserObject> UserObjects { get; }
		/// <summary>
		/// Defaults to 1 and is passed through as the method version of the evaluation context.
		/// </summary>
		public int MethodVersion { get; }

		public FrameStateForCompilation (DebuggerModuleMetadata contextMethodModule, int methodToken, int ilOffset, int? localSigToken,
		                                 IManagedSymbolMethod symbolMethod, IManagedSymbolReader symbolReader,
		                                 IReadOnlyList <UserObject> userObjects, int methodVersion = 1)
		{
			ContextMethodModule = contextMethodModule;
			MethodToken = methodToken;
			ILOffset = ilOffset;
			LocalSigToken = localSigToken;
			SymbolMethod = symbolMethod;
			SymbolReader = symbolReader;
			UserObjects = userObjects;
			MethodVersion = methodVersion;
		}
	}
}
