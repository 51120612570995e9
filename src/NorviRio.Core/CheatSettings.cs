/*
 * Holds a player controller reference stored as BotTargetOverride.
 */
using Neon.Core.GameEngine;
using Source.Core.WebServices.Data;

namespace NorviRio.Core
{
	public sealed class CheatSettings
	{
		public GameEntityReference<BasePlayerController> BotTargetOverride;
	}
}
