/*
 * Walks an ETW signature's symbol tree and replaces, in place, each identifier that looks like a
 * hexadecimal number with the identifier "#addr". Recursion goes only into children that are not
 * identifiers, so an identifier's own children are never searched.
 */
using System.Collections.Generic;
using System.Globalization;
using JetBrains.DotTrace.Dal.Timeline.NewMetadata.Parser.Symbols;

namespace DORSANEX.Plugin.Implementation.Util
{
    public static class EtwSignaturePatch
    {
        public static void Apply(EtwSignature etwSignature) => ApplyRecursice(etwSignature);

        public static void ApplyRecursice(Symbol symbol)
        {
            IEnumerable<Symbol> producedSymbols = null;

            // A null symbol or a leaf with no children ends the recursion.
            if (symbol?.Children == null)
                return;
            
            for (int i = 0; i < symbol.Children.Count; i++)
            {
                if (symbol.Children[i] is Identifier)
                {
                    // An identifier qualifies only if its first child is a digit and its string
                    // form parses as a hex ulong. So "7ff0a2" is replaced, while "abc" is kept
                    // even though it is valid hex. More than 16 hex digits overflow ulong and fail
                    // the parse, so such a token is also kept.
                    if (symbol.Children[i].Children?.Count > 0 &&
                        symbol.Children[i].Children[0] is Digit &&
                        ulong.TryParse($"{symbol.Children[i]}", NumberStyles.HexNumber,
                            NumberFormatInfo.CurrentInfo, out _))
                    {
                        symbol.Children[i] = Identifier.Produce(new Symbol[]
                        {
                            new Alpha('#'), new Alpha('a'), new Alpha('d'), new Alpha('d'),
                            new Alpha('r')
                        }, ref producedSymbols);
                    }
                }
                else
                {
                    ApplyRecursice(symbol.Children[i]);
                }
            }
        }
    }
}
