/*
 * Interprets the IL of one evaluation method against a debuggee, one instruction at a time, and
 * sends every read or write of target state through an IInterpreterContext. ILCodeInterpreter only
 * holds the shared context, metadata loader and arithmetic helper. Each public call builds a fresh
 * SingleMethodInterpreter and calls Init, which sizes the operand stack, splits local indices
 * between frame locals and synthetic slots, and builds the generic substitution map. It then calls
 * Execute. Execute loops over the instruction array and keeps an operand stack of
 * IDebuggerStackValue wrappers that record where each entry came from: a plain value, an address
 * of another entry, a synthetic local, an ldtoken operand or a function pointer. Calls are first
 * offered to hooks for arrays, Nullable and debugger intrinsics; the rest may be resolved
 * virtually and are then forwarded to the context, and evaluation ends at ret or when the
 * instructions run out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Diagnostics;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Metadata.Utils;
using JetBrains.Util;
using Mono.Debugging.Utils;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  /// <summary>
  /// Shares one context, metadata loader and arithmetic object across runs; all per-run state lives
  /// in a new SingleMethodInterpreter, so one run leaves nothing behind for the next.
  /// </summary>
  public class ILCodeInterpreter<TValue> : IILCodeInterpreter<TValue>
    where TValue : class
  {
    private readonly IInterpreterContext<TValue> myInterpreterContext;
    private readonly MetadataLoader myMetadataLoader;
    /// <summary>
    /// Read from the context once, so every SingleMethodInterpreter built from this object uses the
    /// same arithmetic implementation.
    /// </summary>
    private readonly IClrArithmetic myArithmetic;

    public ILCodeInterpreter([NotNull] IInterpreterContext<TValue> interpreterContext, [NotNull] MetadataLoader metadataLoader)
    {
      myInterpreterContext = interpreterContext;
      myMetadataLoader = metadataLoader;
      myArithmetic = interpreterContext.ClrArithmetic;
    }

    /// <summary>
    /// Runs an evaluation method in the frame of the context method: its ldloc/ldarg reach the frame's locals and
    /// arguments, and the frame's generic arguments stand for the generic parameters of both methods.
    /// </summary>
    public TValue ExecuteMethod([NotNull] IMetadataMethod metadataMethod, [NotNull] IMethodBody methodBody, [CanBeNull] IMetadataMethod contextMethod)
    {
      // Init has to run before Execute, because it allocates the operand stack, the synthetic
      // local slots and the substitution map that Execute reads.
      var singleMethodInterpreter = new SingleMethodInterpreter(metadataMethod, methodBody, this);
      // A non-null context method adds its own generic parameters to the substitution map, paired
      // by position with the frame's generic arguments.
      singleMethodInterpreter.Init(contextMethod);
      return singleMethodInterpreter.Execute();
    }

    /// <summary>
    /// Runs an evaluation method on an object (a display string): its first argument is that object, and there are no
    /// frame locals.
    /// </summary>
    public TValue ExecuteMethodInTypeContext([NotNull] IMetadataMethod metadataMethod, [NotNull] IMethodBody methodBody, [NotNull] TValue thisValue)
    {
      // The non-null thisValue switches the run into type-context mode: argument 0 becomes that
      // object, other argument indices fail, and no frame locals are exposed.
      var singleMethodInterpreter = new SingleMethodInterpreter(metadataMethod, methodBody, this, thisValue);
      // There is no context method here, so only the evaluation method's own generic parameters
      // are mapped to the frame's arguments.
      singleMethodInterpreter.Init(null);
      return singleMethodInterpreter.Execute();
    }

    /// <summary>
    /// Holds the mutable state of one run: the operand stack with sp and ip, the synthetic locals,
    /// a pending constrained type and the generic substitution. Init resets the stack pointer,
    /// instruction pointer and synthetic slots, so a second Init starts clean.
    /// </summary>
    private class SingleMethodInterpreter
    {
      private readonly IMetadataMethod myMetadataMethod;
      private readonly IMethodBody myMethodBody;
      private readonly IInterpreterContext<TValue> myInterpreterContext;
      private readonly MetadataLoader myMetadataLoader;

      /// <summary>
      /// Sized to the body's MaxStack in Init; sp is the next free slot, so the top entry sits at
      /// sp - 1.
      /// </summary>
      private IDebuggerStackValue[] myDebuggerStack; 
      private int sp;
      /// <summary>
      /// Index into instructions of the next instruction to run; Execute advances it before
      /// dispatch, and branches overwrite it with a target index.
      /// </summary>
      private int ip;
      private Instruction[] instructions;

      /// <summary>
      /// Zero in type-context mode, so every local index of the body then maps into extraLocals.
      /// </summary>
      private int originFrameLocalsCount; // Count of real variables
      private int generatedLocalsCount; // All locals
      private ExtraLocalValue[] extraLocals; // For indices between originFrameLocalsCount and generatedLocalsCount

      /// <summary>
      /// Set by a constrained. prefix and read by CallMethod, which hands it to BoxThis when the
      /// resolved owner is a value type; it is cleared after a call that reaches the context.
      /// </summary>
      private IMetadataType constrainedTo = null;
      private readonly IClrArithmetic myClrArithmetic;
      /// <summary>
      /// Maps generic parameters of the evaluation method, its declaring type and the context
      /// method to the frame's actual type arguments; it is passed to every context call that
      /// resolves a type, field or method.
      /// </summary>
      private Dictionary<IMetadataGenericArgument, IMetadataType> mySubstitution;

      /// <summary>The object a type-context method runs on (its argument 0); null in a method context.</summary>
      private readonly TValue myThisValue;

      /// <summary>
      /// Copies the shared services from the outer interpreter; thisValue defaults to null, which
      /// means method-context mode.
      /// </summary>
      public SingleMethodInterpreter(IMetadataMethod metadataMethod, IMethodBody methodBody, ILCodeInterpreter<TValue> ilCodeInterpreter, TValue thisValue = null)
      {
        myThisValue = thisValue;
        myMetadataMethod = metadataMethod;
        myMethodBody = methodBody;
        myInterpreterContext = ilCodeInterpreter.myInterpreterContext;
        myMetadataLoader = ilCodeInterpreter.myMetadataLoader;
        myClrArithmetic = ilCodeInterpreter.myArithmetic;
      }

      public void Init(IMetadataMethod contextMethod)
      {
        // MaxStack from the method body bounds the stack, and PushValue writes into this array
        // without growing it, so pushing past MaxStack throws IndexOutOfRangeException.
        myDebuggerStack = new IDebuggerStackValue[myMethodBody.MaxStack];
        sp = 0;
        ip = 0;

        // In type-context mode no frame locals are reachable, so the count is zero; otherwise the
        // frame's local count comes from the context.
        originFrameLocalsCount = myThisValue != null ? 0 : myInterpreterContext.GetLocalsCount(); 

        // Indices below the frame count are frame locals and the rest get synthetic slots; for
        // example, with 3 frame locals and 5 body locals, indices 3 and 4 map to extraLocals[0]
        // and extraLocals[1].
        generatedLocalsCount = myMethodBody.LocalVariables.Length;
        instructions = myMethodBody.Instructions;

        // There is some discrepancies with Locals length and variables indices, particularly in release mode, so we have this synthetic indices
        extraLocals = new ExtraLocalValue[generatedLocalsCount - originFrameLocalsCount];

        // Both arrays come from the debuggee frame and are paired by position with generic
        // parameters below.
        var frameGenericTypeArguments = myInterpreterContext.GetFrameGenericTypeArguments();
        var frameGenericMethodArguments = myInterpreterContext.GetFrameGenericMethodArguments();
        mySubstitution = new Dictionary<IMetadataGenericArgument, IMetadataType>();
        // Frame type arguments are bound to the declaring type's parameters and frame method
        // arguments to the method's generic arguments; a later assignment to the same key
        // overwrites an earlier one.
        for (int i = 0; i < frameGenericTypeArguments.Length; i++)
        {
          var argument = myMetadataMethod.DeclaringType.GenericParameters[i];
          mySubstitution[argument] = frameGenericTypeArguments[i];
        }
        for (int i = 0; i < frameGenericMethodArguments.Length; i++)
        {
          var argument = myMetadataMethod.GenericArguments[i];
          mySubstitution[argument] = frameGenericMethodArguments[i];
        }
        // The evaluation IL may refer to the context method's generic parameters, so those are
        // mapped too; each loop stops at the shorter of the frame list and the context method's
        // list.
        if (contextMethod != null)
        {
          for (var i = 0; i < frameGenericTypeArguments.Length && i < contextMethod.DeclaringType.GenericParameters.Length; i++)
            mySubstitution[contextMethod.DeclaringType.GenericParameters[i]] = frameGenericTypeArguments[i];
          for (var i = 0; i < frameGenericMethodArguments.Length && i < contextMethod.GenericArguments.Length; i++)
            mySubstitution[contextMethod.GenericArguments[i]] = frameGenericMethodArguments[i];
        }
      }

      public TValue Execute()
      {
        // The loop ends when ret returns or when ip moves past the last instruction; every opcode
        // without a handler throws.
        while (ip < instructions.Length)
        {
          // ip moves forward before dispatch, so a branch handler can overwrite it with the target
          // index and the next pass starts there.
          var instruction = instructions[ip++];
          switch (instruction.Code.Value)
          {
            case OpcodeValue.Ldarg_0:
            case OpcodeValue.Ldarg_1:
            case OpcodeValue.Ldarg_2:
            case OpcodeValue.Ldarg_3:
            case OpcodeValue.Ldarg_S:
            case OpcodeValue.Ldarg:
              {
                // The short, long and _0 to _3 forms all give their index through the same call,
                // so one handler serves them; GetArgument picks the frame or the type-context
                // object.
                var variableIndex = instruction.GetVariableIndexOperand();
                PushValue(GetArgument(variableIndex));
                break;
              }
            case OpcodeValue.Ldloc_0:
            case OpcodeValue.Ldloc_1:
            case OpcodeValue.Ldloc_2:
            case OpcodeValue.Ldloc_3:
            case OpcodeValue.Ldloc_S:
            case OpcodeValue.Ldloc:
              {
                var variableIndex = instruction.GetVariableIndexOperand();
                // A frame local comes back as a new SimpleValue, while a synthetic local comes
                // back as its ExtraLocalValue slot itself; reading Value from an empty slot throws
                // an internal error.
                var value = LoadLocal(variableIndex);
                PushValue(value);
                break;
              }

            case OpcodeValue.Stloc_0:
            case OpcodeValue.Stloc_1:
            case OpcodeValue.Stloc_2:
            case OpcodeValue.Stloc_3:
            case OpcodeValue.Stloc_S:
            case OpcodeValue.Stloc:
              {
                var variableIndex = instruction.GetVariableIndexOperand();
                var value = PopValue();
                // StoreLocal decides between a frame write, which needs permission to change
                // state, and a synthetic slot.
                StoreLocal(value, variableIndex);
                break;
              }

            case OpcodeValue.Ldarga_S:
            case OpcodeValue.Ldarga:
              {
                var variableIndex = instruction.GetVariableIndexOperand();
                // The argument is read through the context and wrapped, then pushed as a
                // TargetAddressValue; the address is only computed when a consumer reads Value.
                var value = myInterpreterContext.GetArgument(variableIndex);
                PushValueAddress(new SimpleValue(value));
                break;
              }

            case OpcodeValue.Starg_S:
            case OpcodeValue.Starg:
              {
                var variableIndex = instruction.GetVariableIndexOperand();
                // The popped value is written to the frame argument through the context.
                myInterpreterContext.SetArgument(variableIndex, PopValue());
                break;
              }

            case OpcodeValue.Ldloca_S:
            case OpcodeValue.Ldloca:
              {
                var variableIndex = instruction.GetVariableIndexOperand();
                // The address entry keeps the SimpleValue or ExtraLocalValue as OriginValue, so
                // initobj, ldfld and constructor calls can reach the local itself by unwrapping
                // it.
                var value = LoadLocal(variableIndex);
                PushValueAddress(value);
                break;
              }

            case OpcodeValue.Ldnull:
              // Pushes an untyped null; castclass and isinst build typed nulls instead.
              PushValue(myInterpreterContext.CreateNullReference());
              break;

            case OpcodeValue.Ldc_I4_M1:
            case OpcodeValue.Ldc_I4_0:
            case OpcodeValue.Ldc_I4_1:
            case OpcodeValue.Ldc_I4_2:
            case OpcodeValue.Ldc_I4_3:
            case OpcodeValue.Ldc_I4_4:
            case OpcodeValue.Ldc_I4_5:
            case OpcodeValue.Ldc_I4_6:
            case OpcodeValue.Ldc_I4_7:
            case OpcodeValue.Ldc_I4_8:
            case OpcodeValue.Ldc_I4_S:
            case OpcodeValue.Ldc_I4:
              {
                // All twelve forms share this handler, so GetInt32Operand has to yield the
                // constant for the short forms as well, such as -1 for Ldc_I4_M1.
                var operand = instruction.GetInt32Operand();
                PushValue(myInterpreterContext.CreatePrimitiveValue(operand));
                break;
              }

            case OpcodeValue.Ldc_I8:
              {
                // Each constant keeps its CLR type (long, float or double) when it is turned into
                // a target value.
                var operand = instruction.GetInt64Operand();
                PushValue(myInterpreterContext.CreatePrimitiveValue(operand));
                break;
              }

            case OpcodeValue.Ldc_R4:
              {
                var operand = instruction.GetSingleOperand();
                PushValue(myInterpreterContext.CreatePrimitiveValue(operand));
                break;
              }

            case OpcodeValue.Ldc_R8:
              {
                var operand = instruction.GetDoubleOperand();
                PushValue(myInterpreterContext.CreatePrimitiveValue(operand));
                break;
              }

            case OpcodeValue.Dup:
              // The wrapper object is copied rather than the value, so both slots keep the same
              // origin, address or synthetic slot.
              DupValue();
              break;

            case OpcodeValue.Pop:
              PopValue();
              break;

            case OpcodeValue.Jmp:
              // These opcodes are rejected with a not-implemented error.
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Callvirt:
              {
                // The operand names the declared method; CallVirtualMethod resolves the override
                // on the runtime type of this.
                var operand = instruction.GetMethodInstantiationOperand();
                CallVirtualMethod(operand);
                break;
              }

            case OpcodeValue.Call:
              {
                var call = instruction.GetMethodInstantiationOperand();
                // A call right after ldtoken shows up as an LdtokenOperandValue on top of the
                // stack. Only a method named GetTypeFromHandle on a type token is handled, and it
                // turns the token into a target Type object using the substitution map.
                if (TopStackValue() is LdtokenOperandValue)
                {
                  var value1 = (LdtokenOperandValue)PopStackValue();
                  var operand = value1.Operand;
                  if (operand != null)
                  {
                    var metadataType = operand as IMetadataType;
                    if (metadataType != null)
                    {
                      var type = metadataType;
                      if (call.MethodSpecification.Method.Name == "GetTypeFromHandle")
                      {
                        var typeObject = myInterpreterContext.GetTypeObject(type, mySubstitution);
                        PushValue(typeObject);
                        break;
                      }
                      throw InterpreterErrors.NotImplemented($"Unsupported call {call.MethodSpecification.Method} on ldtoken type operand");
                    }
                  }
                  // Tokens for anything other than a type end here.
                  throw InterpreterErrors.NotImplemented($"Handling Ldtoken operands of type {value1.Operand.GetType()} is not supported yet");
                }
                else if (call.MethodSpecification.Method.IsConstructor())
                {
                  // A call to a constructor, unlike newobj, runs on an existing instance such as a
                  // value-type local passed by address. NewObject pops the arguments and builds a
                  // new object, then the instance entry under them is unwrapped to its origin and
                  // the new contents are copied into it.
                  var newValue = NewObject(call.MethodSpecification);
                  var value = PopStackValue();
                  var simpleValue = UnwrapOriginValue(value);
                  var tValue = simpleValue.Value;
                  myInterpreterContext.CopyTo(newValue, tValue);
                }
                else
                  CallMethod(call);
                break;
              }

            case OpcodeValue.Calli:
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Ret:
              {
                var value = TryPopValue();
                
                // Handling of return inside try block
                if (value == null)
                  return default (TValue);

                // The return value is normalized against the declared return type with generic
                // parameters substituted, so a generic T is returned as its frame-specific type.
                var returnType = myMetadataMethod.Signature.ReturnType;
                
                return myInterpreterContext.NormalizeReturnValue(returnType, mySubstitution, value);
              }

            case OpcodeValue.Br_S:
            case OpcodeValue.Br:
              // The branch target is returned as an index into instructions, which is what ip
              // counts.
              ip = instruction.GetBranchTargetInstructionIndex(instructions);
              break;

            case OpcodeValue.Brfalse_S:
            case OpcodeValue.Brfalse:
              // The branch is taken when the popped value is zero or a null reference; brtrue
              // below negates the same test.
              Branch1(instruction, value => myInterpreterContext.IsZeroOrNull(value));
              break;

            case OpcodeValue.Brtrue_S:
            case OpcodeValue.Brtrue:
              Branch1(instruction, value => !myInterpreterContext.IsZeroOrNull(value));
              break;

            case OpcodeValue.Beq_S:
            case OpcodeValue.Beq:
            case OpcodeValue.Bne_Un_S:
            case OpcodeValue.Bne_Un:
              // Both branch groups go through Branch2, where two references are compared by
              // address and two primitives by value.
              Branch2(instruction, referencesAllowed: true);
              break;

            case OpcodeValue.Bge_S:
            case OpcodeValue.Bge:
            case OpcodeValue.Bgt_S:
            case OpcodeValue.Bgt:
            case OpcodeValue.Bgt_Un_S:
            case OpcodeValue.Bgt_Un:
            case OpcodeValue.Bge_Un_S:
            case OpcodeValue.Bge_Un:
            case OpcodeValue.Ble_S:
            case OpcodeValue.Ble:
            case OpcodeValue.Ble_Un_S:
            case OpcodeValue.Ble_Un:
            case OpcodeValue.Blt_S:
            case OpcodeValue.Blt:
            case OpcodeValue.Blt_Un_S:
            case OpcodeValue.Blt_Un:
              Branch2(instruction, referencesAllowed: false);
              break;

            case OpcodeValue.Ceq:
              // The result of the comparison is pushed as an integer value made by the context,
              // not used to move ip.
              Compare2AndPushResult(instruction.Code, true);
              break;

            case OpcodeValue.Cgt:
            case OpcodeValue.Cgt_Un:
            case OpcodeValue.Clt:
            case OpcodeValue.Clt_Un:
              Compare2AndPushResult(instruction.Code, false);
              break;

            case OpcodeValue.Switch:
              // A switch table is not supported and aborts evaluation.
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Ldind_I1:
            case OpcodeValue.Ldind_U1:
            case OpcodeValue.Ldind_I2:
            case OpcodeValue.Ldind_U2:
            case OpcodeValue.Ldind_I4:
            case OpcodeValue.Ldind_U4:
            case OpcodeValue.Ldind_I:
            case OpcodeValue.Ldind_I8:
            case OpcodeValue.Ldind_R4:
            case OpcodeValue.Ldind_R8:
              // Each ldind opcode maps to the element type it reads; LdInd resolves native int to
              // the target's pointer size before reading memory.
              var ldindType = instruction.Code.Value.ToConversionElementType();
              LdInd(ldindType);
              break;

            case OpcodeValue.Stind_I:
            case OpcodeValue.Stind_I1:
            case OpcodeValue.Stind_I2:
            case OpcodeValue.Stind_I4:
            case OpcodeValue.Stind_I8:
            case OpcodeValue.Stind_R4:
            case OpcodeValue.Stind_R8:
              // The stind forms mirror ldind: the element type chosen here fixes how many bytes
              // StInd writes.
              var stindType = instruction.Code.Value.ToConversionElementType();
              StInd(stindType);
              break;

            case OpcodeValue.Ldind_Ref:
              LdIndRef();
              break;

            case OpcodeValue.Stind_Ref:
              StIndRef();
              break;

            case OpcodeValue.Neg:
            case OpcodeValue.Not:
              {
                // The operand is turned into a CLR primitive, and an ArithmeticException from the
                // arithmetic helper is rethrown as an expected exception, in the same way as
                // binary operations.
                var tValue = PopValue();
                var value = myInterpreterContext.AsPrimitive(tValue, out var isReference);
                
                try
                {
                  var result = myClrArithmetic.EvaluateUnary(instruction.Code, value, true);
                  var tValueResult = myInterpreterContext.CreatePrimitiveValue(result);
                  PushValue(tValueResult);
                }
                catch(System.ArithmeticException e)
                {
                  throw InterpreterErrors.ExpectedException(e);
                }
              }
              break;

            case OpcodeValue.Div_Un:
            case OpcodeValue.Rem_Un:
            case OpcodeValue.Shr_Un:
            case OpcodeValue.Add_Ovf_Un:
            case OpcodeValue.Mul_Ovf_Un:
            case OpcodeValue.Sub_Ovf_Un:
              // The unsigned and overflow-checked unsigned forms pass signed: false, so the
              // arithmetic helper treats the bit patterns as unsigned.
              EvaluateBinary(instruction, signed: false);
              break;

            case OpcodeValue.Add:
            case OpcodeValue.Add_Ovf:
            case OpcodeValue.And:
            case OpcodeValue.Div:
            case OpcodeValue.Mul:
            case OpcodeValue.Mul_Ovf:
            case OpcodeValue.Or:
            case OpcodeValue.Rem:
            case OpcodeValue.Shl:
            case OpcodeValue.Shr:
            case OpcodeValue.Sub:
            case OpcodeValue.Sub_Ovf:
            case OpcodeValue.Xor:
              EvaluateBinary(instruction, signed: true);
              break;

            case OpcodeValue.Cpobj:
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Ldobj:
            {
              // Ldobj either copies a value type out of target memory or pushes the entry back,
              // depending on what the address entry resolves to.
              var metadataType = instruction.GetMetadataTypeOperand();
              LdIndValueType(metadataType);
              break;
            }

            case OpcodeValue.Ldstr:
            {
              // The string literal is created in the debuggee through the context.
              var operand = instruction.GetStringOperand();
              var value = myInterpreterContext.CreateStringValue(operand);
              PushValue(value);
              break;
            }

            case OpcodeValue.Newobj:
              {
                var methodSpecification = instruction.GetMethodSpecificationOperand();
                // NewObject pops the constructor arguments, and the created object is pushed as a
                // plain value.
                var value = NewObject(methodSpecification);
                PushValue(value);
                break;
              }

            case OpcodeValue.Castclass:
            case OpcodeValue.Isinst:
              {
                var metadataType = instruction.GetMetadataTypeOperand();
                // Castclass throws on a failed cast, while isinst pushes a typed null instead.
                MakeCast(metadataType, instruction.Code.Value == OpcodeValue.Castclass);
                break;
              }

            case OpcodeValue.Throw:
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Ldfld:
              {
                var fieldSpecification = instruction.GetFieldSpecificationOperand();
                // The object entry may be an address from ldloca or ldflda; unwrapping to the
                // origin yields the struct or object itself, so fields of a local struct are read
                // from that local. A null reference raises NullReferenceException as an expected
                // exception.
                var stackValue = PopStackValue();
                var tValue = UnwrapOriginValue(stackValue).Value;
                ThrowIfNullReference(tValue);
                var fieldValue = myInterpreterContext.GetFieldValue(fieldSpecification, mySubstitution, tValue);
                PushValue(fieldValue);
                break;
              }

            case OpcodeValue.Ldflda:
              {
                var fieldSpecification = instruction.GetFieldSpecificationOperand();
                var stackValue = PopStackValue();
                var tValue = UnwrapOriginValue(stackValue).Value;
                ThrowIfNullReference(tValue);
                var fieldValue = myInterpreterContext.GetFieldValue(
                  fieldSpecification, mySubstitution, tValue);

                // The field value is wrapped and pushed as an address entry, so a following ldfld,
                // stfld or call unwraps it back to the field value.
                PushValueAddress(new SimpleValue(fieldValue));
                break;
              }

            case OpcodeValue.Stfld:
              {
                // Field, static field and array stores ask the context first whether changing
                // debuggee state is allowed.
                AssertStateChangeAllowed();
                var fieldSpecification = instruction.GetFieldSpecificationOperand();
                // Pop2 returns the top entry first, which is the value to store, then the object
                // beneath it.
                var (value, stackObjValue) = Pop2();
                myInterpreterContext.SetFieldValue(fieldSpecification, mySubstitution, stackObjValue, value);
                break;
              }

            case OpcodeValue.Ldsfld:
              {
                var fieldSpecification = instruction.GetFieldSpecificationOperand();
                // Static fields are resolved through the substitution map, so a static field of a
                // generic class is read for the frame's instantiation.
                var fieldValue = myInterpreterContext.GetStaticFieldValue(fieldSpecification, mySubstitution);
                PushValue(fieldValue);
                break;
              }

            case OpcodeValue.Ldsflda:
              {
                var fieldSpecification = instruction.GetFieldSpecificationOperand();
                // Like ldflda, the static field value is wrapped as an address entry instead of a
                // raw address.
                var fieldValue = myInterpreterContext.GetStaticFieldValue(fieldSpecification, mySubstitution);

                PushValueAddress(new SimpleValue(fieldValue));
                break;
              }

            case OpcodeValue.Stsfld:
              {
                AssertStateChangeAllowed();
                var fieldSpecification = instruction.GetFieldSpecificationOperand();
                var value = PopValue();
                myInterpreterContext.SetStaticFieldValue(fieldSpecification, mySubstitution, value);
                break;
              }

            case OpcodeValue.Stobj:
              {
                var metadataType = instruction.GetMetadataTypeOperand();
                // StObj writes a value of the token's type to the address beneath it on the stack.
                StObj(metadataType);
                break;
              }

            case OpcodeValue.Box:
              {
                var metadataType = instruction.GetMetadataTypeOperand();
                var value = PopValue();
                // Boxing is done in the debuggee through the context, with the token type
                // substituted.
                var boxValue = myInterpreterContext.Box(value, metadataType, mySubstitution);
                PushValue(boxValue);
                break;
              }

            case OpcodeValue.Newarr:
              {
                var metadataType = instruction.GetMetadataTypeOperand();
                // The length is read as an int32 by PopNativeInt, whatever the target's bitness.
                var length = PopNativeInt();
                var value = myInterpreterContext.NewSzArray(metadataType, mySubstitution, length);
                PushValue(value);
                break;
              }

            case OpcodeValue.Ldlen:
              {
                var arrayValue = PopValue();
                // The array length is pushed as a primitive value created by the context.
                var arrayLength = myInterpreterContext.GetArrayLength(arrayValue);
                var value = myInterpreterContext.CreatePrimitiveValue(arrayLength);
                PushValue(value);
                break;
              }

            case OpcodeValue.Ldelema: // Load element address, that's why Ldelem_* branch below is different
              throw InterpreterErrors.NotImplemented(instruction);
            case OpcodeValue.Ldelem_I1:
            case OpcodeValue.Ldelem_U1:
            case OpcodeValue.Ldelem_I2:
            case OpcodeValue.Ldelem_U2:
            case OpcodeValue.Ldelem_I4:
            case OpcodeValue.Ldelem_U4:
            case OpcodeValue.Ldelem_I8:
            case OpcodeValue.Ldelem_I:
            case OpcodeValue.Ldelem_R4:
            case OpcodeValue.Ldelem_R8:
              {
                var elementType = instruction.Code.Value.ToConversionElementType();
                // The index is on top and the array beneath it; the element read is then converted
                // to the opcode's element type, with native int resolved for the target.
                var index = PopNativeInt();
                var array = PopValue();
                var element = myInterpreterContext.GetArrayElement(array, index);
                var processedElement = ConvertPrimitive(element, elementType);

                PushValue(processedElement);
                break;
              }

            case OpcodeValue.Ldelem_Ref:
              {
                // Reference elements are pushed as returned, with no conversion.
                var index = PopNativeInt();
                var array = PopValue();
                var element = myInterpreterContext.GetArrayElement(array, index);

                PushValue(element);
                break;
              }

            case OpcodeValue.Stelem_I:
            case OpcodeValue.Stelem_I1:
            case OpcodeValue.Stelem_I2:
            case OpcodeValue.Stelem_I4:
            case OpcodeValue.Stelem_I8:
            case OpcodeValue.Stelem_R4:
            case OpcodeValue.Stelem_R8:
              {
                AssertStateChangeAllowed();
                var elementType = instruction.Code.Value.ToConversionElementType();
                // The value is on top, then the index, then the array, so they are popped in that
                // order; the value is converted to the opcode's element type before storing.
                var value = PopValue();
                var index = PopNativeInt();
                var array = PopValue();
                var processedElement = ConvertPrimitive(value, elementType);

                myInterpreterContext.SetArrayElement(array, processedElement, index);
                break;
              }

            case OpcodeValue.Stelem_Ref:
              {
                AssertStateChangeAllowed();
                var value = PopValue();
                var index = PopNativeInt();
                var array = PopValue();
                myInterpreterContext.SetArrayElement(array, value, index);
                break;
              }

            case OpcodeValue.Ldelem:
              {
                // The type token of ldelem is not read here; the element is pushed as the context
                // returns it.
                var index = PopNativeInt();
                var array = PopValue();
                var element = myInterpreterContext.GetArrayElement(array, index);
                PushValue(element);
                break;
              }

            case OpcodeValue.Stelem:
              {
                AssertStateChangeAllowed();
                var value = PopValue();
                var index = PopNativeInt();
                var array = PopValue();
                myInterpreterContext.SetArrayElement(array, value, index);
                break;
              }

            case OpcodeValue.Unbox:
            case OpcodeValue.Unbox_Any:
              {
                var metadataType = instruction.GetMetadataTypeOperand();
                var value = PopValue();
                // Unbox and unbox.any share one path: the context unboxes to the substituted token
                // type and the result is pushed as a value.
                var unboxValue = myInterpreterContext.Unbox(metadataType, mySubstitution, value);
                PushValue(unboxValue);
                break;
              }

            case OpcodeValue.Ldtoken:
              {
                // The raw operand is kept in an LdtokenOperandValue; only a following call can
                // consume it, because reading its Value throws.
                var operand = instruction.Operand;
                
                PushLdtokenOperandValue(operand);
                break;
              }

            case OpcodeValue.Refanyval:
            case OpcodeValue.Ckfinite:
            case OpcodeValue.Mkrefany:
            case OpcodeValue.Endfinally:
            case OpcodeValue.Leave:
            case OpcodeValue.Leave_S:
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Conv_I1:
            case OpcodeValue.Conv_I2:
            case OpcodeValue.Conv_I4:
            case OpcodeValue.Conv_I8:
            case OpcodeValue.Conv_R4:
            case OpcodeValue.Conv_R8:
            case OpcodeValue.Conv_U4:
            case OpcodeValue.Conv_U8:
            case OpcodeValue.Conv_U2:
            case OpcodeValue.Conv_U1:
            case OpcodeValue.Conv_I:
            case OpcodeValue.Conv_R_Un:
            case OpcodeValue.Conv_U:
            case OpcodeValue.Conv_Ovf_I1_Un:
            case OpcodeValue.Conv_Ovf_I2_Un:
            case OpcodeValue.Conv_Ovf_I4_Un:
            case OpcodeValue.Conv_Ovf_I8_Un:
            case OpcodeValue.Conv_Ovf_U1_Un:
            case OpcodeValue.Conv_Ovf_U2_Un:
            case OpcodeValue.Conv_Ovf_U4_Un:
            case OpcodeValue.Conv_Ovf_U8_Un:
            case OpcodeValue.Conv_Ovf_I_Un:
            case OpcodeValue.Conv_Ovf_U_Un:
            case OpcodeValue.Conv_Ovf_I1:
            case OpcodeValue.Conv_Ovf_U1:
            case OpcodeValue.Conv_Ovf_I2:
            case OpcodeValue.Conv_Ovf_U2:
            case OpcodeValue.Conv_Ovf_I:
            case OpcodeValue.Conv_Ovf_U:
            case OpcodeValue.Conv_Ovf_I4:
            case OpcodeValue.Conv_Ovf_U4:
            case OpcodeValue.Conv_Ovf_I8:
            case OpcodeValue.Conv_Ovf_U8:
              {
                var tValue = PopValue();
                // ResolveNativeInt picks the 32-bit or 64-bit form of the conversion from the
                // target's bitness before the arithmetic helper converts the primitive.
                var value = myInterpreterContext.AsPrimitive(tValue, out var isReference);
                var converted = myClrArithmetic.Conv(instruction.Code.ResolveNativeInt(myInterpreterContext.TargetIs64Bit), value);
                var result = myInterpreterContext.CreatePrimitiveValue(converted);
                PushValue(result);
                break;
              }

            case OpcodeValue.Arglist:
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Ldftn:
              {
                var methodInstantiation = instruction.GetMethodInstantiationOperand();
                // The function pointer entry only serves a following delegate constructor; reading
                // its Value throws.
                PushValue(new FunctionPointerValue(methodInstantiation));
                break;
              }

            case OpcodeValue.Ldvirtftn:
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Localloc:
            case OpcodeValue.Endfilter:
            case OpcodeValue.Tailcall:
              throw InterpreterErrors.NotImplemented(instruction);

            // Nop, break and the unaligned. and volatile. prefixes have no effect on
            // interpretation.
            case OpcodeValue.Nop:
              break;
            case OpcodeValue.Break:
              break;
            case OpcodeValue.Unaligned:
              break;
            case OpcodeValue.Volatile:
              break;

            case OpcodeValue.Initobj:
              {
                // Initobj needs an address entry. An uninitialized synthetic local gets a new
                // object of the token type, created without a constructor; any other origin has
                // its existing value filled with zeros in place.
                var stackValue = PopStackValue();
                if (stackValue is TargetAddressValue)
                {
                  var simpleValue = UnwrapOriginValue(stackValue);
                  var localValue = simpleValue as ExtraLocalValue;
                  if (localValue is ExtraLocalValue extraLocalValue && !extraLocalValue.IsInitialized)
                  {
                    var metadataType = instruction.GetMetadataTypeOperand();
                    var tValue1 = myInterpreterContext.NewObjectNoConstructor(metadataType, mySubstitution);
                    extraLocalValue.Value = tValue1;
                  }
                  else
                  {
                    var tValue = simpleValue.Value;
                    myInterpreterContext.FillZeros(tValue);
                  }
                }
                else throw InterpreterErrors.VerificationError("Instruction 'Initobj' can be called only on address operand");
              }
              break;

            case OpcodeValue.Constrained:
              {
                var metadataType = instruction.GetMetadataTypeOperand();
                // The constrained type only affects the next call, which boxes a value-type this
                // with it.
                MarkConstrained(metadataType);
                break;
              }

            case OpcodeValue.Cpblk:
            case OpcodeValue.Initblk:
            case OpcodeValue.No:
            case OpcodeValue.Rethrow:
            case OpcodeValue.Refanytype:
            case OpcodeValue.Readonly:
            case OpcodeValue.Prefixref:
              throw InterpreterErrors.NotImplemented(instruction);

            case OpcodeValue.Sizeof:
              {
                var metadataType = instruction.GetMetadataTypeOperand();
                // The size is pushed as an unsigned int value.
                var size = SizeOf(metadataType);
                var result = myInterpreterContext.CreatePrimitiveValue(size);
                PushValue(result);
                break;
              }



            default:
              // Any opcode not listed above raises ArgumentOutOfRangeException.
              throw new ArgumentOutOfRangeException();
          }
        }

        // Running past the last instruction without ret returns null.
        return default(TValue);
      }

      /// <summary>
      /// Generic parameters are substituted first. A reference type has the size of a pointer for
      /// the target, so 8 on a 64-bit target and 4 otherwise; value types are measured by the
      /// context. Non-class types fail verification.
      /// </summary>
      private uint SizeOf(IMetadataType metadataType)
      {
        metadataType = metadataType.SubstituteGenericArguments(mySubstitution);

        if (metadataType is IMetadataClassType metadataClassType)
        {
          // NET Core 3.0/3.1, 8 bytes in 64bit mode
          // NET 4.8, 4 bytes on x86, 8 bytes on x64
          if (metadataType.IsValueType() == false)
          {
            return myInterpreterContext.TargetIs64Bit ? 8u : 4u;
          }
          return myInterpreterContext.SizeOf(metadataClassType, mySubstitution);
        }

        throw InterpreterErrors.VerificationError("Class type is expected as argument of 'SizeOf'");
      }
      
      /// <summary>
      /// Pop2 returns the top entry first, so value2 is the right operand and value1 the left; for
      /// a - b, b is on top and becomes value2.
      /// </summary>
      private void EvaluateBinary(Instruction instruction, bool signed)
      {
        var (value2, value1) = Pop2();

        // Hack for inconsistency in int types
        // In lower optimization modes, .NET produces ushort + long 
        var primitiveValue1 = myInterpreterContext.AsPrimitive(value1, out var isReference1);
        var primitiveValue2 = myInterpreterContext.AsPrimitive(value2, out var isReference2);
        var primitiveValue1Type = primitiveValue1.GetType().ToElementType();
        var primitiveValue2Type = primitiveValue2.GetType().ToElementType();
        // Mismatched integral widths, such as ushort plus long, are widened to the larger type
        // before the arithmetic, so the op sees operands of one type. For example, a ushort 5 and
        // a long 7 both become long.
        // A shift keeps its int32 amount: widening it to int64 makes invalid IL.
        var isShift = instruction.Code.Value == OpcodeValue.Shl || instruction.Code.Value == OpcodeValue.Shr ||
                      instruction.Code.Value == OpcodeValue.Shr_Un;
        if (!isShift && primitiveValue1Type.IsIntegral() && primitiveValue2Type.IsIntegral() &&
            primitiveValue1Type != primitiveValue2Type)
        {
          // The narrower operand is converted to the wider type by Size; when both sizes are
          // equal, as with int and uint, value1 is converted to value2's type.
          if (primitiveValue1Type.Size() > primitiveValue2Type.Size())
          {
            primitiveValue2 = myClrArithmetic.Conv(primitiveValue2, primitiveValue1Type);
          }
          else
          {
            primitiveValue1 = myClrArithmetic.Conv(primitiveValue1, primitiveValue2Type);
          }
        }
        
        try
        {
          // Overflow and division by zero from the arithmetic helper surface as expected
          // exceptions of the evaluated code.
          var result = myClrArithmetic.EvaluateBinary(instruction.Code, primitiveValue1, primitiveValue2, signed);
          var tValueResult = myInterpreterContext.CreatePrimitiveValue(result);
          PushValue(tValueResult);
        }
        catch(System.ArithmeticException e)
        {
          throw InterpreterErrors.ExpectedException(e);
        }
      }

      /// <summary>
      /// The metadata base-class and interface relations are tried first, then the COM interfaces
      /// the context reports for the object; the runtime type is returned through valueMetadataType
      /// for the cast error message.
      /// </summary>
      private bool IsInstanceOf(TValue value, IMetadataType asType, out IMetadataType valueMetadataType)
      {
        valueMetadataType = myInterpreterContext.GetValueMetadataType(value);
        if (asType.IsBaseOf(valueMetadataType) || asType.IsImplementedBy(valueMetadataType)) return true;
        var comInterfaces = myInterpreterContext.GetComInterfaces(value);
        return comInterfaces.Contains(asType);
      }

      private void MakeCast(IMetadataType asType, bool throwOnFail)
      {
        // asType is guaranteed to be a reference type here due to constraints imposed on castclass technique
        var value = PopValue();
        // Null passes both castclass and isinst and is pushed as a null typed as the target type.
        if (myInterpreterContext.IsNull(value))
        {
          var nullReference = myInterpreterContext.CreateNullReference(asType, mySubstitution);
          PushValue(nullReference);
          return;
        }

        if (IsInstanceOf(value, asType, out var valueMetadataType))
        {
          PushValue(value);
        }
        else if (throwOnFail)
        {
          // The InvalidCastException is wrapped as an expected exception, with the object's
          // runtime type and the requested type in its message.
          throw new ExpectedInterpreterException(new InvalidCastException($"Unable to cast object of type '{valueMetadataType.FullName}' to type '{asType.FullName}'"));
        }
        else
        {
          var nullReference = myInterpreterContext.CreateNullReference(asType, mySubstitution);
          PushValue(nullReference);
        }
      }

      /// <summary>
      /// Delegate constructors with two parameters are handled apart: raw stack entries are popped
      /// so the ldftn FunctionPointerValue is kept, args[0] is the target object and args[1] the
      /// method. All other constructors pop their arguments as values, and the context builds the
      /// object.
      /// </summary>
      private TValue NewObject(MethodSpecification methodSpecification)
      {
        var paramCount = methodSpecification.Method.Signature.ParamCount;
        if (methodSpecification.OwnerType.IsDelegate() && paramCount == 2)
        {
          // PopStackValues fills from the end, so args[0] is the deeper entry and args[1] the
          // function pointer on top.
          var args = PopStackValues(paramCount);

          if (args[1] is FunctionPointerValue functionPointerValue)
          {
            var newDelegate = myInterpreterContext.CreateDelegateValue(
              functionPointerValue.MethodInstantiation, mySubstitution, methodSpecification.OwnerType, args[0].Value);
            return newDelegate;
          }
          throw InterpreterErrors.VerificationError($"The second argument for delegate constructing must be function address loaded via {Opcodes.Ldftn} instruction");
        }

        var tValues = PopValues(paramCount);
        return myInterpreterContext.NewObject(methodSpecification, mySubstitution, tValues);
      }

      private void MarkConstrained(IMetadataType metadataType)
      {
        constrainedTo = metadataType;
      }

      /// <summary>
      /// The object the context returns is cast straight to T, so it has to be exactly a T for the
      /// cast to succeed.
      /// </summary>
      private T AsPrimitive<T>(TValue value, ElementType elementType)
      {
        return (T)myInterpreterContext.AsPrimitive(value, elementType);
      }

      /// <summary>
      /// Each value is converted with the same element type, in order; the Get and Set array hooks
      /// use this to turn argument values into int indices.
      /// </summary>
      private T[] AsPrimitives<T>(TValue[] values, ElementType elementType)
      {
        var result = new T[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
          result[i] = AsPrimitive<T>(values[i], elementType);
        }
        return result;
      }

      /// <summary>
      /// Only reference values are checked for null; value-type values pass through unchanged.
      /// </summary>
      private void ThrowIfNullReference(TValue value)
      {
        if (myInterpreterContext.IsReferenceValue(value) && myInterpreterContext.IsNull(value))
          throw InterpreterErrors.ExpectedException(new NullReferenceException());
      }

      private void CallVirtualMethod(MethodInstantiation originInstantiation)
      {
        CallMethod(originInstantiation, virtualCall: true);
      }

      /// <summary>
      /// Arguments are above this on the stack, so they are popped first and offered to the hooks.
      /// Then invoking target code must be allowed. An instance call pops and unwraps this, throws
      /// on null, resolves the override for callvirt, and boxes this when the owner is a value
      /// type. A non-null result is pushed, so a void call pushes nothing.
      /// </summary>
      private void CallMethod(MethodInstantiation methodInstantiation, bool virtualCall = false)
      {
        var argumentCount = methodInstantiation.MethodSpecification.Method.Signature.ParamCount;

        var arguments = PopValues(argumentCount);

        // A hook pops any this itself and pushes its own result; hooked calls return before
        // AssertTargetInvokeAllowed is checked.
        if (TryHookMethods(methodInstantiation, arguments, virtualCall)) return;

        myInterpreterContext.AssertTargetInvokeAllowed();

        TValue[] argValues;
        if (methodInstantiation.MethodSpecification.Method.Signature.HasThis)
        {
          var value = PopStackValue();
          // this may be an address entry from ldloca or ldflda; unwrapping yields the value the
          // method runs on.
          var tValue = UnwrapOriginValue(value).Value;
          ThrowIfNullReference(tValue);

          if (virtualCall)
          {
            var valueMetadataType = myInterpreterContext.GetValueMetadataType(tValue);
            methodInstantiation = LookupVirtualMethod(valueMetadataType, methodInstantiation);
          }

          if (methodInstantiation.MethodSpecification.OwnerType.IsValueType())
          {
            // A value-type this is boxed with the pending constrained type so the method can run
            // on it in the target.
            tValue = myInterpreterContext.BoxThis(tValue, constrainedTo, mySubstitution);
          }

          // this takes slot 0 ahead of the arguments; obj.M(1, 2) becomes [obj, 1, 2].
          argValues = new TValue[arguments.Length + 1];
          argValues[0] = tValue;
          Array.Copy(arguments, 0, argValues, 1, arguments.Length);
        }
        else
        {
          // A callvirt to a static method fails verification.
          if (virtualCall) throw InterpreterErrors.VerificationError("Virtual call cannot be done on static methods");
          argValues = arguments;
        }

        var value1 = myInterpreterContext.CallMethod(methodInstantiation, mySubstitution, argValues);
        // The constrained type applies to one call only, so it is cleared once the call returns.
        constrainedTo = null;

        if (value1 != null)
        {
          PushValue(value1);
        }
      }

      /// <summary>
      /// Finds the method a virtual call actually runs. The search walks from the runtime type up
      /// through base types and stops after the referenced declaring type. For an interface
      /// reference, the first method declaring that it implements it is returned at once. Otherwise
      /// each type's non-abstract method with the same name and substituted signature is pushed, so
      /// the most-base match ends on top.
      /// </summary>
      private MethodInstantiation LookupVirtualMethod(
        IMetadataType thisMetadataType,
        MethodInstantiation referenceInstantiation)
      {
        // The reference owner and signature are substituted with the frame's generics, so they can
        // be compared with each candidate's signature substituted by its own owner.
        var referenceDeclaringType = referenceInstantiation.MethodSpecification.OwnerType
          .SubstituteGenericArguments(mySubstitution);
        var referenceSignature = referenceInstantiation.MethodSpecification.Method.Signature
          .SubstituteGenericArguments(referenceDeclaringType);
        var referenceMethodName = referenceInstantiation.MethodSpecification.Method.Name;

        // Builds the call target from the found method and keeps the reference's generic arguments
        // and vararg parameters; a non-class owner type builds the specification without an owner
        // type.
        MethodInstantiation CoerceInstantiation(IMetadataType metadataType, IMetadataMethod metadataMethod)
        {
          var metadataClassType = metadataType as IMetadataClassType;
          if (metadataClassType == null)
          {
            return new MethodInstantiation(
              new MethodSpecification(metadataMethod, referenceInstantiation.MethodSpecification.VarargParameters),
              referenceInstantiation.GenericArguments);
          }

          return new MethodInstantiation(
            new MethodSpecification(metadataMethod, metadataClassType, referenceInstantiation.MethodSpecification.VarargParameters),
            referenceInstantiation.GenericArguments);
        }

        // A candidate overrides when its name matches and its signature, substituted with the
        // current type's generic arguments, equals the reference signature.
        bool IsMethodOverridingByMetadata(IMetadataMethod method, IMetadataClassType currentSubstitutionsOwner)
        {
          return referenceMethodName == method.Name &&
                 referenceSignature.Equals(method.Signature.SubstituteGenericArguments(currentSubstitutionsOwner));
        }
        
        var methodStack = new Stack<(IMetadataMethod, IMetadataType)>();

        for (var currentType = thisMetadataType; currentType != null; currentType = currentType.GetBaseType())
        {
          var metadataTypeInfo = currentType.GetTypeInfoForMetadataType();

          // Without type info the method list cannot be read, so resolution fails verification.
          if (metadataTypeInfo == null)
            throw InterpreterErrors.VerificationError($"No type info to perform virtual method resolve ({currentType})");

          var methods = metadataTypeInfo.GetMethods();
          var currentSubstitutionsOwner = currentType.GetSubstitutionOwner();

          // The interface method is matched by identity and by its substituted owner type, so a
          // class implementing both I<int> and I<string> resolves to the right one.
          if (referenceDeclaringType.IsInterface())
          {
            foreach (var method in methods)
            {
              foreach (var implicitlyImplementedMethod in method.ImplementedMethods)
              {
                if (implicitlyImplementedMethod.Method.Equals(referenceInstantiation.MethodSpecification.Method) &&
                    implicitlyImplementedMethod.OwnerType.SubstituteGenericArguments(currentSubstitutionsOwner).IsEqualTo(referenceDeclaringType))
                  return CoerceInstantiation(currentType, method);
              }
            }
          }
          
          // When no interface implementation matched in this type, the name-and-signature search
          // still runs here.
          var overridingMethod = methods.FirstOrDefault(method => IsMethodOverridingByMetadata(method, currentSubstitutionsOwner));

          if (overridingMethod != null && !overridingMethod.IsAbstract)
            methodStack.Push((overridingMethod, currentType));
          
          // Types above the referenced declaring type cannot hold an override of its method, so
          // the walk stops there.
          if (currentType.IsEqualTo(referenceDeclaringType)) break;
        }

        IMetadataType resultType = null;
        IMetadataMethod resultMethod = null;
        
        // Entries pop from base to derived, and each newer override replaces the result until one
        // is newslot or non-virtual, which hides the method rather than overriding it. Example:
        // A.M virtual, B.M override, C.M new virtual, runtime type C, reference A: A.M is taken,
        // then B.M, and C.M stops the loop, so B.M runs.
        while (methodStack.Count > 0)
        {
          var (metadataMethod, metadataType) = methodStack.Pop();
          if (resultMethod != null && (metadataMethod.IsNewSlot || !metadataMethod.IsVirtual))
            break;
          resultMethod = metadataMethod;
          resultType = metadataType;
        }

        // No non-abstract candidate was found, so a MissingMethodException is reported as an
        // expected exception.
        if (resultMethod == null)
          throw new ExpectedInterpreterException(new MissingMethodException(
              $"Method {referenceInstantiation.MethodSpecification.Method} could not be resolved on type {thisMetadataType}"));
        
        return CoerceInstantiation(resultType, resultMethod);
      }

      /// <summary>
      /// Hooks are tried in order, arrays, Nullable, then intrinsics, and the first one that
      /// returns true handles the call.
      /// </summary>
      private bool TryHookMethods(MethodInstantiation methodInstantiation, TValue[] args, bool virtualCall = false)
      {
        if (TryHookArrayMethods(methodInstantiation, args, virtualCall)) return true;
        if (TryHookNullableMethods(methodInstantiation, args, virtualCall)) return true;
        if (TryHookIntrinsics(methodInstantiation, args, virtualCall)) return true;
        return false;
      }

      /// <summary>
      /// Any method on the debugger IntrinsicMethods type counts as handled and never reaches the
      /// target; only the two names below push a result.
      /// </summary>
      private bool TryHookIntrinsics(MethodInstantiation methodInstantiation, TValue[] args, bool virtualCall)
      {
        var methodSpecification = methodInstantiation.MethodSpecification;
        if (methodSpecification.OwnerType.FullName == "Microsoft.VisualStudio.Debugger.Clr.IntrinsicMethods")
        {
          var name = methodSpecification.Method.Name;
          if (name == "GetObjectAtAddress") // Used in statements like $"{&this}"
          {
            if (args.Length != 1)
              throw InterpreterErrors.InternalError(
                $"Unexpected argument count for intrinsic {name}");
            
            var addressArg = args[0];
            // The address argument is read as an unsigned 64-bit value and passed as a long to
            // fetch the object stored at that address.
            var address = (ulong)myInterpreterContext.AsPrimitive(addressArg, ElementType.U8);
            var referenceFromAddress = myInterpreterContext.GetReferenceFromAddress((long)address);
            PushValue(referenceFromAddress);
          }
          else if (name == "GetObjectByAlias") // Used in object id statements
          {
            if (args.Length != 1)
              throw InterpreterErrors.InternalError(
                $"Unexpected argument count for intrinsic {name}");
            
            var aliasArg = args[0];
            // The alias argument is read as a string and looked up among the user's object ids
            // through the context.
            var alias = myInterpreterContext.AsString(aliasArg);
            var referenceFromUserObject = myInterpreterContext.GetUserObject(alias);
            PushValue(referenceFromUserObject);
          }
          return true;
        }
        return false;
      }

      /// <summary>
      /// Only Nullable types from the core runtime library are intercepted; their fields are read
      /// directly and either field name for the flag is accepted. When a needed field is not found,
      /// the hook returns false and the call goes on through the normal path.
      /// </summary>
      private bool TryHookNullableMethods(MethodInstantiation methodInstantiation, TValue[] args, bool virtualCall)
      {
        var methodSpecificationOwnerType = methodInstantiation.MethodSpecification.OwnerType;
        if (methodSpecificationOwnerType.IsRuntimeCoreLibType() &&
            methodSpecificationOwnerType.IsNullable())
        {
          var methodName = methodInstantiation.MethodSpecification.Method.Name;
          switch (methodName)
          {
            case "get_HasValue":
            {
              var hasValueField = methodSpecificationOwnerType.Type.GetFields().FirstOrDefault(field => field.Name == "hasValue" || field.Name == "has_value");
              if (hasValueField == null) return false;
              
              // this of a Nullable call is usually an address entry; unwrapping reaches the struct
              // whose hasValue field is read and pushed.
              var tValue = UnwrapOriginValue(PopStackValue()).Value;
              var tValueHasValue = myInterpreterContext.GetFieldValue(
                new FieldSpecification(hasValueField, methodSpecificationOwnerType), mySubstitution, tValue);
              PushValue(tValueHasValue);
              return true;
            }
            case "GetValueOrDefault":
            {
              var valueField = methodSpecificationOwnerType.Type.GetFields().FirstOrDefault(field => field.Name == "value");
              if (valueField == null) return false;
              var hasValueField = methodSpecificationOwnerType.Type.GetFields().FirstOrDefault(field => field.Name == "hasValue" || field.Name == "has_value");
              if (args.Length == 1 && hasValueField == null) return false;
              
              var tValue = UnwrapOriginValue(PopStackValue()).Value;
              // With one argument, the default-value overload, an empty Nullable returns that
              // argument; GetValueOrDefault(5) on an empty int? pushes 5. Otherwise the value
              // field is pushed as it is.
              if (args.Length == 1 && myInterpreterContext.IsZeroOrNull(myInterpreterContext.GetFieldValue(
                    new FieldSpecification(hasValueField, methodSpecificationOwnerType), mySubstitution, tValue)))
              {
                PushValue(args[0]);
                return true;
              }
              var tValueValue = myInterpreterContext.GetFieldValue(
                new FieldSpecification(valueField, methodSpecificationOwnerType), mySubstitution, tValue);
              PushValue(tValueValue);
              return true;
            }
            case "get_Value": return false; // Dealt as generic method
          }
        }
        return false;
      }

      /// <summary>
      /// Get and Set on multi-dimensional arrays are performed through the context, with each
      /// argument before the value read as an int32 index. Any other array method, such as Address,
      /// throws not implemented.
      /// </summary>
      private bool TryHookArrayMethods(MethodInstantiation methodInstantiation, TValue[] args, bool virtualCall)
      {
        if (methodInstantiation.MethodSpecification.Method is IMetadataArrayMethod arrayMethod)
        {
          var methodName = arrayMethod.Name;
          switch (methodName)
          {
            case "Get":
            {
              var stackValue = PopStackValue();
              // The arguments were already popped, so the remaining entry is the array; arr[1, 2]
              // gives args [1, 2] and those indices.
              var indices = AsPrimitives<int>(args, ElementType.I4);
              var element = myInterpreterContext.GetArrayElement(stackValue.Value, indices);
              PushValue(element);
              break;
            }
            case "Set":
            {
              // 'args' already holds the indices followed by the value, so the single stack pop
              // here takes the array reference.
              var elementValue = args[args.Length - 1];
              var arrayValue = PopStackValue();
              // For arr[1, 2] = v, args is [1, 2, v]; v is taken as the element and [1, 2] become
              // the indices.
              var indices = AsPrimitives<int>(args.Take(args.Length - 1).ToArray(), ElementType.I4);
              myInterpreterContext.SetArrayElement(arrayValue.Value, elementValue, indices);
              break;
            }
            default:
              throw InterpreterErrors.NotImplemented("Calling of array method " + arrayMethod.Name + " is not supported");
          }
          return true;
        }
        return false;
      }

      /// <summary>
      /// In method-context mode every index goes to the frame. In type-context mode only index 0
      /// exists and is the object; any other index raises an argument access error.
      /// </summary>
      private TValue GetArgument(int index)
      {
        if (myThisValue == null)
          return myInterpreterContext.GetArgument(index);
        if (index == 0)
          return myThisValue;
        throw InterpreterErrors.ArgumentAccessError(index);
      }

      /// <summary>
      /// Indices past the body's local count fail verification; synthetic slots are created empty
      /// on first load and then reused.
      /// </summary>
      private IDebuggerStackValue LoadLocal(int variableIndex)
      {
        if (variableIndex < originFrameLocalsCount)
        {
          return new SimpleValue(myInterpreterContext.GetLocal(variableIndex));
        }
        if (variableIndex < generatedLocalsCount)
        {
          var extraLocalIndex = variableIndex - originFrameLocalsCount;
          var extraLocal = extraLocals[extraLocalIndex];
          if (extraLocal == null) extraLocal = extraLocals[extraLocalIndex] = new ExtraLocalValue(); // We need to preserve state across enters into cycle
          return extraLocal;
        }
        throw InterpreterErrors.VerificationError($"Attempt to load from non-existent slot {variableIndex}");
      }

      /// <summary>
      /// Writing a frame local changes the debuggee, so permission is checked. A synthetic slot
      /// that already exists is updated in place, so address entries pushed earlier by ldloca see
      /// the new value.
      /// </summary>
      private void StoreLocal(TValue value, int variableIndex)
      {
        if (variableIndex < originFrameLocalsCount)
        {
          AssertStateChangeAllowed();
          myInterpreterContext.SetLocal(variableIndex, value);
          return;
        }
        if (variableIndex < generatedLocalsCount)
        {
          var extraLocalIndex = variableIndex - originFrameLocalsCount;
          var extraLocal = extraLocals[extraLocalIndex];
          if (extraLocal != null)
          {
            extraLocal.Value = value;
            return;
          }
          extraLocals[extraLocalIndex] = new ExtraLocalValue(value);
          return;
        }
        throw InterpreterErrors.VerificationError($"Attempt to store into non-existent slot {variableIndex}");
      }

      /// <summary>
      /// Returns null on an empty stack instead of failing, which the ret handler relies on.
      /// </summary>
      private TValue TryPopValue()
      {
        if (sp == 0) return default;
        return PopValue();
      }

      /// <summary>
      /// The array fills from the end, so result[0] is the deepest entry; for f(a, b) the result is
      /// [a, b].
      /// </summary>
      private IDebuggerStackValue[] PopStackValues(int count)
      {
        var result = new IDebuggerStackValue[count];
        for (int i = count - 1; i >= 0; i--)
        {
          result[i] = PopStackValue();
        }
        return result;
      }

      /// <summary>
      /// Same ordering as PopStackValues, but each entry is resolved to its Value, so address
      /// entries turn into address primitives.
      /// </summary>
      private TValue[] PopValues(int count)
      {
        var result = new TValue[count];
        for (int i = count - 1; i >= 0; i--)
        {
          result[i] = PopValue();
        }
        return result;
      }

      private void PushValue(IDebuggerStackValue value)
      {
        myDebuggerStack[sp++] = value;
      }

      private void PushValue(TValue value)
      {
        PushValue(new SimpleValue(value));
      }

      private void PushValueAddress(IDebuggerStackValue value)
      {
        // The address entry wraps the origin; the address is only computed when its Value is read.
        myDebuggerStack[sp++] = new TargetAddressValue(value, myInterpreterContext);
      }

      private void PushLdtokenOperandValue(object operand)
      {
        myDebuggerStack[sp++] = new LdtokenOperandValue(operand);
      }

      /// <summary>
      /// Converts through the CLR primitive: the target value is read, converted to the element
      /// type with native int resolved for the target, and created again in the target.
      /// </summary>
      private TValue ConvertPrimitive(TValue value, ElementType toType)
      {
        var arrayElementValue = myInterpreterContext.AsPrimitive(value, out _);
        var resultType = toType.ResolveNativeInt(myInterpreterContext.TargetIs64Bit);
        var processedElementPrimitive = myClrArithmetic.Conv(arrayElementValue, resultType);
        return myInterpreterContext.CreatePrimitiveValue(processedElementPrimitive);
      }

      /// <summary>
      /// Native int operands such as array lengths and indices are read as int32 values.
      /// </summary>
      private int PopNativeInt()
      {
        return PopInt32();
      }

      private int PopInt32()
      {
        return PopPrimitive<Int32>(ElementType.I4);
      }

      private T PopPrimitive<T>(ElementType elementType) where T : struct
      {
        // The popped value is converted to T with the given element type through the context.
        var tValue = PopValue();
        return AsPrimitive<T>(tValue, elementType);
      }

      private TValue PopValue()
      {
        // Reading Value may compute an address for an address entry, or throw for token,
        // function-pointer and uninitialized synthetic entries.
        return PopStackValue().Value;
      }

      private IDebuggerStackValue PopStackValue()
      {
        // An empty stack fails an assertion instead of reading index -1.
        if (sp == 0) Assertion.Fail("Can't pop value: stack is empty");
        return myDebuggerStack[--sp];
      }

      [CanBeNull]
      private IDebuggerStackValue TopStackValue()
      {
        if (sp == 0) return null;
        return myDebuggerStack[sp - 1];
      }

      private (TValue value1, TValue value2) Pop2()
      {
        // The first value returned is the former top; callers name the pair to match, such as
        // (value, object) in stfld and (right, left) in EvaluateBinary.
        var value1 = PopValue();
        var value2 = PopValue();
        return (value1, value2);
      }

      /// <summary>
      /// Addresses are read as 64-bit values on any target.
      /// </summary>
      private long PopAddress()
      {
        return PopPrimitive<long>(ElementType.I8);
      }

      /// <summary>
      /// Copies the top wrapper into the next slot; the same entry object then sits in both slots.
      /// </summary>
      private void DupValue()
      {
        myDebuggerStack[sp] = myDebuggerStack[sp - 1];
        sp++;
      }

      private void Branch1(Instruction instruction, Func<TValue, bool> condition)
      {
        // The value is popped whether or not the branch is taken.
        var value = PopValue();
        if (condition(value))
          ip = instruction.GetBranchTargetInstructionIndex(instructions);
      }

      /// <summary>
      /// Two references are compared by their addresses. One reference with one non-reference fails
      /// verification. Otherwise both become primitives, and if AsPrimitive reports either as a
      /// reference, both are widened to I8. The pair comes back as (top, beneath), so callers that
      /// destructure it as (value2, value1) get value1 as the left operand.
      /// </summary>
      private (object primitive1, object primitive2) Pop2PrimitivesForOp(Opcode opcode, bool referencesAllowed)
      {
        var (value1, value2) = Pop2();
        var reference2 = myInterpreterContext.IsReferenceValue(value2);
        var reference1 = myInterpreterContext.IsReferenceValue(value1);
        object primitive2, primitive1;
        if (reference2 && reference1)
        {
          primitive2 = myInterpreterContext.GetReferenceAddress(value2);
          primitive1 = myInterpreterContext.GetReferenceAddress(value1);
        }
        else
        {
          if (reference2 ^ reference1)
            throw InterpreterErrors.VerificationError(
              $"Instruction '{opcode}' cannot be applied to a reference and non-reference");

          primitive2 = myInterpreterContext.AsPrimitive(value2, out var isReference2);
          primitive1 = myInterpreterContext.AsPrimitive(value1, out var isReference1);
          if (isReference2 || isReference1)
          {
            // Handle *cmp instructions with reference values
            primitive2 = myClrArithmetic.Conv(primitive2, ElementType.I8);
            primitive1 = myClrArithmetic.Conv(primitive1, ElementType.I8);
          }
        }
        return (primitive1, primitive2);
      }

      private void Branch2(Instruction instruction, bool referencesAllowed)
      {
        var (value2, value1) = Pop2PrimitivesForOp(instruction.Code, referencesAllowed);
        // ShouldBranch gets the left operand first; for blt with 3 under 5 on the stack, value1 is
        // 3, value2 is 5, and the branch is taken.
        var result = myClrArithmetic.ShouldBranch(instruction.Code, value1, value2);
        if (result)
        {
          ip = instruction.GetBranchTargetInstructionIndex(instructions);
        }
      }

      private void Compare2AndPushResult(Opcode opcode, bool referencesAllowed)
      {
        var result = Compare2(opcode, referencesAllowed);
        // Unlike Branch, result of a comparison is integer value and pushed on the stack
        PushValue(myInterpreterContext.CreatePrimitiveValue(result));
      }

      // Returns: -1 for prev < next, 0 for equals, 1 for prev > next
      // Instruction can be any branch condition
      private int Compare2(Opcode opcode, bool referencesAllowed)
      {
        // Same operand order as Branch2, so the left operand comes first in the call to Compare.
        var (value2, value1) = Pop2PrimitivesForOp(opcode, referencesAllowed);
        return myClrArithmetic.Compare(opcode, value1, value2);
      }

      private void LdInd(ElementType elementType)
      {
        // The address is popped as a long and a value of the resolved element size is copied from
        // target memory.
        var address = PopAddress();
        var value = myInterpreterContext.CopyValueFromMemory(address,
          elementType.ResolveNativeInt(myInterpreterContext.TargetIs64Bit));
        PushValue(value);
      }

      private void LdIndRef()
      {
        // The reference stored at the popped address is read back as an object value.
        var address = PopAddress();
        var value = myInterpreterContext.GetReferenceFromAddress(address);
        PushValue(value);
      }

      /// <summary>
      /// When the unwrapped value can be used as an address, a value of the token type is copied
      /// out of target memory. Otherwise the entry is pushed back as it was, still wrapped, so a
      /// later consumer still sees its origin.
      /// </summary>
      private void LdIndValueType(IMetadataType metadataType)
      {
        var value = PopStackValue();
        var localValue = UnwrapOriginValue(value).Value;
        if (myInterpreterContext.CanBeTreatedAsAddress(localValue))
        {
          var address = this.AsPrimitive<long>(localValue, ElementType.I8);
          var readValue = myInterpreterContext.CopyValueFromMemory(address, metadataType, mySubstitution);
          PushValue(readValue);
        }
        else PushValue(value);
      }

      private void StIndRef()
      {
        // The first popped item is the reference to store and the second is the destination
        // address, converted to a long before the write.
        var (address, obj) = Pop2();
        myInterpreterContext.WriteReferenceAddressToMemory(AsPrimitive<long>(obj, ElementType.I8), address);
      }

      private void StInd(ElementType elementType)
      {
        // As in StIndRef, the value is on top and the address beneath it; the element type fixes
        // how much is written.
        var (addressObj, obj) = Pop2();
        myInterpreterContext.CopyValueToMemory(AsPrimitive<long>(obj, ElementType.I8), addressObj,
          elementType.ResolveNativeInt(myInterpreterContext.TargetIs64Bit));
      }

      private void StObj(IMetadataType metadataType)
      {
        var (addressObj, obj) = Pop2();
        // The value of the token type is written to the address beneath it, with generic
        // parameters substituted.
        myInterpreterContext.CopyValueToMemory(AsPrimitive<long>(obj, ElementType.I8), addressObj, metadataType, mySubstitution);
      }

      /// <summary>
      /// Unwraps recursively, so an address of an address still leads to the underlying value or
      /// synthetic slot.
      /// </summary>
      private static IDebuggerStackValue UnwrapOriginValue(IDebuggerStackValue stackValue)
      {
        if (stackValue is TargetAddressValue targetAddressValue)
        {
          return UnwrapOriginValue(targetAddressValue.OriginValue);
        }
        return stackValue;
      }

      /// <summary>
      /// Every state-changing store goes through this one check.
      /// </summary>
      private void AssertStateChangeAllowed()
      {
        myInterpreterContext.AssertTargetInvokeAllowed();
      }
    }

    /// <summary>
    /// Plain stack entry holding a target value with no origin information.
    /// </summary>
    public class SimpleValue : IDebuggerStackValue
    {
      public SimpleValue(TValue value) => Value = value;
      public TValue Value { get; }
    }

    /// <summary>
    /// Address entry over another stack entry; OriginValue lets handlers reach the underlying
    /// value, while Value asks the context for the address.
    /// </summary>
    public class TargetAddressValue : IDebuggerStackValue
    {
      private readonly IInterpreterContext<TValue> myContext;

      public TargetAddressValue(IDebuggerStackValue originValue, IInterpreterContext<TValue> context)
      {
        OriginValue = originValue;
        myContext = context;
      }

      public IDebuggerStackValue OriginValue { get; }

      /// <summary>
      /// The address is computed on every read, from the origin's current value, and returned as a
      /// primitive.
      /// </summary>
      public TValue Value => myContext.CreatePrimitiveValue(myContext.GetValueAddress(OriginValue.Value));
    }

    /// <summary>
    /// Mutable slot for a synthetic local; the same object is kept across loads so address entries
    /// and loops see its updates.
    /// </summary>
    public class ExtraLocalValue : IDebuggerStackValue
    {
      [CanBeNull]
      private TValue myValue;

      public ExtraLocalValue()
      {
      }

      public ExtraLocalValue(TValue value)
      {
        Value = value;
      }

      /// <summary>
      /// Lets initobj tell an empty slot that needs a new object from one that only needs zeroing.
      /// </summary>
      public bool IsInitialized => myValue != null;

      [NotNull]
      public TValue Value
      {
        [NotNull]
        get
        {
          var value = myValue;
          // An empty slot cannot be read; it must be stored to or initialized by initobj first.
          if (value == null) throw InterpreterErrors.InternalError("An attempt to get value of unitialized synthetic local variable");
          return value;
        }
        [CanBeNull]
        set => myValue = value;
      }
    }

    // It's better not to try evaluate any of Module, Type, Method stuff since there is no Reflection equivalent in debugger
    public class LdtokenOperandValue : IDebuggerStackValue
    {
      /// <summary>
      /// The raw token operand, read only by the Call handler; operands other than metadata types
      /// are rejected there.
      /// </summary>
      public object Operand { get; }

      public LdtokenOperandValue(object operand)
      {
        Operand = operand;
      }

      public TValue Value
      {
        get
        {
          // A token never becomes a target value; a call such as GetTypeFromHandle has to consume
          // it.
          throw InterpreterErrors.InternalError("Creating of raw RuntimeHandle objects is not supported");
        }
      }
    }

    public class FunctionPointerValue : IDebuggerStackValue
    {
      /// <summary>
      /// Read by NewObject when it builds a delegate; any other use of this entry goes through
      /// Value and throws.
      /// </summary>
      public MethodInstantiation MethodInstantiation { get; }

      public FunctionPointerValue(MethodInstantiation methodInstantiation)
      {
        MethodInstantiation = methodInstantiation;
      }

      public TValue Value => throw new NotSupportedYetException("Raw method pointers are not supported");
    }

    // Replaces expression stack values, describes value origin
    public interface IDebuggerStackValue
    {
      /// <summary>
      /// Each implementation decides how its value is produced: stored, computed as an address, or
      /// refused by throwing.
      /// </summary>
      TValue Value { get; }
    }
  }
}
