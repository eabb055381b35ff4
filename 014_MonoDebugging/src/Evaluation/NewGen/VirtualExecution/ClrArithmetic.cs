/*
 * Runs IL conversion, arithmetic, comparison and branch opcodes on boxed primitive values by
 * emitting a tiny dynamic method for each combination of opcode and operand types, then invoking
 * it. Each public entry maps the metadata opcode to a System.Reflection.Emit opcode and asks the
 * matching holder for a delegate. It then calls that delegate on the boxed values. Holders cache
 * delegates under a generated name, so only the first call for a combination pays for IL
 * generation. Result types come from element-type widening rules for arithmetic and from a fixed
 * element-type-to-Type switch.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution {
  public class ClrArithmetic : IClrArithmetic {
    /// <summary>
    /// Shared instance; the holders and their caches belong to each instance, so every caller using
    /// this one shares them.
    /// </summary>
    public static readonly ClrArithmetic Instance = new ClrArithmetic();

    /// <summary>
    /// Values enter and leave the emitted methods boxed as object, except that comparisons return
    /// an int and branches return a bool.
    /// </summary>
    private delegate object ConvDelegate(object value);

    private delegate object UnaryDelegate(object value);

    private delegate object BinaryDelegate(object value1, object value2);

    private delegate bool BranchDelegate(object value1, object value2);

    private delegate int ComparisonDelegate(object value1, object value2);

    /// <summary>
    /// Cache-and-build base: subclasses say how to name an input and how to emit IL for it. The
    /// name is the cache key, so two inputs that format to the same name share one delegate.
    /// </summary>
    private abstract class DelegateHolder<TDelegate, TInput>
      where TDelegate : Delegate {
      private readonly Dictionary<string, TDelegate> myCache =
        new Dictionary<string, TDelegate>();


      public TDelegate GetMethod(TInput input) {
        var name = GetName(input);
        // Lookup and build both run under the lock, so two threads asking for the same new name
        // cannot both emit it; builds for different names also wait on each other.
        lock (myCache) {
          if (myCache.TryGetValue(name, out var result)) {
            return result;
          }

          var dynamicMethod = BuildMethod(input, name);
          // Binds the dynamic method to the delegate type, then stores the delegate and returns it
          // in one expression.
          return myCache[name] = (TDelegate)dynamicMethod.CreateDelegate(typeof(TDelegate));
        }
      }

      protected abstract DynamicMethod BuildMethod(TInput input, string methodName);
      protected abstract string GetName(TInput input);
    }

    /// <summary>
    /// Input is (runtime type of the value, target type used for boxing, conv opcode).
    /// </summary>
    private class ConvHolder : DelegateHolder<ConvDelegate, (Type, Type, OpCode)> {
      protected override DynamicMethod BuildMethod((Type, Type, OpCode) input, string methodName) {
        var (inputType, outputType, opCode) = input;
        // The final true is restrictedSkipVisibility, which lets the emitted IL skip JIT
        // visibility checks.
        var dynamicMethod = new DynamicMethod(methodName, typeof(object), new[] { typeof(object) }, true);
        var generator = dynamicMethod.GetILGenerator();
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        // Unboxes to the exact runtime type of the value; that type is part of the key, so an int
        // input and a long input get separate methods.
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, inputType);
        generator.Emit(opCode);
        // Boxes the raw conv result as the target type; for example, a boxed int 300 under conv.u1
        // becomes a boxed byte 44.
        generator.Emit(System.Reflection.Emit.OpCodes.Box, outputType);
        generator.Emit(System.Reflection.Emit.OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((Type, Type, OpCode) input) {
        var (type1, type2, opcode) = input;
        // Example key: Int322Byte_conv.u1.
        return $"{type1.Name}2{type2.Name}_{opcode}";
      }
    }

    /// <summary>
    /// Input is (operand type, opcode, signedness); signedness only affects the result type that
    /// GetArithmeticOperationType picks.
    /// </summary>
    private class UnaryHolder : DelegateHolder<UnaryDelegate, (Type type, OpCode, bool signed)> {
      protected override DynamicMethod BuildMethod((Type type, OpCode, bool signed) input, string methodName) {
        var (type, opcode, signed) = input;
        // The result type is the widened arithmetic type for the operand; its size is not needed
        // here.
        var resultType = GetArithmeticOperationType(type, signed, out var _);
        var dynamicMethod = new DynamicMethod(methodName, typeof(object), new[] { typeof(object) }, true);
        var generator = dynamicMethod.GetILGenerator();
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, type);
        generator.Emit(opcode);
        generator.Emit(System.Reflection.Emit.OpCodes.Box, resultType);
        generator.Emit(System.Reflection.Emit.OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((Type type, OpCode, bool signed) input) {
        var (type, opcode, signed) = input;
        var resultType = GetArithmeticOperationType(type, signed, out var _);
        // The key holds the result type rather than the signed flag, so signed and unsigned
        // requests share an entry whenever both widen to the same type.
        return string.Format("{0}_{1}_{2}", opcode, type, resultType);
      }
    }

    /// <summary>
    /// Each of the two operands is unboxed to its own runtime type before the opcode runs.
    /// </summary>
    private class BinaryHolder : DelegateHolder<BinaryDelegate, (Type first, Type second, OpCode, bool signed)> {
      protected override DynamicMethod BuildMethod((Type first, Type second, OpCode, bool signed) input, string methodName) {
        var (first, second, opcode, signed) = input;
        var resultType = GetResultType(first, second, signed);
        var dynamicMethod = new DynamicMethod(methodName, typeof(object), new[] { typeof(object), typeof(object) }, true);
        var generator = dynamicMethod.GetILGenerator();
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, first);
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, second);
        generator.Emit(opcode);
        generator.Emit(System.Reflection.Emit.OpCodes.Box, resultType);
        generator.Emit(System.Reflection.Emit.OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((Type first, Type second, OpCode, bool signed) input) {
        var (first, second, opcode, signed) = input;
        var resultType = GetResultType(first, second, signed);
        return string.Format("{0}_{1}_{2}_{3}", opcode, first, second, resultType);
      }

      /// <summary>
      /// Widens each operand to its arithmetic result type and keeps the larger by Size; when the
      /// sizes are equal, the second operand's result type is used.
      /// </summary>
      private Type GetResultType(Type type1, Type type2, bool signed) {
        Type operationType = GetArithmeticOperationType(type1, signed, out var size1), operationType2 = GetArithmeticOperationType(type2, signed, out var size2);
        return size1 > size2 ? operationType : operationType2;
      }
    }

    /// <summary>
    /// The comparison opcode leaves an int32 on the stack, and it is returned as is, with no
    /// boxing.
    /// </summary>
    private class ComparisonHolder : DelegateHolder<ComparisonDelegate, (OpCode opcode, Type type1, Type type2)> {
      protected override DynamicMethod BuildMethod((OpCode opcode, Type type1, Type type2) input, string methodName) {
        var (opcode, type1, type2) = input;
        var dynamicMethod = new DynamicMethod(methodName, typeof(int), new[] { typeof(object), typeof(object) }, true);
        var generator = dynamicMethod.GetILGenerator();
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, type1);
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, type2);
        generator.Emit(opcode);
        generator.Emit(System.Reflection.Emit.OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((OpCode opcode, Type type1, Type type2) input) {
        var (opcode, type1, type2) = input;
        return string.Format("{0}_{1}_{2}", opcode, type1, type2);
      }
    }

    /// <summary>
    /// A branch opcode needs a target, so the body jumps to a label that returns 1 (true) and
    /// otherwise falls through to return 0 (false).
    /// </summary>
    private class BranchHolder : DelegateHolder<BranchDelegate, (OpCode opcode, Type type1, Type type2)> {
      protected override DynamicMethod BuildMethod((OpCode opcode, Type type1, Type type2) input, string methodName) {
        var (opcode, type1, type2) = input;
        var dynamicMethod = new DynamicMethod(methodName, typeof(bool), new[] { typeof(object), typeof(object) }, true);
        var generator = dynamicMethod.GetILGenerator();
        var label = generator.DefineLabel();
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, type1);
        generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
        generator.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, type2);
        // Emitting with a label produces the branch form of the opcode; when the branch is taken,
        // control lands after MarkLabel.
        generator.Emit(opcode, label);
        generator.Emit(System.Reflection.Emit.OpCodes.Ldc_I4_0);
        generator.Emit(System.Reflection.Emit.OpCodes.Ret);
        generator.MarkLabel(label);
        generator.Emit(System.Reflection.Emit.OpCodes.Ldc_I4_1);
        generator.Emit(System.Reflection.Emit.OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((OpCode opcode, Type type1, Type type2) input) {
        var (opcode, type1, type2) = input;
        // Uses the same naming as comparisons, but a separate holder, so equal names in the two
        // caches never collide.
        return string.Format("{0}_{1}_{2}", opcode, type1, type2);
      }
    }

    /// <summary>
    /// One holder per delegate kind, each with its own cache for the lifetime of this instance.
    /// </summary>
    private readonly ConvHolder myConvHolder = new ConvHolder();
    private readonly UnaryHolder myUnaryHolder = new UnaryHolder();
    private readonly BinaryHolder myBinaryHolder = new BinaryHolder();
    private readonly ComparisonHolder myComparisonHolder = new ComparisonHolder();
    private readonly BranchHolder myBranchesHolder = new BranchHolder();

    /// <summary>
    /// The conv opcode itself is emitted, and the element type derived from it chooses the box
    /// type.
    /// </summary>
    public Object Conv(Opcode conv, Object value) {
      var type = conv.Value.ToConversionElementType();
      return Conv(conv, value, type);
    }

    /// <summary>
    /// Used when only a target element type is known; for example, ET_U2 gives Conv_U2 and boxing
    /// as ushort.
    /// </summary>
    public Object Conv(Object value, ElementType toType) {
      // Called before MapElementTypeToType, so an unsupported target type surfaces as
      // ArgumentOutOfRangeException.
      var opcode = GetConvOpcodeUnsafe(toType);
      var elementType = MapElementTypeToType(toType);
      // GetType is called on the value, so a null value throws before any lookup.
      var convMethod = myConvHolder.GetMethod((value.GetType(), elementType, opcode));
      return convMethod(value);
    }

    private Object Conv(Opcode conv, Object value, ElementType targetConvElementType) {
      var elementType = MapElementTypeToType(targetConvElementType);
      var opcode = conv.ToEmitOpcode();
      var convMethod = myConvHolder.GetMethod((value.GetType(), elementType, opcode));
      return convMethod(value);
    }

    public Object EvaluateUnary(Opcode unaryOperation, Object value, bool signed) {
      var opcode = unaryOperation.ToEmitOpcode();
      var unaryEvaluate = myUnaryHolder.GetMethod((value.GetType(), opcode, signed));
      return unaryEvaluate(value);
    }

    /// <summary>
    /// Both runtime types enter the key; for example, adding a boxed int to a boxed long unboxes
    /// each to its own type, then boxes the sum as the larger widened type.
    /// </summary>
    public Object EvaluateBinary(Opcode binaryOperation, Object value1, Object value2, bool signed) {
      var opcode = binaryOperation.ToEmitOpcode();
      var binaryEvaluate = myBinaryHolder.GetMethod((value1.GetType(), value2.GetType(), opcode, signed));
      return binaryEvaluate(value1, value2);
    }

    /// <summary>
    /// Returns the int that a compare opcode such as ceq or clt leaves behind, which is 1 or 0.
    /// </summary>
    public int Compare(Opcode opcode, Object value1, Object value2) {
      var emitOpcode = opcode.ToEmitOpcode();
      var compare = myComparisonHolder.GetMethod((emitOpcode, value1.GetType(), value2.GetType()));
      return compare(value1, value2);
    }

    /// <summary>
    /// True when the branch opcode would jump for these two values.
    /// </summary>
    public bool ShouldBranch(Opcode branchInstruction, Object value1, Object value2) {
      var emitOpcode = branchInstruction.ToEmitOpcode();
      var branch = myBranchesHolder.GetMethod((emitOpcode, value1.GetType(), value2.GetType()));
      return branch(value1, value2);
    }

    /// <summary>
    /// Turns a runtime type into an element type and applies the widening rule for the given
    /// signedness. It reports the byte size of the result so BinaryHolder can compare sizes.
    /// </summary>
    private static Type GetArithmeticOperationType(Type argType, bool signed, out int size) {
      var argTypeAsElementType = argType.ToElementType();
      var operationResultType = argTypeAsElementType.GetArithmeticOperationResultType(signed);
      size = operationResultType.Size();
      return MapElementTypeToType(operationResultType);
    }

    /// <summary>
    /// Only primitive element types map; any other type throws InvalidOperationException.
    /// </summary>
    private static Type MapElementTypeToType(ElementType elementType) {
      switch (elementType) {
        case ElementType.ET_BOOLEAN:
          return typeof(bool);
        case ElementType.ET_CHAR:
          return typeof(char);
        case ElementType.ET_I1:
          return typeof(sbyte);
        case ElementType.ET_U1:
          return typeof(byte);
        case ElementType.ET_I2:
          return typeof(short);
        case ElementType.ET_U2:
          return typeof(ushort);
        case ElementType.ET_I4:
          return typeof(int);
        case ElementType.ET_U4:
          return typeof(uint);
        case ElementType.ET_I8:
          return typeof(long);
        case ElementType.ET_U8:
          return typeof(ulong);
        case ElementType.ET_R4:
          return typeof(float);
        case ElementType.ET_R8:
          return typeof(double);
        case ElementType.ET_I:
          return typeof(IntPtr);
        case ElementType.ET_U:
          return typeof(UIntPtr);
        default:
          throw new InvalidOperationException("Unsupported element type");
      }
    }

    /// <summary>
    /// Maps a target element type to its non-overflow-checking conv opcode; bool and char targets
    /// both use Conv_I4.
    /// </summary>
    private static System.Reflection.Emit.OpCode GetConvOpcodeUnsafe(ElementType toType) {
      switch (toType) {
        case ElementType.ET_BOOLEAN:
          return System.Reflection.Emit.OpCodes.Conv_I4;
        case ElementType.ET_CHAR:
          return System.Reflection.Emit.OpCodes.Conv_I4;
        case ElementType.ET_I1:
          return System.Reflection.Emit.OpCodes.Conv_I1;
        case ElementType.ET_U1:
          return System.Reflection.Emit.OpCodes.Conv_U1;
        case ElementType.ET_I2:
          return System.Reflection.Emit.OpCodes.Conv_I2;
        case ElementType.ET_U2:
          return System.Reflection.Emit.OpCodes.Conv_U2;
        case ElementType.ET_I4:
          return System.Reflection.Emit.OpCodes.Conv_I4;
        case ElementType.ET_U4:
          return System.Reflection.Emit.OpCodes.Conv_U4;
        case ElementType.ET_I8:
          return System.Reflection.Emit.OpCodes.Conv_I8;
        case ElementType.ET_U8:
          return System.Reflection.Emit.OpCodes.Conv_U8;
        case ElementType.ET_R4:
          return System.Reflection.Emit.OpCodes.Conv_R4;
        case ElementType.ET_R8:
          return System.Reflection.Emit.OpCodes.Conv_R8;
        case ElementType.ET_I:
          return System.Reflection.Emit.OpCodes.Conv_I;
        case ElementType.ET_U:
          return System.Reflection.Emit.OpCodes.Conv_U;
        default:
          throw new ArgumentOutOfRangeException(nameof(toType), toType, null);
      }
    }
  }
}
