/*
 * Checks that the collection relays PropertyChanged through ItemPropertyChanged for every item it
 * currently holds, whether the item came from the constructor's list, from Add, from a move or
 * from an indexer set, and that it stops relaying for items that were replaced or cleared.
 */
using System.Collections.Generic;
using System.ComponentModel;
using JetBrains.ReSharper.Refactorings.UI.CommonUI;
using Xunit;

namespace JetBrains.ReSharper.Refactorings.UI.Tests
{
  public class ElementsObservableCollectionTests
  {
    private sealed class Item : INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged;
      public void Change(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    [Fact]
    public void ItemChangesAreForwardedWhileTheItemIsHeld()
    {
      var given = new Item();
      var added = new Item();
      var replacement = new Item();
      var collection = new ElementsObservableCollection<Item>(new List<Item> {given});
      var changes = new List<string>();
      collection.ItemPropertyChanged += (sender, e) => changes.Add(e.PropertyName);

      collection.Add(added);
      added.Change("Added");
      given.Change("Given");
      // Moving an item must keep its subscription, so 'Moved' still arrives.
      collection.Move(1, 0);
      added.Change("Moved");
      collection[0] = replacement;
      added.Change("Replaced");
      replacement.Change("Replacement");
      collection.Clear();
      replacement.Change("Cleared");

      // 'Replaced' and 'Cleared' are missing because each item had already left the collection
      // when it raised them.
      Assert.Equal(new[] {"Added", "Given", "Moved", "Replacement"}, changes);
    }
  }
}
