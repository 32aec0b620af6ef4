/*
 * Abstract base for queued notification payloads; it carries no state itself.
 */
using TerraScape.Configs;
using TerraScape.Gameplay;
using TerraScape.UI;

namespace TerraScape.UI
{
	public abstract class NotificationData
	{
		protected NotificationData()
		{
			
		}
	}
}
