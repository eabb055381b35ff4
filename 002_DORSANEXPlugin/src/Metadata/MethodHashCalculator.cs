/*
 * Computes long hashes that summarise a method's IL body and its custom attributes from JetBrains
 * metadata, so that two methods can be compared by content. ComputeMethodBodyHash folds
 * per-instruction hashes, and each instruction's operand is reduced recursively through type,
 * field, method-signature and method-specification hashers into plain strings and numbers. Lambda
 * calls are hashed by the lambda's own body through a caller-supplied cache keyed by method token,
 * which must be shared across calls for reuse to happen. Kind enums tag each case so that
 * different shapes of metadata mix in distinct constants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Metadata.IL;
using JetBrains.Metadata.Reader.API;
using JetBrains.Util;
using JetBrains.Util.Logging;
using System.Diagnostics;
using JetBrains.Annotations;

namespace DORSANEX.Plugin.Metadata
{
    public static class MethodHashCalculator
    {
        /// <summary>
        /// A single logger shared by every method here. Each hasher checks IsTraceEnabled before
        /// tracing, so the trace text is built only when tracing is on.
        /// </summary>
        private static readonly ILogger ourLogger = Logger.GetLogger("MethodHashCalculator");
        
        /// <summary>
        /// Folds instruction hashes in body order, starting from 0, so a body with no instructions
        /// hashes to 0. The cache and reader are passed down so that lambda bodies reached through
        /// call operands can be hashed and memoised by token.
        /// </summary>
        public static long ComputeMethodBodyHash(IMethodBody methodBody, IDictionary<uint, long> methodSpecificationHashesCache, IImageBodyReader reader)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("ComputeMethodBodyHash: {0}", methodBody.Method);
            
            long result = 0;
            foreach (var instruction in methodBody.Instructions)
                result = HashEx.AddHash(result, GetInstructionHash(instruction, methodSpecificationHashesCache, reader));

            return result;
        }
    
        /// <summary>
        /// Returns null instead of throwing when the reader cannot produce a body. The exception is
        /// logged without being rethrown, and callers such as GetMethodTokenOperandHash treat null
        /// as a body hash of 0.
        /// </summary>
        [CanBeNull]
        public static IMethodBody GetMethodBodySafe(IImageBodyReader reader, IMetadataMethod metadataMethod)
        {
            try
            {
                return reader.GetMethodBody(metadataMethod);
            }
            catch (Exception e)
            {
                ourLogger.LogExceptionSilently(e);
                return null;
            }
        }

        /// <summary>
        /// Hashes each custom attribute together with its type name and folds the results in
        /// attribute order, so a method without attributes yields 0.
        /// </summary>
        public static long ComputeMethodAttributesHash(IMetadataMethod metadataMethod)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("ComputeMethodAttributesHash: {0}", metadataMethod);

            long result = 0;
            // attrNum walks CustomAttributesTypeNames in step with CustomAttributes, which relies
            // on both sequences having the same order and length.
            var attrNum = 0;
            
            foreach (var attribute in metadataMethod.CustomAttributes)
            {
                result = HashEx.AddHash(result, GetMetadataCustomAttributeHash(metadataMethod.CustomAttributesTypeNames[attrNum].FullName.GetText(), attribute));
                attrNum++;
            }

            return result;
        }

        /// <summary>
        /// Starts from the opcode value and mixes in an operand hash chosen by the opcode's operand
        /// type. Operand kinds this method does not handle contribute 0, so only the opcode then
        /// affects the result.
        /// </summary>
        private static long GetInstructionHash(Instruction instruction, IDictionary<uint, long> methodSpecificationHashesCache, IImageBodyReader reader)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetInstructionHash: {0}", instruction);
            
            // The opcode value goes through uint before widening, so the starting value is never
            // negative.
            long result = (uint) instruction.Code.Value;
            
            long operandHash = 0;
            switch (instruction.Code.OperandType)
            {
                case OperandType.SByte:
                case OperandType.Byte:
                case OperandType.Int:  
                case OperandType.Int64:
                case OperandType.Double:
                case OperandType.Single:
                case OperandType.Bool: 
                case OperandType.X:    
                    // Numeric and boolean operands use the operand object's own GetHashCode.
                    operandHash = instruction.Operand.GetHashCode();
                    break;
                
                case OperandType.T:
                    operandHash = HashEx.ComputeStringHash(instruction.GetStringOperand());
                    break;

                case OperandType.Switch:
                    // Switch targets are hashed by their values, in order, together with their
                    // count.
                    operandHash = GetCollectionHash(instruction.GetSwitchTargetsOperand(), target => target);
                    break;

                case OperandType.DataType:
                    operandHash = GetMetadataTypeHash(instruction.GetMetadataTypeOperand());
                    break;
                    
                case OperandType.Field:
                    operandHash = GetFieldSpecificationHash(instruction.GetFieldSpecificationOperand());
                    break;
                
                case OperandType.T1:
                    operandHash = GetMethodSignatureHash(instruction.GetMethodSignatureOperand());
                    break;
                
                // A Token operand that is neither a MethodSpecification nor a MethodInstantiation
                // contributes 0.
                case OperandType.Token:
                    operandHash = GetMethodTokenOperandHash(instruction.Operand, methodSpecificationHashesCache, reader);
                    break;
                
                // A generic operand is tagged with its TokenOperandKind before being hashed, so
                // that for example a type and a field cannot share the same operand hash. An
                // operand object that matches none of these cases leaves operandHash at 0.
                case OperandType.Any:
                    switch (instruction.Operand)
                    {
                        case IMetadataType metadataType:
                            operandHash = HashEx.AddHash((int) TokenOperandKind.MetadataType, GetMetadataTypeHash(metadataType));
                            break;
                        
                        case FieldSpecification fieldSpecification:
                            operandHash = HashEx.AddHash((int) TokenOperandKind.FieldSpecification, GetFieldSpecificationHash(fieldSpecification));
                            break;
                        
                        case MethodSignature methodSignature:
                            operandHash = HashEx.AddHash((int) TokenOperandKind.MethodSignature, GetMethodSignatureHash(methodSignature));
                            break;
                        
                        case MethodSpecification methodSpecification:
                            operandHash = GetMethodTokenOperandHash(methodSpecification, methodSpecificationHashesCache, reader);
                            break;
                        
                        case MethodInstantiation methodInstantiation:
                            operandHash = GetMethodTokenOperandHash(methodInstantiation, methodSpecificationHashesCache, reader);
                            break;
                    }

                    break;

                case OperandType.None:
                    break;
                
                // An operand type that is not listed is logged as a warning, and the instruction
                // is then hashed by its opcode alone.
                default:
                    ourLogger.Warn("Unknown IL instruction operand type: {0}", instruction.Code.OperandType);
                    break;
            }

            return HashEx.AddHash(result, operandHash);
        }

        /// <summary>
        /// Hashes a field reference as its owner type plus its name.
        /// </summary>
        private static long GetFieldSpecificationHash(FieldSpecification fieldSpecification)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetFieldSpecificationHash: {0}", fieldSpecification.Field.Name);

            // Fields whose names start with "$$" contribute 0, so a reference to such a field does
            // not depend on which field it is.
            if (fieldSpecification.Field.Name.StartsWith("$$"))
                return 0;
            
            return HashEx.AddHash(GetMetadataTypeHash(fieldSpecification.OwnerType), HashEx.ComputeStringHash(fieldSpecification.Field.Name));
        }
        
        /// <summary>
        /// Returns 0 for any operand that is neither a method specification nor a method
        /// instantiation.
        /// </summary>
        private static long GetMethodTokenOperandHash(object operand, IDictionary<uint, long> methodSpecificationHashesCache, IImageBodyReader reader)
        {
            if (operand is MethodSpecification methodSpecification)
                return HashEx.AddHash((int) TokenOperandKind.MethodSpecification, GetMethodSpecificationHash(methodSpecification));

            // An instantiation of a lambda is hashed by the lambda's body, not by its name or
            // owner. A non-lambda instantiation is hashed as its method specification combined
            // with its generic arguments.
            if (operand is MethodInstantiation methodInstantiation)
            {
                if (methodInstantiation.MethodSpecification.Method.IsLambda())
                {
                    var method = methodInstantiation.MethodSpecification.Method;
                    // The body hash is looked up by the lambda's token value, computed on a miss
                    // and then stored, so later references to the same lambda reuse the stored
                    // value. A body the reader cannot produce is stored as 0.
                    if (!methodSpecificationHashesCache.TryGetValue(method.Token.Value, out var methodBodyhash))
                    {
                        var methodBody = GetMethodBodySafe(reader, method);
                        methodBodyhash = methodBody == null ? 0 : ComputeMethodBodyHash(methodBody, methodSpecificationHashesCache, reader);
                        methodSpecificationHashesCache.Add(method.Token.Value, methodBodyhash);
                    }

                    return HashEx.AddHash((int) TokenOperandKind.LambdaMethodInstantiation, methodBodyhash);
                }
                
                var methodSpecificationHash = GetMethodSpecificationHash(methodInstantiation.MethodSpecification);
                var genericArgumentsHash = GetCollectionHash(methodInstantiation.GenericArguments, GetMetadataTypeHash);
                var methodInstantiationHash = HashEx.AddHash(methodSpecificationHash, genericArgumentsHash);
                return HashEx.AddHash((int) TokenOperandKind.MethodInstantiation, methodInstantiationHash);
            }

            return 0;
        }

        /// <summary>
        /// Dispatches on the concrete metadata type and prefixes each result with a
        /// MetadataTypeImplementationKind tag. Pointer and reference types recurse into their
        /// target type, so a pointer to int and a reference to int differ only by the tag.
        /// </summary>
        private static long GetMetadataTypeHash(IMetadataType metadataType)
        {
            switch (metadataType)
            {
                case IMetadataClassType metadataClassType:
                    return HashEx.AddHash((int) MetadataTypeImplementationKind.ClassType, GetMetadataClassTypeHash(metadataClassType));
                
                case IMetadataArrayType metadataArrayType:
                    return HashEx.AddHash((int) MetadataTypeImplementationKind.ArrayType, GetMetadataArrayTypeHash(metadataArrayType));
                
                case IMetadataFunctionPointerType metadataFunctionPointerType:
                    return HashEx.AddHash((int) MetadataTypeImplementationKind.FunctionPointerType, GetMethodSignatureHash(metadataFunctionPointerType.MethodSignature));
                
                case IMetadataGenericArgumentReferenceType metadataGenericArgumentReferenceType:
                    return HashEx.AddHash((int) MetadataTypeImplementationKind.GenericArgumentReferenceType, GetMetadataGenericArgumentHash(metadataGenericArgumentReferenceType.Argument));
                
                case IMetadataPointerType metadataPointerType:
                    return  HashEx.AddHash((int) MetadataTypeImplementationKind.PointerType, GetMetadataTypeHash(metadataPointerType.Type));
                
                case IMetadataReferenceType metadataReferenceType:
                    return HashEx.AddHash((int) MetadataTypeImplementationKind.ReferenceType, GetMetadataTypeHash(metadataReferenceType.Type));

                // A type implementation not listed here is logged and hashes to 0.
                default:
                    ourLogger.Warn("Unknown metadata type: {0}", metadataType.GetType().FullName);
                    break;
            }

            return 0;
        }
        
        /// <summary>
        /// Combines the type's definition hash with the hash of its type arguments. For example, a
        /// closed generic over int and the same generic over string differ only in argumentsHash.
        /// </summary>
        private static long GetMetadataClassTypeHash(IMetadataClassType metadataClassType)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetMetadataClassTypeHash: {0}", metadataClassType.FullName);
            
            var typeInfoHash = GetMetadataTypeInfoHash(metadataClassType.Type);
            var argumentsHash = GetCollectionHash(metadataClassType.Arguments, GetMetadataTypeHash);
            return HashEx.AddHash(typeInfoHash, argumentsHash);
        }
        
        /// <summary>
        /// Combines, in this order, the rank, the sizes, the lower bounds, the vector flag and the
        /// element type.
        /// </summary>
        private static long GetMetadataArrayTypeHash(IMetadataArrayType metadataArrayType)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetMetadataArrayTypeHash: {0}", metadataArrayType.FullName);
            
            long hash = (int) metadataArrayType.Rank;
            hash = HashEx.AddHash(hash, GetCollectionHash(metadataArrayType.Sizes, size => size));
            hash = HashEx.AddHash(hash, GetCollectionHash(metadataArrayType.LBounds, bound => bound));
            hash = HashEx.AddHash(hash, metadataArrayType.IsVector.GetHashCode());
            hash = HashEx.AddHash(hash, GetMetadataTypeHash(metadataArrayType.ElementType));

            return hash;
        }

        /// <summary>
        /// Identifies a generic parameter by its kind and position rather than its name. For
        /// type-level parameters the owning type is mixed in, or 0 when there is no owner, while
        /// method-level parameters stay identified by kind and index only.
        /// </summary>
        private static long GetMetadataGenericArgumentHash(IMetadataGenericArgument metadataGenericArgument)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetMetadataGenericArgumentHash: {0}", metadataGenericArgument.Name);
            
            var hash = HashEx.AddHash((int) metadataGenericArgument.Kind, metadataGenericArgument.Index);
            if (metadataGenericArgument.Kind == GenericArgumentKind.Type)
                hash = HashEx.AddHash(hash, metadataGenericArgument.TypeOwner != null ? GetMetadataTypeInfoHash(metadataGenericArgument.TypeOwner) : 0);

            return hash;
        }

        /// <summary>
        /// Array type infos are hashed structurally through GetMetadataArrayTypeHash. Every other
        /// type info is hashed by its fully qualified name, each branch carrying its own kind tag.
        /// </summary>
        private static long GetMetadataTypeInfoHash(IMetadataTypeInfo metadataTypeInfo)
        {
            if (metadataTypeInfo is IMetadataArrayTypeInfo metadataArrayTypeInfo)
                return HashEx.AddHash((int) MetadataTypeInfoImplementationKind.ArrayTypeInfo, GetMetadataArrayTypeHash(metadataArrayTypeInfo.ArrayType));
            
            return HashEx.AddHash((int) MetadataTypeInfoImplementationKind.SingleTypeInfo, HashEx.ComputeStringHash(metadataTypeInfo.FullyQualifiedName));
        }

        /// <summary>
        /// Identifies a method by its owner type, then its name, then its signature, combined in
        /// that order.
        /// </summary>
        private static long GetMethodSpecificationHash(MethodSpecification methodSpecification)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetMethodSpecificationHash: {0}", methodSpecification.Method.Name);
            
            var ownerTypeHash = GetMetadataTypeHash(methodSpecification.OwnerType);
            var methodNameHash = (long) HashEx.ComputeStringHash(methodSpecification.Method.Name);
            var methodSignatureHash = GetMethodSignatureHash(methodSpecification.Method.Signature);
            var ownerAndNameHash = HashEx.AddHash(ownerTypeHash, methodNameHash);
            return HashEx.AddHash(ownerAndNameHash, methodSignatureHash);
        }
        
        /// <summary>
        /// Public so that signatures can be hashed outside a method body as well. It combines the
        /// vararg and instance flags, the generic arity, the vararg parameter types, the parameter
        /// types and the return type.
        /// </summary>
        public static long GetMethodSignatureHash(MethodSignature methodSignature)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetMethodSignatureHash: {0}", methodSignature);
            
            long hash = methodSignature.IsVararg.GetHashCode();
            hash = HashEx.AddHash(hash, methodSignature.HasThis.GetHashCode());
            hash = HashEx.AddHash(hash, methodSignature.MethodGenericArgumentsCount);
            hash = HashEx.AddHash(hash, GetCollectionHash(methodSignature.VarargParameterTypes, GetMetadataTypeHash));
            hash = HashEx.AddHash(hash, GetCollectionHash(methodSignature.ParameterTypes, GetMetadataTypeHash));
            hash = HashEx.AddHash(hash, GetMetadataTypeHash(methodSignature.ReturnType));

            return hash;
        }
        
        /// <summary>
        /// Combines the attribute's type name, its constructor arguments in positional order, and
        /// its named properties and fields. Each value is hashed through its string form.
        /// </summary>
        private static long GetMetadataCustomAttributeHash(string attributeName, IMetadataCustomAttribute attribute)
        {
            if (ourLogger.IsTraceEnabled())
                ourLogger.Trace("GetMetadataCustomAttributeHash: {0}", attribute);
            
            long hash = HashEx.ComputeStringHash(attributeName);
            hash = HashEx.AddHash(hash, GetCollectionHash(attribute.ConstructorArguments, v => HashEx.ComputeStringHash(GetMetadataAttributeValueString(v))));
            // Named properties and fields are sorted by ordinal name before hashing, so the order
            // in which named arguments appear does not change the hash.
            hash = HashEx.AddHash(hash, GetSortedCollectionHash(
                                                    attribute.InitializedProperties, 
                                                    (p1, p2) => string.Compare(p1.Property.Name, p2.Property.Name, StringComparison.Ordinal), 
                                                    p => HashEx.AddHash(HashEx.ComputeStringHash(p.Property.Name), HashEx.ComputeStringHash(GetMetadataAttributeValueString(p.Value)))));
            hash = HashEx.AddHash(hash, GetSortedCollectionHash(
                                                    attribute.InitializedFields,
                                                    (f1, f2) => string.Compare(f1.Field.Name, f2.Field.Name, StringComparison.Ordinal),
                                                    f => HashEx.AddHash(HashEx.ComputeStringHash(f.Field.Name), HashEx.ComputeStringHash(GetMetadataAttributeValueString(f.Value)))));
            
            return hash;
        }

        /// <summary>
        /// Renders an attribute value as text for hashing. For example, an array holding 1 and 2
        /// becomes "(1)(2)" and nested arrays nest their parentheses. A null ValuesArray gives
        /// "emptyarray", and a null scalar gives "empty".
        /// </summary>
        private static string GetMetadataAttributeValueString(MetadataAttributeValue value)
        {
            if (value.Type is IMetadataArrayType)
            {
                var valStrs = value.ValuesArray?.Select(v => $"({GetMetadataAttributeValueString(v)})");
                return (valStrs != null ? StringUtil.Join(valStrs, "") : null) ?? "emptyarray";
            }

            return value.Value?.ToString() ?? "empty";
        }
        
        /// <summary>
        /// Sorts a copy of the array, so the caller's metadata array keeps its order, then hashes
        /// the copy like any other collection.
        /// </summary>
        private static long GetSortedCollectionHash<T>(T[] collection, Comparison<T> comparison, Func<T, long> getHashCode)
        {
            var arr = new T[collection.Length];
            collection.CopyTo(arr, 0);
            ArrayUtil.Sort(arr, comparison);
            return GetCollectionHash(arr, getHashCode);
        }
        
        /// <summary>
        /// Seeds the hash with the element count, then folds each element's hash in index order.
        /// The count keeps arrays of different lengths apart even when element hashes are 0.
        /// </summary>
        private static long GetCollectionHash<T>(T[] collection, Func<T, long> getHashCode)
        {
            long hash = HashEx.AddHash(0, collection.Length);
            for (var i = 0; i < collection.Length; i++)
                hash = HashEx.AddHash(hash, getHashCode(collection[i]));
            return hash;
        }
        
        /// <summary>
        /// The ordinal values of these enums are mixed into the hashes, so reordering or inserting
        /// members changes every stored hash that uses them.
        /// </summary>
        private enum MetadataTypeInfoImplementationKind
        {
            SingleTypeInfo,
            ArrayTypeInfo
        }
        
        private enum MetadataTypeImplementationKind
        {
            ClassType,
            ArrayType,
            FunctionPointerType,
            GenericArgumentReferenceType,
            PointerType,
            ReferenceType
        }

        private enum TokenOperandKind
        {
            MetadataType,
            FieldSpecification,
            MethodSpecification,
            MethodInstantiation,
            LambdaMethodInstantiation,
            MethodSignature
        }
    }
}
