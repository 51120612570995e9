/*
 * Callback signature, BloodBurtAnimationComplete, receiving the BloodSquib the notification
 * concerns.
 */
namespace Source.Game.VisualEffects
{
	public delegate void BloodBurtAnimationComplete(BloodSquib squib);
}
