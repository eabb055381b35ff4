using System;
using System.Collections.Generic;
using JetBrains.MSBuild.Logger.Annotations;

namespace JetBrains.MSBuild.Logger.Infra.Imitations
{
	/// <summary>
	/// Holds the actions to run when its definition terminates. They run once, in the reverse order
	/// of adding, so what was set up last is torn down first.
	/// </summary>
	internal class Lifetime
	{
		[NotNull] private readonly string myName;
		[NotNull] private readonly List<Action> myActions = new List<Action>();
		private bool myIsTerminated;

		internal Lifetime([NotNull] string name)
		{
			myName = name;
		}

		internal bool IsTerminated
		{
			get
			{
				lock (myActions)
					return myIsTerminated;
			}
		}

		/// <summary>
		/// An action added after termination runs at once.
		/// </summary>
		internal void AddAction([NotNull] Action action)
		{
			lock (myActions)
			{
				if (!myIsTerminated)
				{
					myActions.Add(action);
					return;
				}
			}
			action();
		}

		internal void AddDispose([NotNull] IDisposable disposable)
		{
			AddAction(disposable.Dispose);
		}

		/// <summary>
		/// Keeps the object reachable until termination.
		/// </summary>
		internal void AddRef([NotNull] object instance)
		{
			AddAction(() => GC.KeepAlive(instance));
		}

		internal void LogAssertIsAlive()
		{
			if (IsTerminated)
				Logger.GetLogger<Lifetime>().LogAssertion(string.Format("The lifetime “{0}” has already been terminated.", myName));
		}

		internal void Terminate()
		{
			Action[] actions;
			lock (myActions)
			{
				if (myIsTerminated) return;
				myIsTerminated = true;
				actions = myActions.ToArray();
				myActions.Clear();
			}
			for (var i = actions.Length - 1; i >= 0; i--)
				Logger.Catch("Terminating the lifetime " + myName + ".", actions[i]);
		}
	}

	internal class LifetimeDefinition
	{
		[NotNull] internal readonly Lifetime Lifetime;

		internal LifetimeDefinition([NotNull] string name)
		{
			Lifetime = new Lifetime(name);
		}

		internal void Terminate()
		{
			Lifetime.Terminate();
		}
	}

	internal static class Lifetimes
	{
		/// <summary>
		/// A nested lifetime: it ends when its definition terminates or when the parent ends.
		/// </summary>
		[NotNull]
		internal static LifetimeDefinition Define([NotNull] Lifetime parent, [NotNull] string name)
		{
			var definition = new LifetimeDefinition(name);
			parent.AddAction(definition.Terminate);
			return definition;
		}
	}

	internal static class EternalLifetime
	{
		/// <summary>
		/// Nothing holds its definition, so it never ends.
		/// </summary>
		[NotNull] internal static readonly Lifetime Instance = new Lifetime("Eternal");
	}
}
