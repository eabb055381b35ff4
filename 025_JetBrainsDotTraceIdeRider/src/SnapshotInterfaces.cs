using System;
using System.Collections.Generic;
using JetBrains.Application.DataContext;
using JetBrains.Rider.Model.UIAutomation;

namespace JetBrains.DotTrace.Ide.Rider
{
  /// <summary>A component of a snapshot's container that builds the front end's view of the snapshot.</summary>
  public interface IBeSnapshotBuilder
  {
    BeControl Data { get; }
  }

  /// <summary>A component of a snapshot's container that may change the name of the snapshot's tab.</summary>
  public interface ISnapshotTabName
  {
    /// <summary>Given the tab's name, sets the one it is to show now or later, for as long as the component lives.</summary>
    void AlterTitle(string title, Action<string> setTitle);
  }

  /// <summary>The data rules for the controls inside an enclosing control of the front end, given the selected ids.</summary>
  public delegate IEnumerable<IDataRule> GetDataRules(List<string> controlIds);
}
