// Stand-in for the IDE's code model (JetBrains.ReSharper.Psi.Pointers, .Caches, .Impl.Reflection2.ExternalAnnotations,
// AsyncCommitService, RetryingAsyncCommitClient): pointers to declared elements, the members carrying an attribute,
// watched attributes, and waiting for documents to be committed. Plain: documents are always committed, so a commit
// client runs at once.
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Lifetimes;
using JetBrains.Metadata.Reader.API;
using JetBrains.ProjectModel;

namespace JetBrains.ReSharper.Psi.Pointers
{
  public interface IDeclaredElementPointer<out T> where T : IDeclaredElement
  {
    /// <summary>The element, or null when it is gone.</summary>
    T FindDeclaredElement();
  }

  public static class DeclaredElementPointerEx
  {
    public static IDeclaredElementPointer<T> CreateElementPointer<T>(this T element) where T : IDeclaredElement => new Pointer<T>(element);

    private sealed class Pointer<T> : IDeclaredElementPointer<T> where T : IDeclaredElement
    {
      private readonly T myElement;

      public Pointer(T element)
      {
        myElement = element;
      }

      public T FindDeclaredElement() => myElement;
    }
  }
}

namespace JetBrains.ReSharper.Psi.Caches
{
  public static class SymbolCacheEx
  {
    /// <summary>Short names of the members carrying an attribute of the short name, with or without its
    /// "Attribute" suffix.</summary>
    public static IEnumerable<string> GetMembersByAttributeName(this ISolution solution, string attributeShortName)
    {
      var withoutSuffix = attributeShortName.EndsWith("Attribute") ? attributeShortName.Substring(0, attributeShortName.Length - 9) : attributeShortName;
      return solution.GetPsiServices().Symbols.GetAllTypeElements()
        .SelectMany(type => type.GetMembers())
        .Where(member => member.GetAttributeInstances(AttributesSource.Self).Any(attribute =>
        {
          var name = attribute.GetClrName().ShortName;
          return name == attributeShortName || name == withoutSuffix;
        }))
        .Select(member => member.ShortName)
        .Distinct()
        .ToList();
    }
  }
}

namespace JetBrains.ReSharper.Psi.Impl.Reflection2.ExternalAnnotations
{
  /// <summary>A component naming attributes whose external annotations the code model must load.</summary>
  public interface IExternalAnnotationsAttributeWatcher
  {
    IEnumerable<IClrTypeName> AttributeClrNamesToWatch { get; }
  }
}

namespace JetBrains.ReSharper.Psi
{
  /// <summary>Work that runs once the documents are committed.</summary>
  public interface IAsyncCommitClient
  {
    /// <summary>Called before the commit; the action returned runs after it.</summary>
    Action BeforeCommit();

    void OnInterrupt();
  }

  /// <summary>Runs the requests of its clients once the documents are committed; in the stand-in they always are, so
  /// a request runs at once, and one made while another runs waits for it.</summary>
  public class AsyncCommitService
  {
    private readonly List<IAsyncCommitClient> myPending = new List<IAsyncCommitClient>();
    private bool myRunning;

    /// <summary>The solution's service, or a new one when it has none.</summary>
    public static AsyncCommitService GetInstance(ISolution solution) =>
      (solution as JetBrains.Application.Components.ComponentContainer)?.TryGetComponent<AsyncCommitService>() ?? new AsyncCommitService();

    public void RequestCommit(IAsyncCommitClient client)
    {
      lock (myPending)
      {
        if (!myPending.Contains(client)) myPending.Add(client);
        if (myRunning) return;
        myRunning = true;
      }
      try
      {
        while (true)
        {
          IAsyncCommitClient next;
          lock (myPending)
          {
            if (myPending.Count == 0) break;
            next = myPending[0];
            myPending.RemoveAt(0);
          }
          next.BeforeCommit()?.Invoke();
        }
      }
      finally
      {
        lock (myPending) myRunning = false;
      }
    }

    public void DropRequest(IAsyncCommitClient client)
    {
      lock (myPending) myPending.Remove(client);
    }
  }

  /// <summary>Runs the action with a lifetime nested in the given one once the documents are committed.</summary>
  public class RetryingAsyncCommitClient
  {
    private readonly Action<Lifetime> myAction;
    private readonly Lifetime myLifetime;

    public RetryingAsyncCommitClient(Action<Lifetime> action, Lifetime lifetime, AsyncCommitService asyncCommitService)
    {
      myAction = action;
      myLifetime = lifetime;
    }

    public void Run()
    {
      if (!myLifetime.IsAlive)
        return;
      myAction(myLifetime.CreateNested().Lifetime);
    }
  }
}
