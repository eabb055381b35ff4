/*
 * Computes the display properties of ordinary soft debugger stack frames. The sequence point at
 * the frame's IL offset comes from external debug info when the session enables external source
 * debugging, and otherwise from the module's own symbol reader. A visible sequence point is
 * written back into the frame as its location before the other properties are read. The frame
 * origin comes from the sequence point's document when the host supplied that document, and
 * otherwise from the frame's external code info.
 */
using Mono.Debugger.Soft;
using Mono.Debugging.Autofac;
using Mono.Debugging.Backend.CallStacks;
using Mono.Debugging.Client.CallStacks;
using Mono.Debugging.Soft.Breakpoints;
using Mono.Debugging.Soft.Utils;
using Mono.Debugging.Utils;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Metadata.Debug;

namespace Mono.Debugging.Soft.CallStacks
{
	[DebuggerSessionComponent(typeof(SoftDebuggerType))]
	public class SoftStackFramePropertiesProvider : IStackFramePropertiesProvider<StackFrame>
	{
		private readonly SoftDebuggerSession mySession;

		public SoftStackFramePropertiesProvider(SoftDebuggerSession session)
		{
			mySession = session;
		}

		public bool IsApplicable(IStackFrame<StackFrame> frame)
		{
			return frame is Debugging.Backend.CallStacks.StackFrame<StackFrame>;
		}

		public IStackFrameProperties GetFrameProperties(IStackFrame<StackFrame> frame, FramePropertiesCalculationOptions options)
		{
			var stackFrame = frame.Frame;
			return CreateStackFrame(stackFrame, options.CanGetDebugInfoFromHost);
		}

		private StackFrameProperties CreateStackFrame(StackFrame frame, bool canGetDebugInfoFromHost = false)
		{
			var currentSequencePoint = GetCurrentSequencePoint(frame, canGetDebugInfoFromHost);
			// The location has to be set before GetSourceLocation below reads it. A null or hidden
			// sequence point leaves the frame's existing location in place.
			UpdateLocation(frame, currentSequencePoint);
			
			var origin = GetFrameOrigin(frame, currentSequencePoint);
			return new StackFrameProperties(
				origin,
				frame.GetSourceLocation(mySession, true),
				frame.ILOffset,
				frame.GetLanguage(),
				false,
				frame.IsHidden(),
				frame.HasDebugInfo(),
				frame.TryGetTypeFQN(),
				frame.GetPresentationMethodName(mySession),
				frame.TryGetTypeName(),
				frame.TryGetNamespace(),
				frame.GetKind(),
				true,
				(uint) frame.Method.MetadataToken);
		}

		private StackFrameOrigin GetFrameOrigin(StackFrame frame, IManagedSequencePoint currentSequencePoint)
		{
			// Only symbols the host gave (decompiled or downloaded) say where the code comes from; the module's own
			// symbols don't, and external-code info decides for them.
			var documentOrigin = currentSequencePoint?.Document.Origin;
			var origin = documentOrigin is DebugDataOrigin.AVAILABLE_EXACT or DebugDataOrigin.AVAILABLE_WRONG_SOURCE_TIMESTAMP or DebugDataOrigin.AVAILABLE_WRONG_BUILD
				? documentOrigin.Value.ToFrameOrigin() : (StackFrameOrigin?) null;
			// An origin equal to the enum's default value also falls back to the external code
			// info, the same as having no origin at all.
			if (origin == default(StackFrameOrigin))
				return frame.GetExternalCodeInfo(mySession).ToFrameOrigin();
			
			return origin ?? frame.GetExternalCodeInfo(mySession).ToFrameOrigin();
		}

		private static void UpdateLocation(StackFrame frame, IManagedSequencePoint currentSequencePoint)
		{
			if (currentSequencePoint == null || currentSequencePoint.IsHidden)
				return;

			var symUrl = currentSequencePoint.Document.Url;

			// The method index is passed as -1 and the frame's IL offset is kept. The URL, lines,
			// columns and checksum all come from the sequence point.
			var location = new FrameLocation(
				frame.VirtualMachine,
				frame.Method, -1, frame.ILOffset,
				symUrl, currentSequencePoint.StartLine,
				currentSequencePoint.StartColumn, currentSequencePoint.EndLine,
				currentSequencePoint.EndColumn, currentSequencePoint.Document.Checksum);
			frame.SetLocation(location);
		}

		private IManagedSequencePoint GetCurrentSequencePoint(StackFrame frame, bool canGetDebugInfoFromHost)
		{
			var softMethod = frame.Method;
			// External debug info wins when it yields a sequence point, and a null result falls
			// through to the module's own symbols.
			if (mySession.Options.EnableExternalSourceDebug)
			{
				var externalSp = mySession.GetExternalManagedSequencePoint(frame, true, canGetDebugInfoFromHost);
				if (externalSp != null)
					return externalSp;
			}

			var moduleInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(softMethod.DeclaringType.Module);
			var symbolReader = moduleInfo.Reader;
			// With no symbol reader, or no method symbol for the token, there is no sequence
			// point. The frame's location is then left as it is, and its origin comes from the
			// external code info.
			if (symbolReader == null)
				return null;

			var methodSymbol = symbolReader.GetMethod((uint) softMethod.MetadataToken);
			if (methodSymbol == null)
				return null;

			return methodSymbol.GetCurrentSequencePoint((uint) frame.ILOffset);
		}
	}
}
