/*
 * Routes requests for data rules from Rider backend controls to providers registered per enclosing
 * control id. RegisterDataRuleProvider ties each provider to a lifetime: the entry is added when
 * the lifetime starts and removed when it terminates. GetDataRules looks up the constant's
 * EnclosingControlId and calls the matching provider with the constant's own ControlId. If there
 * is no match, it returns an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Application.DataContext;
using JetBrains.DotTrace.Ide.Rider.ShellComponents;
using JetBrains.Lifetimes;
using JetBrains.Platform.Layout;
using JetBrains.Rider.Model;
using JetBrains.Rider.Model.UIAutomation;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.DotTrace.Ide.Rider
{
    //We hide any rider logic inside this class
    public abstract class RiderBeControlsDataRuleProvider
    {
        private readonly Dictionary<string, GetDataRules> myEnclosingControlToDataRuleProvider = new Dictionary<string, GetDataRules>();

        /// <summary>
        /// Log entries from this class are written under the category of SnapshotDataRulesProvider,
        /// not under this class.
        /// </summary>
        private static readonly ILogger ourLogger = Logger.GetLogger<SnapshotComponents.Local.Features.SnapshotDataRulesProvider>();

        public IEnumerable<IDataRule> GetDataRules(RdDataConstant constant)
        {
            ourLogger.Trace($"{nameof(GetDataRules)} constant: {constant}");
            // Constants that are not BeControlConstant, that have a null EnclosingControlId, or
            // whose id has no registered provider all fall through to the empty result.
            if (constant is BeControlConstant c &&  c.EnclosingControlId != null &&
                myEnclosingControlToDataRuleProvider.TryGetValue(c.EnclosingControlId, out var provider))
            {
                ourLogger.Trace($"{nameof(GetDataRules)} for id: {c.ControlId}");
                return provider(c.ControlId);
            }
            //Just do nothing
            return Enumerable.Empty<IDataRule>();
        }

        public void RegisterDataRuleProvider(Lifetime lifetime, string enclosingControlId, GetDataRules provider)
        {
            ourLogger.Trace($"{nameof(RegisterDataRuleProvider)}, enclosingId: {enclosingControlId},  provider: {provider}");
            // Dictionary.Add throws on a duplicate key, so only one provider per enclosing id can
            // be live at a time; the id becomes free again once the earlier lifetime ends.
            lifetime.Bracket(
                () => myEnclosingControlToDataRuleProvider.Add(enclosingControlId, provider),
                () => myEnclosingControlToDataRuleProvider.Remove(enclosingControlId)
            );
        }
    }
}
