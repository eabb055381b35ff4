/*
 * Declares a user-interface settings key for type diagrams that stores one string, the grouping
 * name.
 */
using JetBrains.Application.Settings;
using JetBrains.Application.UI.Utils;

namespace JetBrains.ReSharper.Features.Diagramming.Types
{
	[SettingsKey(typeof(UserInterfaceSettings), "Type diagram settings")]
	public class TypeDiagramSettings
	{
		[SettingsEntry("", "GroupingId")]
		public string GroupingName;
	}
}
