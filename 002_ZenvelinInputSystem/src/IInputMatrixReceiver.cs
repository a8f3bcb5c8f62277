/*
 * Notifications that an element's input was switched on or off.
 */
namespace Zenvelin.InputSystem
{
    public interface IInputMatrixReceiver
	{
		void OnInputEnabled();
		void OnInputDisabled();
	}
}
