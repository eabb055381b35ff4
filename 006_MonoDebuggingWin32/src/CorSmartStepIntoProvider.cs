/*
 * Builds the list of calls a user can choose to step into from the current source statement. It
 * takes the IL between the current sequence point and the next one, decodes it instruction by
 * instruction, and turns each call, callvirt and newobj whose token resolves into a
 * SmartStepIntoElement. The element at or after the instruction pointer is reported as the current
 * choice, and CustomizeSmartStepIntoElements may adjust the list before it is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Debugger.Common.ManagedSymbols;
using Debugger.Common.Utils;
using JetBrains.Debugger.CorApi.ComInterop;
using JetBrains.Debugger.CorApi.SharpGenUtil;
using JetBrains.Debugger.CorApi.Utils;
using JetBrains.Metadata.Access;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils.CodeTextWriter;
using JetBrains.UI.Interop;
using JetBrains.Util;
using Mono.Debugging.Autofac;
using Mono.Debugging.Client;
using Mono.Debugging.Utils;
using Mono.Debugging.Win32.Utils;

namespace Mono.Debugging.Win32
{
  [DebuggerSessionComponent(typeof(CorDebuggerType))]
  public class CorSmartStepIntoProvider : SmartStepIntoProvider
  {
    private readonly CorDebuggerSession mySession;

    public CorSmartStepIntoProvider(ILogger logger, CorDebuggerSession session)
      : base(logger, session.ExpressionRangeProvider)
    {
      mySession = session;
    }

    public override SmartStepIntoInfo GetSmartStepIntoInfo(long threadId)
    {
      // An unknown thread id throws rather than returning null.
      var thread = mySession.ThreadsManager.GetThreadById(threadId) ?? throw new InvalidOperationException($"No thread with id {threadId}");
      var (activeIlFrame, method) = thread.Thread.GetActiveFrameInformation(mySession);
      IMetadataAssemblyInternals metadata;

      // This local function reads the captured metadata, so it must run only after metadata is
      // assigned below. It builds the generic decoding context from the current method, and on any
      // failure it logs an error and returns null.
      TypeDecodeContext GetContext()
      {
        try
        {
          var methodSpec = metadata!.GetMethodFromToken((MetadataToken)method.Token)?.Method;
          if (methodSpec == null)
          {
            Logger.Error($"Could not found metadata method for token: {method.Token}");
            return null;
          }

          return TypeDecodeContext.CreateContextFromMethod(methodSpec);
        }
        catch (Exception e)
        {
          Logger.Error(e, $"Failed to get type decode context for token: {method.Token}");
          return null;
        }
      }

      // Only exact or approximate IL-to-source mappings are used; any other mapping result falls
      // through to return null.
      activeIlFrame.GetIP(out uint ip, out var mappingResult).AssertSucceeded("activeIlFrame.GetIP(&ip, &mappingResult)");
      switch (mappingResult)
      {
        case CorDebugMappingResult.MAPPING_EXACT:
        case CorDebugMappingResult.MAPPING_APPROXIMATE:
        {
          // these mappings results fine for using in smart step into
          var currentSequencePoint = method.GetCurrentSequencePoint(ip);
          if (currentSequencePoint == null)
            return null;

          var nextSequencePoint = method.GetNextSequencePoint(currentSequencePoint);
          if (nextSequencePoint == null)
            return null;
              
          var function = activeIlFrame.GetFunction();
          var ilCode = function.GetILCode();
          var module = function.GetModule();
          var metadataInfo = mySession.AppDomainsManager.GetOrCreateModuleInfo(module);
          metadata = metadataInfo.Metadata?.MetadataAssembly?.Internals;
          if (metadata == null)
            return null;
              
          // If the next sequence point is not after the current one, the end is set to
          // uint.MaxValue, so only the code length bounds the loop. Example: offsets 10 and 25
          // give a length of 15.
          uint currentOffset = (uint)currentSequencePoint.Offset;
          uint nextOffset    = nextSequencePoint.Offset > currentOffset ? (uint)nextSequencePoint.Offset : uint.MaxValue;
          uint length = nextOffset - currentOffset;

          // The buffer starts at currentOffset, so stream positions are relative. In the example,
          // an instruction at position 4 is reported at IL offset 14.
          byte[] code = ilCode.GetEntireCode(currentOffset);
          TypeDecodeContext? context = GetContext();

          using var reader = new BinaryReader(new MemoryStream(code));
          var elements = new List<SmartStepIntoElement>();
          while (reader.BaseStream.Position < Math.Min(length, code.Length))
          {
            long ipStart = reader.BaseStream.Position;
            var instruction = ILMethodBody.DecodeInstruction(null, reader);
            var codeValue = instruction.Code.Value;
            if (codeValue != OpcodeValue.CallVirt &&
                codeValue != OpcodeValue.Call &&
                codeValue != OpcodeValue.Newobj)
            {
              continue;
            }

            // A token that fails to resolve is logged and skipped, so the remaining calls are
            // still listed.
            try
            {
              var token = (MetadataToken)instruction.Operand;
              var methodSpec = metadata.GetMethodFromToken(token, context);
              if (methodSpec == null)
                continue;

              string methodName = methodSpec.Method.GetMethodNameForSmartStepInto();
              elements.Add(new SmartStepIntoElement(methodName, methodSpec.Method.Token.Value, (int) (currentOffset + ipStart),
                methodSpec.ToCallType()));
            }
            catch (Exception e)
            {
              Logger.Error(e);
            }
          }

          uint ipCopy = ip;
          // Picks the first call at or past the IP; if every call lies before it, current equals
          // the element count. With an approximate mapping the choice moves one call further, but
          // never past the last element.
          var pointAfterCurrentPosition = elements.FirstOrDefault(el => el.Offset >= ipCopy);
          int current = pointAfterCurrentPosition != null ? elements.IndexOf(pointAfterCurrentPosition) : elements.Count;
          if (mappingResult == CorDebugMappingResult.MAPPING_APPROXIMATE && current < (elements.Count - 1))
            current++;

          CustomizeSmartStepIntoElements(elements, currentSequencePoint);

          return new SmartStepIntoInfo(current, -1, elements, method.Token, nextOffset);
        }
      }

      return null;
    }
  }
}
