using System;

namespace JetBrains.MSBuild.Logger.Annotations
{
	/// <summary>
	/// The code-analysis annotations of this assembly. They carry no behaviour; the assembly keeps its
	/// own copies so that it depends on nothing but the framework and MSBuild.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class NotNullAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	internal sealed class CanBeNullAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter)]
	internal sealed class InstantHandleAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	internal sealed class NoReorderAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	internal sealed class ContractAnnotationAttribute : Attribute
	{
		internal ContractAnnotationAttribute([NotNull] string contract)
		{
		}
	}
}
