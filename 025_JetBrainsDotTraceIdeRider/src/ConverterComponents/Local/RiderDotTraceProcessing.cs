/*
 * Builds the Rider processing view for a snapshot from SnapshotProcessorComponent.ProcessingPipe.
 * Pipe messages become rows in a list, and a "Processing..." counter row stays last and shows the
 * elapsed seconds. Its lifetime ends when the progress state reaches Finished. A one-second timer
 * updates a shared counter. That counter drives the live row and stamps each new message.
 * Selecting a row puts its text in a details panel. The pipe's progress feeds a bar, and a "Show
 * snapshot" button and a warning label follow the pipe's warning and error flags. Everything is
 * assembled into the BeProcessing control exposed as Data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using JetBrains.Annotations;
using JetBrains.Application.UI.Icons.CommonThemedIcons;
using JetBrains.Common.Util;
using JetBrains.Common.Util.DataPipes;
using JetBrains.Common.Util.DataPipes.Impl;
using JetBrains.DataFlow;
using JetBrains.DotTrace.DataStructures.Processing;
using JetBrains.DotTrace.DataStructures.Snapshot;
using JetBrains.DotTrace.Features;
using JetBrains.DotTrace.Features.ConverterComponents.Local;
using JetBrains.DotTrace.Features.Processing.Timeline;
using JetBrains.DotTrace.Ide.Rider.Helpers;
using JetBrains.IDE.UI;
using JetBrains.IDE.UI.Extensions;
using JetBrains.IDE.UI.Extensions.Properties;
using JetBrains.Lifetimes;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.UI.Icons;
using JetBrains.UI.RichText;
using JetBrains.Util;

namespace JetBrains.DotTrace.Ide.Rider.ConverterComponents.Local
{
  [SnapshotConvertorComponent]
  public class RiderDotTraceProcessing : IBeSnapshotBuilder
  {
    public BeControl Data { get; }

    private static readonly IconId ourErrorIcon = CommonThemedIcons.ErrorOn.Id;
    private static readonly IconId ourWarningIcon = CommonThemedIcons.Warning.Id;
    private static readonly IconId ourInfoIcon = CommonThemedIcons.MessageInfo.Id;

    public RiderDotTraceProcessing(Lifetime lifetime, IconHostBase iconHost,
      [NotNull] SnapshotProcessorComponent snapshotProcessorComponent)
    {
      var model = snapshotProcessorComponent.ProcessingPipe;

      var detailsStyle = TextStyle.Default;
      detailsStyle.FontStyle = System.Drawing.FontStyle.Italic;
      var detailsLabel = new RichText("Select message on the left to see details", detailsStyle)
        .GetBeRichText(null, true);

      var detailsPanel = BeControls.GetGrid(GridOrientation.VERTICAL,
        (detailsLabel, BeSizingType.Fit),
        (new BeSpacer(), BeSizingType.Fill));

      var messages = new ListEvents<MessageItem>(lifetime, "MessagesViewList");
      
      var counterLifetimeDef = lifetime.CreateSubLifetimeDefinition("CounterRow");
      
      // When processing finishes, the counter row's lifetime ends. The insert offset below assumes
      // the row no longer occupies the last slot after that.
      model.Progress.State.Subscribe(lifetime, progressState =>
      {
        if (progressState == AsyncComputationState.Finished)
        {
          counterLifetimeDef.Terminate();
        }
      });
      
      // This holds the seconds elapsed since construction and is shared by the timer and the
      // message handler. The timer is tied to the outer lifetime, so it keeps counting after the
      // counter row ends.
      var counter = 0;
      var counterMessage = new MessageItem
      {
        IsTimestampDynamic = true,
        DynamicTimestamp = new Property<string>("DynamicTimestamp",FormatSecondsToTime(counter)),
        Message = "Processing..."
      };
      
      TimerUtil.CreateTimer(lifetime, TimeSpan.FromSeconds(1), () =>
      {
        counter++;
        counterMessage.DynamicTimestamp.Value = FormatSecondsToTime(counter);
      }).Start();

      messages.Add(counterLifetimeDef.Lifetime, counterMessage);
      
      model.Messages.AddRemove.Advise_Add(lifetime, args =>
      {
        var message = args.Value;
        
        // Messages with Level None get no icon; any level not listed here throws.
        var icon = message.Level switch
        {
          ProcessingMessageLevel.None => null,
          ProcessingMessageLevel.Warning => ourWarningIcon,
          ProcessingMessageLevel.Error => ourErrorIcon,
          _ => throw new ArgumentOutOfRangeException()
        };
        
        // Each message is stamped with the counter's current value. For example, with two messages
        // plus the live counter row, Count is 3 and the new row goes to index 2. After termination
        // it is appended at index Count.
        var messageItem = new MessageItem
        {
          StaticTimestamp = FormatSecondsToTime(counter),
          Icon = iconHost.Transform(icon),
          Message = message.Message
        };
        
        // NB: While processing is running, the last element is the counter row, so insert before it
        messages.Insert(messages.Count - (counterLifetimeDef.IsTerminated ? 0 : 1), messageItem);
      });

      var marginSize = (BeMarginType.PX, 5);

      // This builds each row. Selecting a row writes its message into the details label. Only the
      // counter row binds its label to DynamicTimestamp, so its time updates every second.
      var messagesList = messages.GetBeList(lifetime, (nodeLifetime, node, properties) =>
      {
        properties.Selected.Change.Advise_HasNew(nodeLifetime, v =>
        {
          if (v.New)
            detailsLabel.SetText(node.Message);
        });

        var mainGrid = BeControls.GetEmptyGrid(GridOrientation.HORIZONTAL);
        
        if (node.IsTimestampDynamic)
        {
          var label = node.DynamicTimestamp.Value.GetBeLabel();
          label.ControlId.Value = "LabelId";
          node.DynamicTimestamp.FlowIntoRd(nodeLifetime, label.Text);
          mainGrid.AddElement(label, BeSizingType.Fit);
        }
        else
        {
          // A null timestamp or message shows as an empty label rather than failing.
          mainGrid.AddElement((node.StaticTimestamp ?? "").GetBeLabel(), BeSizingType.Fit);
        }

        if (node.Icon != null)
        {
          mainGrid.AddElement(node.Icon.GetBeIcon(), BeSizingType.Fit);
        }

        mainGrid.AddElement((node.Message ?? "").GetBeLabel(), BeSizingType.Fill);

        return new List<BeControl> {mainGrid.WithMargin(BeMargins.Create(marginSize))};
      }, new TreeConfiguration(BeTreeSelection.Single, ChildOffsetSize.Default, true, BeShowBorders.Default, false, false, null), "MessagesBeList");

      var progressBar = new BeProgressBar();
      // Progress values are divided by 100; for example, 42 becomes 0.42 on the bar.
      model.Progress.Value.BindToRd(lifetime, progressBar.Value, (lt, d)  => d/100d);

      var messagesAndProgress = BeControls.GetEmptyGrid(GridOrientation.VERTICAL)
        .AddElement(progressBar, BeSizingType.Fit)
        .AddElement(messagesList, BeSizingType.Fill);

      // This places the messages and progress bar beside the details panel, with 0.75 as the split
      // ratio.
      var left = messagesAndProgress.GetSplitControl(detailsPanel, 0.75f);

      var forDisplay = BeControls.GetGrid(GridOrientation.HORIZONTAL);
      var showSnapshotButton = BeControls.GetButton("Show snapshot", lifetime, () =>
      {
        model.ActivateDespiteWarnings.Value = true;
      });
      // The button is enabled only when processing finished without errors and there are warnings.
      // Clicking it sets ActivateDespiteWarnings.
      model.FinishedNoErrors.And(model.HasWarnings).BindToRd(lifetime, showSnapshotButton.Enabled);
      forDisplay.AddElement(showSnapshotButton, BeSizingType.Fit);

      var warningLabel = "Due to the data collection problems, the data in the snapshot may be unreliable.".ToModelRichText().GetBeRichText();
      warningLabel.Icon.Value = iconHost.Transform(ourWarningIcon);
      // The warning label is collapsed, not just hidden, when there are no warnings.
      model.HasWarnings.BindToRd(lifetime, warningLabel.Visible,
        (lt, v) => v ? ControlVisibility.Visible : ControlVisibility.Collapsed);
      forDisplay.AddElement(warningLabel, BeSizingType.Fit);

      var marginInsideSnapshotButton = BeMargins.Create(marginSize, marginSize, marginSize, marginSize);
      
      Data = new BeProcessing(forDisplay.WithMargin(marginInsideSnapshotButton), left);
    }

    /// <summary>
    /// IsTimestampDynamic decides which timestamp a row shows: DynamicTimestamp for the counter
    /// row, StaticTimestamp for message rows.
    /// </summary>
    private class MessageItem
    {
      public bool IsTimestampDynamic = false;
      public string StaticTimestamp;
      public Property<string> DynamicTimestamp;
      [CanBeNull] public IconModel Icon = null;
      public string Message;
    }

    /// <summary>
    /// The "c" format yields hh:mm:ss (with days when needed), plus two spaces as padding. For
    /// example, 75 gives "00:01:15  " and 3725 gives "01:02:05  ".
    /// </summary>
    private string FormatSecondsToTime(int seconds)
    {
      return TimeSpan.FromSeconds(seconds).ToString("c") + "  ";
    }
  }
}
