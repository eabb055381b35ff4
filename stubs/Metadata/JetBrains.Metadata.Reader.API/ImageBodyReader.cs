// Stand-in for the maker's metadata library (JetBrains.Metadata.Reader.API.ImageBodyReader): reads a method's IL
// body from its assembly's image and decodes the instructions, resolving their tokens to metadata entities.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using JetBrains.Metadata.IL;

namespace JetBrains.Metadata.Reader.API
{
  public class ImageBodyReader : IImageBodyReader
  {
    public ImageBodyReader(IMetadataAssembly assembly)
    {
      Assembly = assembly;
    }

    /// <summary>The image the assembly was read from; the bodies are read through the assembly, which holds the same
    /// bytes.</summary>
    public ImageBodyReader(IMetadataAssembly assembly, JetBrains.Metadata.Utils.UnmanagedBlob image) : this(assembly)
    {
      Image = image;
    }

    public IMetadataAssembly Assembly { get; }

    public JetBrains.Metadata.Utils.UnmanagedBlob Image { get; }

    /// <summary>The image belongs to the assembly, which its loader disposes.</summary>
    public void Dispose()
    {
    }

    /// <summary>Null for a method without a body (abstract, extern, runtime-provided).</summary>
    public IMethodBody GetMethodBody(IMetadataMethod method)
    {
      if (!(method is MethodInfo info) || info.RelativeVirtualAddress == 0) return null;
      var assembly = info.Assembly;
      var block = assembly.PeReader.GetMethodBody(info.RelativeVirtualAddress);
      var context = info.Context;
      var locals = block.LocalSignature.IsNil
        ? new IMetadataLocalVariable[0]
        : assembly.Reader.GetStandaloneSignature(block.LocalSignature).DecodeLocalSignature(assembly.SignatureProvider, context)
          .Select((type, i) => (IMetadataLocalVariable) new LocalVariable(i, type)).ToArray();
      return new MethodBody(method, block.MaxStack, locals, Decode(assembly, block.GetILReader(), context));
    }

    private static Instruction[] Decode(MetadataAssembly assembly, BlobReader il, GenericContext context)
    {
      var result = new List<Instruction>();
      while (il.RemainingBytes > 0)
      {
        var offset = il.Offset;
        int value = il.ReadByte();
        if (value == 0xFE) value = 0xFE00 | il.ReadByte();
        var code = new Opcode((OpcodeValue) value);
        object operand;
        switch (code.EmitOperandType)
        {
          case System.Reflection.Emit.OperandType.InlineNone: operand = null; break;
          case System.Reflection.Emit.OperandType.ShortInlineBrTarget: operand = il.ReadSByte() + il.Offset; break;
          case System.Reflection.Emit.OperandType.InlineBrTarget: operand = il.ReadInt32() + il.Offset; break;
          case System.Reflection.Emit.OperandType.ShortInlineI: operand = code.Value == OpcodeValue.Ldc_I4_S ? (object) (int) il.ReadSByte() : il.ReadByte(); break;
          case System.Reflection.Emit.OperandType.ShortInlineVar: operand = (int) il.ReadByte(); break;
          case System.Reflection.Emit.OperandType.InlineVar: operand = (int) il.ReadUInt16(); break;
          case System.Reflection.Emit.OperandType.InlineI: operand = il.ReadInt32(); break;
          case System.Reflection.Emit.OperandType.InlineI8: operand = il.ReadInt64(); break;
          case System.Reflection.Emit.OperandType.ShortInlineR: operand = il.ReadSingle(); break;
          case System.Reflection.Emit.OperandType.InlineR: operand = il.ReadDouble(); break;
          case System.Reflection.Emit.OperandType.InlineString: operand = assembly.Reader.GetUserString(MetadataTokens.UserStringHandle(il.ReadInt32() & 0xFFFFFF)); break;
          case System.Reflection.Emit.OperandType.InlineSwitch:
          {
            var count = il.ReadInt32();
            var targets = new int[count];
            for (var i = 0; i < count; i++) targets[i] = il.ReadInt32();
            var end = il.Offset;
            operand = targets.Select(x => x + end).ToArray();
            break;
          }
          case System.Reflection.Emit.OperandType.InlineMethod: operand = assembly.ResolveMethod(MetadataTokens.EntityHandle(il.ReadInt32()), context); break;
          case System.Reflection.Emit.OperandType.InlineField: operand = assembly.ResolveField(MetadataTokens.EntityHandle(il.ReadInt32()), context); break;
          case System.Reflection.Emit.OperandType.InlineType: operand = assembly.DecodeType(MetadataTokens.EntityHandle(il.ReadInt32()), context); break;
          case System.Reflection.Emit.OperandType.InlineTok: operand = ResolveToken(assembly, MetadataTokens.EntityHandle(il.ReadInt32()), context); break;
          case System.Reflection.Emit.OperandType.InlineSig:
            operand = MetadataAssembly.ToSignature(assembly.Reader.GetStandaloneSignature(MetadataTokens.StandaloneSignatureHandle(il.ReadInt32() & 0xFFFFFF))
              .DecodeMethodSignature(assembly.SignatureProvider, context));
            break;
          default: operand = il.ReadInt32(); break;
        }
        result.Add(new Instruction(result.Count, offset, code, operand));
      }
      return result.ToArray();
    }

    private static object ResolveToken(MetadataAssembly assembly, EntityHandle handle, GenericContext context)
    {
      switch (handle.Kind)
      {
        case HandleKind.FieldDefinition: return assembly.ResolveField(handle, context);
        case HandleKind.MethodDefinition: case HandleKind.MethodSpecification: return assembly.ResolveMethod(handle, context);
        case HandleKind.MemberReference:
          var kind = assembly.Reader.GetMemberReference((MemberReferenceHandle) handle).GetKind();
          return kind == MemberReferenceKind.Field ? (object) assembly.ResolveField(handle, context) : assembly.ResolveMethod(handle, context);
        default: return assembly.DecodeType(handle, context);
      }
    }

    private sealed class LocalVariable : IMetadataLocalVariable
    {
      public LocalVariable(int index, IMetadataType type)
      {
        Index = index;
        Type = type;
      }

      public int Index { get; }
      public IMetadataType Type { get; }
    }

    private sealed class MethodBody : IMethodBody
    {
      public MethodBody(IMetadataMethod method, int maxStack, IMetadataLocalVariable[] localVariables, Instruction[] instructions)
      {
        Method = method;
        MaxStack = maxStack;
        LocalVariables = localVariables;
        Instructions = instructions;
      }

      public IMetadataMethod Method { get; }
      public int MaxStack { get; }
      public IMetadataLocalVariable[] LocalVariables { get; }
      public Instruction[] Instructions { get; }
    }
  }
}
