using System.Collections.Generic;
using DORSANEX.Plugin.Implementation;
using JetBrains.Metadata.Reader.API;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Impl.Reflection2.ExternalAnnotations;

namespace DORSANEX.Plugin.PsiComponents
{
    [PsiSharedComponent]
    public class DorsanexAttributesWatcher : IExternalAnnotationsAttributeWatcher
    {
        /// <summary>
        /// Held in one static array, so the property always returns this same one-element list.
        /// </summary>
        private static readonly IClrTypeName[] ourAttributes =
        {
            CodebaseFilterService.SuppressMessageAttribute
        };

        public IEnumerable<IClrTypeName> AttributeClrNamesToWatch => ourAttributes;
    }
}
