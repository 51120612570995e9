namespace NorviRio.Core
{
	/// <summary>
	/// The local player's input: where they aim, whether they fire, and the input state sent each frame.
	/// </summary>
	public interface IInputDevice
	{
		/// <summary>
		/// The server core sets no input device, so only client code may read one.
		/// </summary>
		bool IsControllerConnected { get; }
		float Angle { get; }
		bool IsFiring { get; }
		PlayerInputState GetInput();
	}
}
