/*
 * Immutable pair of the display parts that make up a value's rendered text and a flag telling
 * whether that rendering was ellipsized.
 */
using System.Collections.Immutable;
using JetBrains.Annotations;

namespace Mono.Debugging.Backend
{
    public struct ComplexDisplayValue
    {
        public IImmutableList<ValuePresentationPart> PresentationParts { get; }
        public bool IsEllipsized { get; }

        public ComplexDisplayValue(IImmutableList<ValuePresentationPart> presentationParts, bool isEllipsized)
        {
            PresentationParts = presentationParts;
            IsEllipsized = isEllipsized;
        }
    }
}
