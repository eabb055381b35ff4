namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
	/// <summary>
	/// A plain object to lock on; its type names the purpose of the field.
	/// </summary>
	internal sealed class LockObject
	{
	}
}
