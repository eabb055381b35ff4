/*
 * Renders an object as its chosen members in braces, e.g. "{Name: x   Id: 3}", and falls back to
 * the wrapped presentation when the feature is off, the depth limit is reached, a cycle is found
 * or anything throws. AttachToObject must supply the inspected object before the display is
 * computed, or GetValue throws and the fallback is logged and used. Each computation creates one
 * set and one dictionary keyed by SourceId, shared by every recursive GetValue call, to detect
 * cycles and reuse a member already rendered. The joined string is cached on first use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.Util;
using Mono.Debugging.Client;

namespace Mono.Debugging.Backend
{
    public class PinToTopValuePresentation : ValuePresentation, IAttachableValuePresentation
    {
        private static readonly ILogger ourLogger = Logger.GetLogger<PinToTopValuePresentation>();
        private static readonly ValuePresentationPart ourSpacePresentationPart = new ValuePresentationPart("   ", StringPresentationKind.Raw);
        /// <summary>
        /// Filled by the first call of ComputeStringValue and never cleared, so Value and
        /// DisplayValue keep returning that first string.
        /// </summary>
        private string myCachedDisplayValue;
        private ObjectValue myAttachedObjectValue;
        private readonly bool myPinToTopShouldChangePresentation;

        [NotNull]
        private readonly List<string> myPrioritizedMembers;
        
        [NotNull]
        private readonly ValuePresentation myFallbackValue;
        private readonly int myMaxRecursionLevel;

        public override string Value => ComputeStringValue();

        public override string DisplayValue => ComputeStringValue();

        /// <summary>
        /// Joins the text of every presentation part in order, so the string always matches the
        /// parts shown.
        /// </summary>
        private string ComputeStringValue()
        {
            if (myCachedDisplayValue != null)
                return myCachedDisplayValue;

            var s = string.Join("", ComplexDisplayValue.Value.PresentationParts.Select(item => item.Value));
            myCachedDisplayValue = s;
            return s;
        }

        public override StringPresentationKind Kind => StringPresentationKind.PinToTop;
        public override string AdditionalInfo { get; }

        public void AttachToObject(ObjectValue value)
        {
            myAttachedObjectValue = value;
        }

        public PinToTopValuePresentation([NotNull] List<string> prioritizedMembers, [NotNull] ValuePresentation fallbackValue, 
            bool pinToTopShouldChangePresentation, int maxRecursionLevel)
        {
            // A depth limit of zero or less disables the feature, because GetValue would return
            // the fallback at level 0 anyway.
            myPinToTopShouldChangePresentation = pinToTopShouldChangePresentation && maxRecursionLevel > 0;
            myPrioritizedMembers = prioritizedMembers;
            myFallbackValue = fallbackValue;
            myMaxRecursionLevel = maxRecursionLevel;
            // Taken from the fallback, so extra info is the same whether or not members are
            // pinned.
            AdditionalInfo = fallbackValue.AdditionalInfo;
        }

        protected override ComplexDisplayValue ComputeComplexDisplayValue()
        {
            if (!myPinToTopShouldChangePresentation)
                return myFallbackValue.ComplexDisplayValue.Value;
            try
            {
                // A fresh in-progress set and result cache per computation, so nothing carries
                // over between renderings.
                return new ComplexDisplayValue(GetValue(this, 0, myMaxRecursionLevel, new HashSet<long>(), new Dictionary<long, IImmutableList<ValuePresentationPart>>()), false);
            }
            catch(Exception e)
            {
                ourLogger.Error(e);
                return myFallbackValue.ComplexDisplayValue.Value;
            }
        }

        [NotNull]
        private static IImmutableList<ValuePresentationPart> GetValue(ValuePresentation valuePresentation, int currentRecursionLevel, int maxRecursionLevel,
            ISet<long> objectsInProgress, IDictionary<long, IImmutableList<ValuePresentationPart>> evaluatedPresentations)
        {
            // Members that are not pin-to-top presentations show their own ordinary display.
            if (!(valuePresentation is PinToTopValuePresentation pinToTopValuePresentation))
                return valuePresentation.ComplexDisplayValue.Value.PresentationParts;

            // With a limit of 1 the top object lists its members, and any pin-to-top member at
            // level 1 shows only its fallback.
            if (currentRecursionLevel >= maxRecursionLevel)
            {
                return pinToTopValuePresentation.myFallbackValue.ComplexDisplayValue.Value.PresentationParts;
            }

            var objectValue = pinToTopValuePresentation.myAttachedObjectValue;
            if (objectValue == null)
                throw new ArgumentException("Attached object must be initialized");
            long sourceIdOfCurrentChild = objectValue.SourceId;
            // Only positive source ids are tracked, so objects without one are neither cached nor
            // checked for cycles.
            if (sourceIdOfCurrentChild > 0)
            {
                if (evaluatedPresentations.ContainsKey(sourceIdOfCurrentChild))
                    return evaluatedPresentations[sourceIdOfCurrentChild];
                // Add fails when this object is already being rendered further up the chain, i.e.
                // a cycle, so the fallback ends the loop.
                if(!objectsInProgress.Add(sourceIdOfCurrentChild))
                    return pinToTopValuePresentation.myFallbackValue.ComplexDisplayValue.Value.PresentationParts;
            }
            
            // The query is lazy: members are recursed into while PreparePinToTopPresentation
            // enumerates it, which is before the id is taken out of the in-progress set below.
            // Members keep the order of the object's children, not the order of the prioritized
            // list.
            var childrenValues = from child in GetAllChildrenIncludingStatics(objectValue)
                where pinToTopValuePresentation.myPrioritizedMembers.Contains(child.Name)
                select (child.Name, GetValue(child.Presentation, currentRecursionLevel + 1, maxRecursionLevel, objectsInProgress, evaluatedPresentations));
            
            var value = PreparePinToTopPresentation(childrenValues);
            if (sourceIdOfCurrentChild > 0)
            {
                objectsInProgress.Remove(sourceIdOfCurrentChild);
                evaluatedPresentations[sourceIdOfCurrentChild] = value;
            }

            return value;
        }

        private static IEnumerable<ObjectValue> GetAllChildrenIncludingStatics(ObjectValue value)
        {
            var children = value.GetAllChildren().ToList();
            // If the session does not group static members, or there is no parent frame, the
            // children are returned as they are.
            if (!(value.ParentFrame?.DebuggerSession.EvaluationOptions.GroupStaticMembers ?? false))
                return children;

            // Groups flagged as such and named "Static members" are flattened: taken out and their
            // own children appended at the end, so static members can be matched by name.
            var childrenGroups = children.Where(child => (child.Flags & ObjectValueFlags.Group) != 0 && child.Name == "Static members").ToList();
            children.RemoveRange(childrenGroups);
            foreach (var childrenGroup in childrenGroups)
            {
                children.AddRange(childrenGroup.GetAllChildren());
            }

            return children;
        }

        [NotNull]
        private static IImmutableList<ValuePresentationPart> PreparePinToTopPresentation(IEnumerable<(string, IImmutableList<ValuePresentationPart>)> childrenValues)
        {
            var result = new List<ValuePresentationPart>{ValuePresentationPart.OpenBracePart};

            foreach (var (memberName, memberValue) in childrenValues)
            {
                // Count above 1 means a member was already added after the opening brace, so the
                // space separator goes only between members; with no members the result is just
                // the two braces.
                if (result.Count > 1)
                    result.Add(ourSpacePresentationPart);
                result.Add(new ValuePresentationPart(memberName + ": ", StringPresentationKind.Comment));
                result.AddRange(memberValue);
            }

            result.Add(ValuePresentationPart.ClosedBracePart);

            return result.ToImmutableList();
        }
    }
}
