using System.Collections.Generic;
using JetBrains.Application.Progress;
using JetBrains.ReSharper.Feature.Services.Navigation.Requests;
using JetBrains.ReSharper.Feature.Services.Occurrences;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Search;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
    /// <summary>
    /// A usages request that never searches. Both the synchronous and asynchronous paths return the
    /// results given to the constructor.
    /// </summary>
    internal class PredefinedOccurrencesRequest : SearchDeclaredElementUsagesRequest
    {
        /// <summary>
        /// Constructs a <see cref="SearchDeclaredElementUsagesRequest"/> for a specified element and a set of predefined results.
        /// </summary>
        /// <param name="results">The predefined results.</param><param name="target">The <see cref="T:JetBrains.ReSharper.Psi.IDeclaredElement"/> instance whose usages to look for.</param><param name="domain">The <see cref="T:JetBrains.ReSharper.Psi.Search.ISearchDomain"/> in which
        ///     TheSearchSubject occurrences will be sought. It is a mandatory argument.</param>
        public PredefinedOccurrencesRequest(ICollection<IOccurrence> results, 
                                            IDeclaredElement target, 
                                            ISearchDomain domain)
            : base(target, SearchPattern.FIND_USAGES | SearchPattern.FIND_RELATED_ELEMENTS, domain)
        {
            // The collection is stored as given, so later changes by the caller show up in the
            // results.
            myResults = results;
        }

        /// <summary>
        /// Seeks for occurrences synchronously and returns results as a collection.
        /// </summary>
        /// <returns>
        /// The collection containing all results.
        /// </returns>
        /// <param name="progressIndicator">An <see cref="T:JetBrains.Application.Progress.IProgressIndicator"/> to track search progress. Can be <see langword="null"/>.
        ///             </param>
        public override ICollection<JetBrains.ReSharper.Feature.Services.Occurrences.IOccurrence> Search(IProgressIndicator progressIndicator)
        {
            // progressIndicator is ignored, since there is no work to report.
            return myResults;
        }

        protected override void SearchReferencesAsync(SearchReferencesContext context, IFinder finder, AsyncSearchResult result)
        {
            // All results are added in one batch and completion is signalled at once, so listeners
            // never see partial progress.
            result.Add(myResults);
            result.Callback.Complete();
        }

        private readonly ICollection<IOccurrence> myResults;
    }
}
