using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using JetBrains.Annotations;

namespace JetBrains.ReSharper.Features.WinForms.Designer.External.Surface.Services
{
  /// <summary>
  /// Keeps the designer's undo units on an undo and a redo stack. A new unit clears the redo stack.
  /// </summary>
  public class JetUndoEngine : UndoEngine
  {
    [NotNull] private readonly Stack<UndoUnit> myUndoUnits = new Stack<UndoUnit>();
    [NotNull] private readonly Stack<UndoUnit> myRedoUnits = new Stack<UndoUnit>();

    public JetUndoEngine([NotNull] IServiceProvider provider) : base(provider)
    {
    }

    /// <summary>
    /// Off while the designer loads, so loading records no units.
    /// </summary>
    public bool EnableUndoRedo
    {
      get => Enabled;
      set => Enabled = value;
    }

    protected override void AddUndoUnit(UndoUnit unit)
    {
      myUndoUnits.Push(unit);
      myRedoUnits.Clear();
    }

    /// <summary>
    /// Undoes the last unit; undoing a unit again redoes it. False when there is nothing to undo.
    /// </summary>
    public bool TryUndo()
    {
      if (myUndoUnits.Count == 0 || UndoInProgress)
        return false;
      var unit = myUndoUnits.Pop();
      unit.Undo();
      myRedoUnits.Push(unit);
      return true;
    }

    public bool TryRedo()
    {
      if (myRedoUnits.Count == 0 || UndoInProgress)
        return false;
      var unit = myRedoUnits.Pop();
      unit.Undo();
      myUndoUnits.Push(unit);
      return true;
    }
  }
}
