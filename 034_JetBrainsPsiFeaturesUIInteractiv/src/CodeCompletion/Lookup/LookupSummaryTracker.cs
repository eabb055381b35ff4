/*
 * Shows a delayed summary for the selected completion item: a parameter info popup when the item
 * offers candidates, otherwise its tooltip text in a popup. A tracker lives as long as its lookup
 * window. Closing the window ends its lifetime, which unhooks the event handlers and removes the
 * tracker from the lookup's data. Changes of selection or of the shown items restart a 500 ms
 * alarm in a sequential lifetime, so a newer request cancels the pending one. The alarm commits
 * documents before reading the selection, and each new popup replaces the one before it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Actions.ActionManager;
using JetBrains.Application.UI.Tooltips;
using JetBrains.DataFlow;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.Match;
using JetBrains.ReSharper.Feature.Services.Lookup;
using JetBrains.ReSharper.Feature.Services.ParameterInfo;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Files;
using JetBrains.ReSharper.Resources.Shell;
using JetBrains.UI.Controls.Utils;
using JetBrains.UI.PopupLayout;
using JetBrains.UI.RichText;
using JetBrains.Util;
using JetBrains.ProjectModel;

namespace JetBrains.Psi.Features.UIInteractive.Core.CodeCompletion.Lookup
{
  internal class LookupSummaryTracker
  {
    private const int ShowSummaryDelay = 500;
    private readonly LookupBase myLookup;
    private readonly LookupSummaryTrackerComponents myComponents;

    /// <summary>
    /// Set when an item-list update has already scheduled a summary, so the next ItemChanged that
    /// has a selected item is skipped instead of scheduling again.
    /// </summary>
    private bool myIsExpectedUpdate;

    private readonly LifetimeDefinition myLifetimeDefinition;
    private readonly Lifetime myLifetime;
    private readonly SequentialLifetimes myPopupSequence;
    private readonly SequentialLifetimes myAlarmSequence;

    internal LookupSummaryTracker(LookupBase lookup, LookupSummaryTrackerComponents components)
    {
      myLookup = lookup;
      myComponents = components;

      // The components object is shared by every tracker of one manager, so each new tracker
      // overwrites these same two fields.
      myComponents.ActionManager = Shell.Instance.GetComponent<IActionManager>();
      myComponents.TooltipManager = Shell.Instance.GetComponent<ITooltipManager>();

      myLifetimeDefinition = DataFlow.Lifetimes.Define(EternalLifetime.Instance);
      myLifetime = myLifetimeDefinition.Lifetime;
      myPopupSequence = new SequentialLifetimes(myLifetime);
      myAlarmSequence = new SequentialLifetimes(myLifetime);

      // Removing the key when the lifetime ends lets TrackWindow attach a fresh tracker to this
      // lookup later.
      myLifetime.AddAction(() =>
                           lookup.RemoveKey(LookupSummaryTrackerManagerUI.LookupSummaryTrackerKey));

      myLifetime.AddBracket(() => lookup.Window.WindowClose += OnBeforeWindowClosed,
                      () => myLookup.Window.WindowClose -= OnBeforeWindowClosed);

      myLifetime.AddBracket(() => lookup.CurrentItemChanged += ItemChanged,
                      () => myLookup.CurrentItemChanged -= ItemChanged);

      myLifetime.AddBracket(() => lookup.BeforeShownItemsUpdated += BeforeItemsShow,
                      () => lookup.BeforeShownItemsUpdated -= BeforeItemsShow);

      // Schedules a summary at once, so the first selection gets one without waiting for a change.
      ScheduleSummary();
    }

    private void OnBeforeWindowClosed(object sender, EventArgs e)
    {
      myLifetimeDefinition.Terminate();
    }

    private void BeforeItemsShow(object sender, IEnumerable<Pair<ILookupItem, MatchingResult>> items)
    {
      ScheduleSummary();

      myIsExpectedUpdate = true;
    }

    private void ScheduleSummary()
    {
      // The compilation context is captured here on the calling thread and restored inside the
      // queued callback, which runs later under the alarm lifetime l.
      var context = CompilationContextCookie.GetContext();

      // Next ends the previous alarm's lifetime, which cancels a pending callback, so rapid
      // changes show only the last selection after 500 ms.
      myAlarmSequence.Next(l =>
        myComponents.Locks.QueueAt(l, "ShowParameterInfo", TimeSpan.FromMilliseconds(ShowSummaryDelay), () =>
        {
          using (CompilationContextCookie.GetOrCreate(context))
          {
            ShowParameterInfo(l);
          }
        }));
    }

    private void ItemChanged(object sender, EventArgs e)
    {
      var selectedItem = myLookup.GetSelection().Item;
      if (selectedItem == null)
        return;

      // An empty selection returns before this point, so the flag stays set until a change that
      // has an item.
      if (myIsExpectedUpdate)
      {
        myIsExpectedUpdate = false;

        return;
      }

      ScheduleSummary();
    }

    private void ShowParameterInfo(Lifetime lifetime)
    {
      using (ReadLockCookie.Create())
      {
        // Documents are committed first so the PSI is up to date. The lifetime check in the
        // callback drops work that a newer alarm replaced while the commit ran.
        myLookup.Solution.GetPsiServices().Files.CommitAllDocumentsAsync(() =>
        {
          if (!lifetime.IsTerminated)
          {
            DoShowParameterInfo(lifetime);
          }
        });
      }
    }

    private unsafe void DoShowParameterInfo(Lifetime showLifetime)
    {
      // Checked again because the commit callback can run after the window closed or after a newer
      // request started.
      if (myLookup.IsClosed)
        return;

      if (showLifetime.IsTerminated)
        return;

      using (CompilationContextCookie.GetOrCreate(myLookup.TextControl.GetContext(myLookup.Solution)))
      {
        var selection = myLookup.GetSelection();

        // Items that provide parameter info candidates get the parameter info popup, and the
        // method returns before any tooltip text is built.
        var provider = selection.Item.AsParameterInfoCandidatesProvider();
        if (provider != null)
        {
          if (provider.HasCandidates)
          {
            AsyncLookupParameterInfoHandler.DoWithHandler(showLifetime, myLookup, true, handler =>
            {
              if (showLifetime.IsTerminated)
                return;

              // With no parameter info context there is nothing to show.
              if (handler.Context.Value == null)
                return;

              if (myLookup.IsClosed)
                return;

              var popupController = myLookup.Solution.TryGetComponent<ParameterInfoPopupController>();
              popupController?.PopupParameterInfo(showLifetime, handler, myLookup.TextControl);
            });
            return;
          }
        }
      }

      RichTextBlock richTextBlock = null;

      // Fallback path: the item's tooltip text, built only when a selected item exists.
      var selectedItem = myLookup.GetSelection().Item;
      if (selectedItem == null)
        return;

      // The text is built in an interruptible read activity that stops when the show lifetime ends
      // or the lookup closes. FuncCompleted reads the result captured by FuncRun.
      new InterruptableReadActivityThe(showLifetime, myComponents.Locks, () => showLifetime.IsTerminated || myLookup == null || myLookup.IsClosed)
        {
          FuncRun = () =>
          {
            richTextBlock = selectedItem.GetTooltipText(myLookup.TextControl, myLookup.Solution);
          },
          FuncCompleted = delegate
          {
            if (showLifetime.IsTerminated)
              return;

            if (richTextBlock == null)
              return;

            // DefineNext ends the previous popup's lifetime, so at most one summary tooltip stays
            // open. The requested duration is one hour, and the popup also closes with l.
            myPopupSequence.DefineNext((def, l) =>
                                       {
                                         var popup = myComponents.TooltipManager.Show(def, richTextBlock, new LookupPopupWindowContext(l, myLookup, myComponents.ActionManager, myComponents.WindowsHookManager, myComponents.LookupAndParameterInfoLayoutersManager), new TimeSpan(0, 1, 0, 0));

                                         var formController = popup as PopupFormController;
                                         if(formController != null)
                                         {
                                           // Only a PopupFormController exposes the native handle
                                           // passed here, and the helper is bound to the popup's
                                           // lifetime l.
                                           new GoTransparentOnControlKey(l, (void*)(IntPtr)formController.Handle, myComponents.Locks);
                                         }
                                       });
          }
        }.DoStart();
    }
  }
}
