/*
 * Runs IL conversion, unary, binary, comparison and branch opcodes on boxed primitive values. It
 * emits small DynamicMethods that unbox the operands, apply the matching Reflection.Emit opcode
 * and box or return the result. Each public method maps the metadata opcode to an emit opcode and
 * builds a key from it and the operands' runtime types. One of five holders turns that key into a
 * delegate, built once and cached under a lock. Boxing types come from MapElementTypeToType, which
 * throws for anything outside the listed primitive element types. Caches grow with every distinct
 * opcode and type combination.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;

namespace Mono.Debugging.Evaluation.NewGen.VirtualExecution
{
  public class ClrArithmetic : IClrArithmetic
  {
    /// <summary>
    /// Each holder keeps its own cache, shared by every call made on this instance.
    /// </summary>
    private readonly ConvHolder myConvHolder = new ConvHolder();
    private readonly UnaryHolder myUnaryHolder = new UnaryHolder();
    private readonly BinaryHolder myBinaryHolder = new BinaryHolder();
    private readonly ComparisonHolder myComparisonHolder = new ComparisonHolder();
    private readonly BranchHolder myBranchesHolder = new BranchHolder();

    private delegate object ConvDelegate(object value);

    private delegate object UnaryDelegate(object value);

    private delegate object BinaryDelegate(object value1, object value2);

    private delegate int ComparisonDelegate(object value1, object value2);

    private delegate bool BranchDelegate(object value1, object value2);


    /// <summary>
    /// Shared instance, so delegates built for one caller are reused by all callers of Instance.
    /// </summary>
    public static readonly ClrArithmetic Instance = new ClrArithmetic();


    public object Conv(Opcode conv, object value)
    {
      // The target element type is taken from the conv opcode itself, so the boxed result type
      // always matches the conversion.
      var toType = conv.Value.ToConversionElementType();
      return Conv(conv, value, toType);
    }


    public object Conv(object value, ElementType toType)
    {
      // We're looking for conv_i4, conv_r4 ...
      var convInstruction = GetConvOpcodeUnsafe(toType);
      // Boolean and Char both emit conv.i4, while the result is still boxed as bool or char.
      var resultType = MapElementTypeToType(toType);
      // The key uses value.GetType(), so a null value throws before any method is built.
      var methodHolder = myConvHolder.GetMethod((value.GetType(), resultType, convInstruction));
      return methodHolder.Invoke(value);
    }


    private object Conv(Opcode conv, object value, ElementType targetConvElementType)
    {
      var resultType = MapElementTypeToType(targetConvElementType);
      var convInstruction = conv.ToEmitOpcode();
      var methodHolder = myConvHolder.GetMethod((value.GetType(), resultType, convInstruction));
      return methodHolder.Invoke(value);
    }


    public object EvaluateUnary(Opcode unaryOperation, object value, bool signed)
    {
      var unaryInstruction = unaryOperation.ToEmitOpcode();
      // The signed flag changes only the boxed result type, which comes from
      // GetArithmeticOperationType.
      var methodHolder = myUnaryHolder.GetMethod((value.GetType(), unaryInstruction, signed));
      return methodHolder.Invoke(value);
    }


    public object EvaluateBinary(Opcode binaryOperation, object value1, object value2, bool signed)
    {
      var binaryInstruction = binaryOperation.ToEmitOpcode();
      // Both operand types are part of the key, so an int+long pair and a long+int pair get
      // separate delegates.
      var methodHolder = myBinaryHolder.GetMethod((value1.GetType(), value2.GetType(), binaryInstruction, signed));
      return methodHolder.Invoke(value1, value2);
    }


    public int Compare(Opcode opcode, object value1, object value2)
    {
      var convInstruction = opcode.ToEmitOpcode();
      // The delegate returns the int32 that the comparison opcode leaves on the stack; for ceq
      // that is 1 when the operands are equal and 0 otherwise.
      var methodHolder = myComparisonHolder.GetMethod((convInstruction, value1.GetType(), value2.GetType()));
      return methodHolder.Invoke(value1, value2);
    }


    public bool ShouldBranch(Opcode branchInstruction, object value1, object value2)
    {
      var emitOpcode = branchInstruction.ToEmitOpcode();
      // The emitted method branches on the opcode and reports whether the branch would be taken.
      var methodHolder = myBranchesHolder.GetMethod((emitOpcode, value1.GetType(), value2.GetType()));
      return methodHolder.Invoke(value1, value2);
    }


    /// <summary>
    /// Caches delegates by the string from GetName, not by the input tuple, so two inputs that
    /// format to the same name share one delegate.
    /// </summary>
    private abstract class DelegateHolder<TDelegate, TInput>
      where TDelegate: Delegate
    {
      private readonly Dictionary<string, TDelegate> myCache = new Dictionary<string, TDelegate>();

      public TDelegate GetMethod(TInput input)
      {
        // The name is computed outside the lock; lookup, build and insert happen inside it, so
        // concurrent callers never build the same name twice.
        var name = GetName(input);
        lock(myCache)
        {
          if(myCache.TryGetValue(name, out var cached))
            return cached;
          var method = BuildMethod(input, name);
          // CreateDelegate completes the dynamic method; the cast goes through object because
          // TDelegate is only known to be a Delegate.
          TDelegate result = (TDelegate)(object)method.CreateDelegate(typeof(TDelegate));
          myCache[name] = result;
          return result;
        }
      }

      protected abstract DynamicMethod BuildMethod(TInput input, string methodName);

      protected abstract string GetName(TInput input);
    }

    private class ConvHolder: DelegateHolder<ConvDelegate, (Type fromType, Type toType, OpCode op)>
    {
      protected override DynamicMethod BuildMethod((Type fromType, Type toType, OpCode op) input, string methodName)
      {
        var (fromType, toType, conv) = input;
        // The final true is restrictedSkipVisibility, which lets the emitted IL skip JIT
        // visibility checks.
        var dynamicMethod = new DynamicMethod(
          methodName,
          typeof(object),
          new[] {typeof(object)},
          true);
        var il = dynamicMethod.GetILGenerator();

        // Stack trace for a boxed int 5 with conv.r8: load the object, unbox to int 5, convert to
        // 5.0, box as double.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Unbox_Any, fromType);
        il.Emit(conv);
        il.Emit(OpCodes.Box, toType);

        il.Emit(OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((Type fromType, Type toType, OpCode op) input)
      {
        var (fromType, toType, conv) = input;
        // Uses the short Type.Name and the opcode name, for example Int32 to Double with conv.r8
        // gives "Int322Double_conv.r8".
        return $"{fromType.Name}2{toType.Name}_{conv}";
      }
    }

    private class UnaryHolder: DelegateHolder<UnaryDelegate, (Type type, OpCode op, bool signed)>
    {
      protected override DynamicMethod BuildMethod((Type type, OpCode op, bool signed) input, string methodName)
      {
        var (type, op, signed) = input;
        // The result is boxed as the operand's arithmetic result type, not the operand's own type.
        var resultType = GetArithmeticOperationType(type, signed, out _);

        var dynamicMethod = new DynamicMethod(
          methodName,
          typeof(object),
          new[] {typeof(object)},
          true);
        var il = dynamicMethod.GetILGenerator();

        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Unbox_Any, type);
        il.Emit(op);
        il.Emit(OpCodes.Box, resultType);

        il.Emit(OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((Type type, OpCode op, bool signed) input)
      {
        var (type, op, signed) = input;
        var resultType = GetArithmeticOperationType(type, signed, out _);
        // Unlike ConvHolder, this uses full type names, and it includes the signed flag only
        // through the derived result type.
        return $"{op}_{type}_{resultType}";
      }
    }

    private class BinaryHolder: DelegateHolder<BinaryDelegate, (Type type1, Type type2, OpCode op, bool signed)>
    {
      protected override DynamicMethod BuildMethod((Type type1, Type type2, OpCode op, bool signed) input,
                                                   string methodName)
      {
        var (type1, type2, op, signed) = input;
        // The result type is derived before emitting so that Box matches the value the opcode
        // leaves on the stack.
        var resultType = GetResultType(type1, type2, signed);
        var dynamicMethod = new DynamicMethod(
          methodName,
          typeof(object),
          new[] {typeof(object), typeof(object)},
          true);
        var il = dynamicMethod.GetILGenerator();

        // Operands are pushed left then right, matching IL order for non-commutative opcodes such
        // as sub and div.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Unbox_Any, type1);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Unbox_Any, type2);
        il.Emit(op);
        il.Emit(OpCodes.Box, resultType);

        il.Emit(OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((Type type1, Type type2, OpCode op, bool signed) input)
      {
        var (type1, type2, op, signed) = input;
        var resultType = GetResultType(type1, type2, signed);
        return $"{op}_{type1}_{type2}_{resultType}";
      }

      /// <summary>
      /// Picks the wider of the two promoted types by size; on equal sizes the right operand's type
      /// wins, so an 8-byte left and 4-byte right give the left type.
      /// </summary>
      private Type GetResultType(Type type1, Type type2, bool signed)
      {
        var left = GetArithmeticOperationType(type1, signed, out var leftSize);
        var right = GetArithmeticOperationType(type2, signed, out var rightSize);
        return leftSize > rightSize ? left : right;
      }
    }

    private class ComparisonHolder: DelegateHolder<ComparisonDelegate, (OpCode op, Type type1, Type type2)>
    {
      protected override DynamicMethod BuildMethod((OpCode op, Type type1, Type type2) input, string methodName)
      {
        var (op, type1, type2) = input;
        var dynamicMethod = new DynamicMethod(
          methodName,
          typeof(int),
          new Type[] {typeof(object), typeof(object)},
          true);
        var il = dynamicMethod.GetILGenerator();

        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Unbox_Any, type1);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Unbox_Any, type2);

        // The comparison result stays an unboxed int32 and is returned directly, which matches
        // ComparisonDelegate.
        il.Emit(op);
        il.Emit(OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((OpCode op, Type type1, Type type2) input)
      {
        var (op, type1, type2) = input;
        return $"{op}_{type1}_{type2}";
      }
    }

    private class BranchHolder: DelegateHolder<BranchDelegate, (OpCode op, Type type1, Type type2)>
    {
      protected override DynamicMethod BuildMethod((OpCode op, Type type1, Type type2) input, string methodName)
      {
        var (op, type1, type2) = input;
        var dynamicMethod = new DynamicMethod(
          methodName,
          typeof(bool),
          new [] {typeof(object), typeof(object)},
          true);
        var il = dynamicMethod.GetILGenerator();
        // A taken branch jumps to the label and returns 1 (true); falling through returns 0
        // (false).
        var label = il.DefineLabel();

        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Unbox_Any, type1);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Unbox_Any, type2);

        // Emit with a label is used here because branch opcodes need a target, unlike the other
        // holders' opcodes.
        il.Emit(op, label);
        il.Emit(OpCodes.Ldc_I4_0);
        il.Emit(OpCodes.Ret);
        il.MarkLabel(label);
        il.Emit(OpCodes.Ldc_I4_1);
        il.Emit(OpCodes.Ret);
        return dynamicMethod;
      }

      protected override string GetName((OpCode op, Type type1, Type type2) input)
      {
        var (op, type1, type2) = input;
        return $"{op}_{type1}_{type2}";
      }
    }
    /// <summary>
    /// Maps a runtime type to its element type, promotes it by the signed flag, and reports the
    /// promoted type's size for GetResultType.
    /// </summary>
    private static Type GetArithmeticOperationType(Type argType, bool signed, out int size)
    {
      var argElementType = argType.ToElementType();
      var result = argElementType.GetArithmeticOperationResultType(signed);
      size = result.Size();
      return MapElementTypeToType(result);
    }

    /// <summary>
    /// Covers only the primitive and native-int element types; anything else, such as an object or
    /// string type, throws InvalidOperationException.
    /// </summary>
    private static Type MapElementTypeToType(ElementType elementType)
    {
      switch(elementType)
      {
        case ElementType.Boolean:
          return typeof(bool);
        case ElementType.Char:
          return typeof(char);
        case ElementType.I1:
          return typeof(sbyte);
        case ElementType.U1:
          return typeof(byte);
        case ElementType.I2:
          return typeof(short);
        case ElementType.U2:
          return typeof(ushort);
        case ElementType.I4:
          return typeof(int);
        case ElementType.U4:
          return typeof(uint);
        case ElementType.I8:
          return typeof(long);
        case ElementType.U8:
          return typeof(ulong);
        case ElementType.R4:
          return typeof(float);
        case ElementType.R8:
          return typeof(double);
        case ElementType.I:
          return typeof(IntPtr);
        case ElementType.U:
          return typeof(UIntPtr);
        default:
          throw new InvalidOperationException("Unsupported element type");
      }
    }


    /// <summary>
    /// Returns only the non-overflow-checked conv forms; element types outside the list throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static OpCode GetConvOpcodeUnsafe(ElementType toType)
    {
      switch(toType)
      {
        case ElementType.Boolean:
          return OpCodes.Conv_I4;
        case ElementType.Char:
          return OpCodes.Conv_I4;
        case ElementType.I1:
          return OpCodes.Conv_I1;
        case ElementType.U1:
          return OpCodes.Conv_U1;
        case ElementType.I2:
          return OpCodes.Conv_I2;
        case ElementType.U2:
          return OpCodes.Conv_U2;
        case ElementType.I4:
          return OpCodes.Conv_I4;
        case ElementType.U4:
          return OpCodes.Conv_U4;
        case ElementType.I8:
          return OpCodes.Conv_I8;
        case ElementType.U8:
          return OpCodes.Conv_U8;
        case ElementType.R4:
          return OpCodes.Conv_R4;
        case ElementType.R8:
          return OpCodes.Conv_R8;
        case ElementType.I:
          return OpCodes.Conv_I;
        case ElementType.U:
          return OpCodes.Conv_U;
        default:
          throw new ArgumentOutOfRangeException(nameof(toType), toType, null);
      }
    }
  }
}
