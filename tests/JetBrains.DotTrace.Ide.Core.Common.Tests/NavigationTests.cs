/*
 * Tests how a double-click or Enter in the call tree reaches navigation to code, and how a
 * lambda's navigation entry resolves to its enclosing method. The first test gives
 * IdeDoubleClickAndEnterLogic a snapshot tracker whose container goes from none, to one without
 * any INavigateToCode, to one holding a stub that records navigated function ids. A popup menu
 * list records what is shown. The second test reads one CallTreeNavigationInfo through
 * TimelineMethodNavigationInfo, first with LambdaEnclosingMethod set and then cleared.
 */
using System.Collections.Generic;
using JetBrains.Application.Components;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.Controls.JetPopupMenu;
using JetBrains.Common.SignatureDefinitions;
using JetBrains.Common.Util.DataPipes;
using JetBrains.DotTrace.DataStructures.CallTree;
using JetBrains.DotTrace.DataStructures.CallTree.Actions;
using JetBrains.DotTrace.DataStructures.Navigation;
using JetBrains.DotTrace.DataStructures.Other;
using JetBrains.DotTrace.Ide.Core.Common.Navigation.ToCode;
using JetBrains.DotTrace.Ide.Core.Common.ShellComponents;
using JetBrains.Lifetimes;
using JetBrains.Util;
using Xunit;

namespace JetBrains.DotTrace.Ide.Core.Common.Tests
{
  public class NavigationTests
  {
    /// <summary>
    /// A double-click or Enter on a call-tree function navigates to its code through the navigation of the snapshot
    /// that is active; without one nothing happens, and a snapshot that can't navigate says so.
    /// </summary>
    [Fact]
    public void DoubleClickNavigatesThroughTheActiveSnapshot()
    {
      using (var lifetime = new LifetimeDefinition())
      {
        var popupMenus = new JetPopupMenus();
        var tracker = new IdeSnapshotComponentTracker(lifetime.Lifetime);
        var logic = new IdeDoubleClickAndEnterLogic(lifetime.Lifetime, popupMenus, tracker);
        var context = new DataContext(new FunctionUIDm(7));
        var selection = new CurrentSelection(new FunctionUIDm(7));

        // With no container set, the action is unavailable, and executing it shows no popup at
        // all.
        Assert.False(logic.Available(selection, null, false));
        logic.Execute(context);
        Assert.Empty(popupMenus.Shown);

        // A container with no INavigateToCode still leaves the action unavailable, but executing
        // it now shows exactly one popup that carries a no-items banner.
        tracker.SetContainer(DataProviders.Create<IComponentContainer>(new ComponentContainer()));
        Assert.False(logic.Available(selection, null, false));
        logic.Execute(context);
        Assert.NotNull(Assert.Single(popupMenus.Shown).NoItemsBanner);

        var snapshot = new ComponentContainer();
        var navigation = new NavigateToCode();
        snapshot.Register(navigation);
        tracker.SetContainer(DataProviders.Create<IComponentContainer>(snapshot));
        // Availability follows the stub's CanNavigate: id 7 passes, id 8 fails, and a selection
        // holding null is rejected.
        Assert.True(logic.Available(selection, null, false));
        Assert.False(logic.Available(new CurrentSelection(new FunctionUIDm(8)), null, false));
        Assert.False(logic.Available(new CurrentSelection(null), null, false));
        // Execution takes the selected function from the data context, so the stub records only id
        // 7.
        logic.Execute(context);
        Assert.Equal(new[] {7}, navigation.Navigated);
      }
    }

    /// <summary>
    /// A lambda's entry navigates to the method it is written in, without the lambda's signature.
    /// </summary>
    [Fact]
    public void LambdaNavigatesToItsEnclosingMethod()
    {
      var entry = new CallTreeNavigationInfo
      {
        NavigationTypeFQN = "App.Worker", TypeMemberName = "<Run>b__0", LambdaEnclosingMethod = "Run", Signature = "()", SignaturePresenter = SignaturePresenter.Full,
      };
      var lambda = new TimelineMethodNavigationInfo(entry);
      Assert.Equal("Run", lambda.GetShortTypeMemberName());
      // A lambda entry exposes no signature, even though Signature and SignaturePresenter are set.
      Assert.False(lambda.TryGetMethodSignature(out _, out _));
      Assert.Equal("App.Worker", lambda.GetDeclaringTypeNavigationInfo().GetFullyQualifiedTypeName());

      // Clearing the enclosing method turns the same entry into a plain method, which keeps its
      // own member name and its signature.
      entry.LambdaEnclosingMethod = null;
      var method = new TimelineMethodNavigationInfo(entry);
      Assert.Equal("<Run>b__0", method.GetShortTypeMemberName());
      Assert.True(method.TryGetMethodSignature(out var signature, out _));
      Assert.Equal("()", signature);
    }

    /// <summary>
    /// Stub navigation that accepts only id 7 and records every id it is asked to navigate to, in
    /// order.
    /// </summary>
    private class NavigateToCode : INavigateToCode
    {
      public readonly List<int> Navigated = new List<int>();

      public bool CanNavigate(FunctionUIDm function) => function.Id == 7;

      public void Navigate(FunctionUIDm function) => Navigated.Add(function.Id);
    }

    private class DataContext : IDataContext
    {
      private readonly FunctionUIDm mySelected;

      public DataContext(FunctionUIDm selected)
      {
        mySelected = selected;
      }

      /// <summary>
      /// Answers only the selected-function key, wrapping the function in StructWrapper; every
      /// other key, and every component lookup, yields null.
      /// </summary>
      public T GetData<T>(DataConstant<T> key) where T : class =>
        ReferenceEquals(key, CallTreeDataConstants.SelectedFuid) ? new StructWrapper<FunctionUIDm>(mySelected) as T : null;

      public T TryGetComponent<T>() where T : class => null;
    }
  }
}
