/*
 * Names the lifecycle points at which audio may be triggered.
 */
namespace Source.Core.Audio
{
	public enum AudioTriggerType
	{
		OnAwake,
		OnEnable,
		OnDisable,
		OnDestory
	}
}
