// Stand-in for the IDE platform's feature parts (JetBrains.Application.IFeaturePartsContainer): the container of the
// parts that features such as context navigation look up. Plain marker.
namespace JetBrains.Application
{
  public interface IFeaturePartsContainer
  {
  }
}
