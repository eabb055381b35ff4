// Stand-in for the IDE's code completion
// (JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup.LookupItemCompletor): completes a lookup with an item:
// closes the lookup, then the item writes itself over the prefix (insert) or the whole identifier at the caret
// (replace).
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure;
using JetBrains.ReSharper.Feature.Services.CodeCompletion.Infrastructure.LookupItems;

namespace JetBrains.ReSharper.Feature.Services.CodeCompletion.Lookup
{
  public class LookupItemCompletor
  {
    private readonly LookupBase myLookup;
    private readonly LookupItemAcceptanceContext myContext;
    private readonly Suffix mySuffix;
    private readonly LookupItemInsertType myInsertType;

    public LookupItemCompletor(LookupBase lookup, ILookupItem item, LookupItemAcceptanceContext context, Suffix suffix,
      LookupItemInsertType insertType)
    {
      myLookup = lookup;
      Item = item;
      myContext = context;
      mySuffix = suffix;
      myInsertType = insertType;
    }

    public ILookupItem Item { get; }

    public void CompleteItem()
    {
      myLookup.Close();
      var range = myInsertType == LookupItemInsertType.Replace ? myContext.ReplaceRange : myContext.TextRange;
      Item.Accept(myLookup.TextControl, range, myInsertType, mySuffix, myLookup.Solution, false);
    }
  }
}
