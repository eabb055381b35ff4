/*
 * Builds the code model in three passes over the given types. The first pass creates an element
 * for every type of every project. The second gives each type its folder, file, declaration and
 * signature: supertypes, attributes and members. The third reads each member's IL for references.
 * The order matters: ToType and Attributes only find elements that exist in myTypes, so signatures
 * come after all elements. AddBodies only sees members that AddSignature stored in myMembers, so
 * bodies come last. State is shared through myTypes, myMembers and myNamespaces, which persist
 * across calls, so a later AddProjects call can also name earlier types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;
using JetBrains.ProjectModel.Impl;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.Util;

namespace Diagramming
{
  /// <summary>
  /// Fills a solution's code model from compiled types: a project of each given name holds one file per type, in
  /// folders after the namespaces below the common one; each type gets its members (fields, properties, events,
  /// methods, constructors) with their types, its base types, its attributes, and — read from the IL of its method
  /// bodies — a reference to each type, field or method of the set its code names. Types outside the set have no
  /// element: a member of such a type is typed as an unresolved type would be (its type arguments kept).
  /// </summary>
  public sealed class CodeModelBuilder
  {
    /// <summary>
    /// Only members declared on the type itself, static or instance, of any visibility; inherited
    /// ones belong to the base type's element.
    /// </summary>
    private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Maps every OpCode by its Value. Two-byte opcodes carry 0xFE in the high byte, e.g. ceq is
    /// 0xFE01, which matches the short ReferencedMembers builds from a 0xFE prefix.
    /// </summary>
    private static readonly Dictionary<short, OpCode> ourOpCodes = typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static)
      .Select(field => (OpCode) field.GetValue(null)).ToDictionary(code => code.Value);

    private readonly SolutionElement mySolution;
    private readonly PsiServices myServices;
    /// <summary>
    /// Keyed by the compiled type as given; ToType and Target look types up by generic definition,
    /// so generic types are found through their definitions.
    /// </summary>
    private readonly Dictionary<Type, PsiTypeElement> myTypes = new Dictionary<Type, PsiTypeElement>();
    /// <summary>
    /// Filled only with members CreateMember made; AddBodies and Target rely on it to find a
    /// member's element.
    /// </summary>
    private readonly Dictionary<MemberInfo, PsiDeclaredElementBase> myMembers = new Dictionary<MemberInfo, PsiDeclaredElementBase>();
    /// <summary>
    /// Caches one namespace element per dotted name, so types of the same namespace share it and
    /// parents form a chain up to the empty name.
    /// </summary>
    private readonly Dictionary<string, PsiNamespace> myNamespaces = new Dictionary<string, PsiNamespace>();

    public CodeModelBuilder(SolutionElement solution, PsiServices services)
    {
      mySolution = solution;
      myServices = services;
    }

    /// <summary>The type element made for the compiled type, or null.</summary>
    public ITypeElement this[Type type] => myTypes.TryGetValue(type, out var element) ? element : null;

    /// <summary>
    /// Returns a snapshot list, so later additions don't change a list already handed out.
    /// </summary>
    public ICollection<ITypeElement> TypeElements => myTypes.Values.Cast<ITypeElement>().ToList();

    /// <summary>Adds the types (no nested or compiler-made ones) to a new project of the solution.</summary>
    public ProjectImpl AddProject(string projectName, IEnumerable<Type> types) =>
      AddProjects(new[] {new KeyValuePair<string, IEnumerable<Type>>(projectName, types)})[0];

    /// <summary>Adds a project of the solution for each name, with its types; the types of all of them can name each
    /// other.</summary>
    public IList<ProjectImpl> AddProjects(IEnumerable<KeyValuePair<string, IEnumerable<Type>>> projectTypes)
    {
      // First pass: elements for all projects exist before any signature is built, so a type can
      // name one from another project in the same call.
      var added = new List<KeyValuePair<ProjectImpl, List<Type>>>();
      foreach (var pair in projectTypes)
      {
        // Ordinal sorting by full name gives the same file and element order whatever order the
        // types come in.
        var typeList = pair.Value.Where(type => !type.IsNested && !type.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false))
          .OrderBy(type => type.FullName, StringComparer.Ordinal).ToList();
        var project = mySolution.AddProject(new ProjectImpl(mySolution, pair.Key));
        var module = new PsiModule(pair.Key, project);
        foreach (var type in typeList)
          myTypes[type] = CreateTypeElement(type, module);
        added.Add(new KeyValuePair<ProjectImpl, List<Type>>(project, typeList));
      }

      foreach (var pair in added)
      {
        var project = pair.Key;
        // The namespace shared by all of a project's types is the root its folders are made under.
        var rootNamespace = CommonNamespace(pair.Value.Select(type => type.Namespace ?? "").ToList());
        foreach (var type in pair.Value)
        {
          var element = myTypes[type];
          var folder = GetFolder(project, rootNamespace, type.Namespace ?? "");
          // The file path follows the full namespace, e.g. "/Proj/Shapes/Geometry/Circle.cs";
          // FileName drops a generic arity suffix.
          var projectFile = folder.AddItem(new ProjectFile(mySolution, FileSystemPath.Parse("/" + project.Name + "/" + (type.Namespace ?? "").Replace('.', '/') + "/" + FileName(type) + ".cs")));
          var sourceFile = myServices.AddSourceFile(new PsiSourceFile(myServices, element.Module, projectFile, FileName(type) + ".cs"));
          element.SourceFiles.Add(sourceFile);
          var declaration = sourceFile.PrimaryFile.Add(new PsiDeclaration(myServices, element));
          AddSignature(type, element, declaration);
          // The element is registered only after its source file, declaration and members are in
          // place.
          myServices.AddTypeElement(element);
        }
      }

      // Third pass: runs once every project's signatures are done, so myMembers holds every member
      // a body can name.
      foreach (var type in added.SelectMany(pair => pair.Value))
        AddBodies(type);
      return added.Select(pair => pair.Key).ToList();
    }

    private PsiTypeElement CreateTypeElement(Type type, IPsiModule module)
    {
      // FullName can be null for some types, so the simple name is used then.
      var clrName = new ClrTypeName(type.FullName ?? type.Name);
      PsiTypeElement element;
      if (type.IsInterface) element = new PsiInterfaceElement(clrName);
      else if (type.IsValueType) element = new PsiStruct(clrName);
      else element = new PsiClass(clrName) {IsAbstract = type.IsAbstract && !type.IsSealed, IsSealed = type.IsSealed && !type.IsAbstract, IsStatic = type.IsAbstract && type.IsSealed};
      element.Module = module;
      element.Namespace = GetNamespace(type.Namespace ?? "");
      return element;
    }

    private void AddSignature(Type type, PsiTypeElement element, PsiDeclaration declaration)
    {
      // A base type outside the set, such as object, has no element and is left out.
      if (type.BaseType != null && ToType(type.BaseType) is IDeclaredType baseType && baseType.GetTypeElement() != null) element.SuperTypes.Add(baseType);
      // Interfaces the base type already has are removed, e.g. B : A, IComparable where A :
      // IDisposable lists only IComparable.
      foreach (var face in type.GetInterfaces().Except(type.BaseType?.GetInterfaces() ?? new Type[0]))
        if (ToType(face) is IDeclaredType interfaceType && interfaceType.GetTypeElement() != null) element.SuperTypes.Add(interfaceType);
      element.Attributes.AddRange(Attributes(type.GetCustomAttributesData()));

      // A member CreateMember rejects gets no element and no entry in myMembers, so AddBodies
      // skips it too.
      foreach (var member in type.GetMembers(Declared))
      {
        var created = CreateMember(member);
        if (created == null) continue;
        element.AddMember((ITypeMember) created);
        created.Attributes.AddRange(Attributes(member.GetCustomAttributesData()));
        myMembers[member] = created;
        declaration.Add(new PsiDeclaration(myServices, created));
      }
    }

    private PsiDeclaredElementBase CreateMember(MemberInfo member)
    {
      // Compiler-generated members, such as auto-property backing fields, are skipped.
      if (member.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) return null;
      switch (member)
      {
        case FieldInfo field: return new PsiField(field.Name, ToType(field.FieldType));
        case PropertyInfo property: return new PsiProperty(property.Name, ToType(property.PropertyType));
        case EventInfo @event: return new PsiEvent(@event.Name, ToType(@event.EventHandlerType));
        // Static constructors get no element, and special-name methods such as property accessors
        // are left to their property; accessor calls are mapped to it in Target.
        case ConstructorInfo constructor when !constructor.IsStatic: return new PsiConstructor(Parameters(constructor));
        case MethodInfo method when !method.IsSpecialName: return new PsiMethod(method.Name, Parameters(method)) {ReturnType = ToType(method.ReturnType)};
        default: return null;
      }
    }

    private IParameter[] Parameters(MethodBase method) =>
      method.GetParameters().Select(parameter => (IParameter) new PsiParameter(parameter.Name, ToType(parameter.ParameterType))).ToArray();

    private IEnumerable<IAttributeInstance> Attributes(IEnumerable<CustomAttributeData> attributes)
    {
      // Only attributes whose type is in the set are kept. A Type-valued argument becomes a
      // code-model type, and other argument values are passed through unchanged.
      foreach (var attribute in attributes)
        if (ToType(attribute.AttributeType) is IDeclaredType attributeType && attributeType.GetTypeElement() != null)
          yield return new AttributeInstance(attributeType, attribute.ConstructorArguments.Select(argument =>
            argument.Value is Type typeValue ? new AttributeValue(ToType(typeValue)) : (object) argument.Value).ToArray());
    }

    /// <summary>The code model's type for the compiled one: a type of the set (with its type arguments), or an array
    /// of one; a type outside the set is a declared type with no element (as an unresolved one would be), with the
    /// type arguments it has.</summary>
    private IType ToType(Type type)
    {
      if (type == null) return null;
      // By-ref and pointer types collapse to their element type, so a `ref int` parameter is typed
      // as int.
      if (type.IsByRef || type.IsPointer) return ToType(type.GetElementType());
      if (type.IsArray) return new ArrayType(ToType(type.GetElementType()));
      // A constructed type is looked up by its definition but keeps its arguments, e.g.
      // List<Shape> becomes a declared type with no element whose one argument is Shape's type.
      var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
      var arguments = type.IsGenericType && !type.IsGenericTypeDefinition ? type.GetGenericArguments().Select(ToType).ToArray() : new IType[0];
      myTypes.TryGetValue(definition, out var typeElement);
      return new DeclaredType(typeElement, arguments);
    }

    /// <summary>Adds, under each member's declaration, a reference for each element of the set the member's IL names.</summary>
    private void AddBodies(Type type)
    {
      foreach (var member in type.GetMembers(Declared))
      {
        if (!myMembers.TryGetValue(member, out var owner)) continue;
        // A property's getter and setter are both scanned, with a missing one filtered out; fields
        // and events have no bodies here.
        var bodies = member is PropertyInfo property ? new MethodBase[] {property.GetMethod, property.SetMethod}
          : member is MethodBase method ? new[] {method} : new MethodBase[0];
        // The first declaration is the one AddSignature attached to the member.
        var declaration = (PsiDeclaration) owner.Declarations[0];
        foreach (var body in bodies.Where(body => body != null))
          foreach (var target in ReferencedMembers(body).Distinct())
            if (Target(target) is IDeclaredElement element && !Equals(element, owner))
              declaration.AddReference(element);
      }
    }

    private IDeclaredElement Target(MemberInfo member)
    {
      // Instantiated generic types resolve through their definition, as in ToType.
      if (member is Type type) return myTypes.TryGetValue(type.IsGenericType ? type.GetGenericTypeDefinition() : type, out var typeElement) ? typeElement : null;
      // Accessors have no element of their own, so a call to get_Width is redirected to the Width
      // property before the lookup.
      if (member is MethodInfo accessor && accessor.IsSpecialName && accessor.DeclaringType != null)
      {
        var property = accessor.DeclaringType.GetProperties(Declared).FirstOrDefault(p => p.GetMethod == accessor || p.SetMethod == accessor);
        if (property != null) member = property;
      }
      if (myMembers.TryGetValue(member, out var element)) return element;
      // A member without an element falls back to its declaring type's element. A member of a
      // nested type, such as a lambda's closure class, finds none and yields null.
      return member.DeclaringType != null && myTypes.TryGetValue(member.DeclaringType, out var containing) ? containing : null;
    }

    /// <summary>The types, fields and methods the method's IL names.</summary>
    private static IEnumerable<MemberInfo> ReferencedMembers(MethodBase method)
    {
      // Abstract and extern methods have no body and yield nothing.
      var il = method.GetMethodBody()?.GetILAsByteArray();
      if (il == null) yield break;
      var position = 0;
      while (position < il.Length)
      {
        // An opcode is one byte, or 0xFE followed by a second byte.
        short value = il[position++];
        if (value == 0xFE && position < il.Length) value = (short) (0xFE00 | il[position++]);
        // An unknown opcode ends the scan, because the size of its operand, and so where the next
        // instruction starts, can't be known.
        if (!ourOpCodes.TryGetValue(value, out var code)) yield break;
        var operandSize = OperandSize(code.OperandType, il, position);
        // Only these operand kinds hold a metadata token, read as four bytes at the current
        // position.
        if (code.OperandType == OperandType.InlineField || code.OperandType == OperandType.InlineMethod ||
            code.OperandType == OperandType.InlineType || code.OperandType == OperandType.InlineTok)
        {
          MemberInfo resolved = null;
          try
          {
            // The declaring type's and method's generic arguments are passed so tokens naming
            // generic instantiations can resolve. A token that fails with ArgumentException is
            // skipped.
            resolved = method.Module.ResolveMember(BitConverter.ToInt32(il, position),
              method.DeclaringType?.IsGenericType == true ? method.DeclaringType.GetGenericArguments() : null,
              method.IsGenericMethod ? method.GetGenericArguments() : null);
          }
          catch (ArgumentException)
          {
          }
          if (resolved != null) yield return resolved;
        }
        // The position always moves past the operand, whether or not a member was yielded.
        position += operandSize;
      }
    }

    private static int OperandSize(OperandType type, byte[] il, int position)
    {
      switch (type)
      {
        case OperandType.InlineNone: return 0;
        case OperandType.ShortInlineBrTarget:
        case OperandType.ShortInlineI:
        case OperandType.ShortInlineVar: return 1;
        case OperandType.InlineVar: return 2;
        case OperandType.InlineI8:
        case OperandType.InlineR: return 8;
        // A switch operand is a 4-byte count N followed by N 4-byte targets, e.g. N = 3 takes 4 +
        // 12 = 16 bytes.
        case OperandType.InlineSwitch: return 4 + 4 * BitConverter.ToInt32(il, position);
        // Covers tokens, InlineBrTarget, InlineI, ShortInlineR, InlineSig and InlineString, all
        // four bytes.
        default: return 4;
      }
    }

    private ProjectFolder GetFolder(ProjectFolder project, string rootNamespace, string typeNamespace)
    {
      // CommonNamespace makes the root a prefix of every type's namespace in the project, e.g.
      // root "Shapes" and "Shapes.Geometry.Solid" give folders Geometry/Solid; a type in the root
      // namespace goes in the project folder itself.
      var relative = typeNamespace.Length > rootNamespace.Length ? typeNamespace.Substring(rootNamespace.Length).TrimStart('.') : "";
      ProjectFolder folder = project;
      foreach (var name in relative.Split(new[] {'.'}, StringSplitOptions.RemoveEmptyEntries))
        folder = folder.GetSubItems().OfType<ProjectFolder>().FirstOrDefault(item => item.Name == name) ?? folder.AddItem(new ProjectFolder(mySolution, name));
      return folder;
    }

    private PsiNamespace GetNamespace(string name)
    {
      if (myNamespaces.TryGetValue(name, out var found)) return found;
      // The parent is made first by recursion, e.g. "A.B.C" creates "A.B", then "A", then "",
      // whose parent is null.
      var parent = name.Length == 0 ? null : GetNamespace(name.Contains('.') ? name.Substring(0, name.LastIndexOf('.')) : "");
      return myNamespaces[name] = new PsiNamespace(name, parent);
    }

    /// <summary>
    /// The arity suffix is dropped, e.g. "Pair`2" becomes "Pair".
    /// </summary>
    private static string FileName(Type type) => type.IsGenericType ? type.Name.Substring(0, type.Name.IndexOf('`')) : type.Name;

    private static string CommonNamespace(IList<string> namespaces)
    {
      // With no namespaces, the root is the empty namespace.
      if (namespaces.Count == 0) return "";
      var common = namespaces[0];
      foreach (var name in namespaces.Skip(1))
        while (common.Length > 0 && !(name + ".").StartsWith(common + ".", StringComparison.Ordinal))
          common = common.Contains('.') ? common.Substring(0, common.LastIndexOf('.')) : "";
      return common;
    }
  }
}
