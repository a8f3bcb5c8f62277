/*
 * Non-generic contract of UiBaseForMatrix<T>: visibility, input enabling and matrix access without
 * the stack type.
 */
namespace Zenvelin
{
    public interface IUiBaseForMatrix
    {
        Zenvelin.InputSystem.InputMatrix GetInputMatrix(); 
        void SetActiveAndInput(bool active);
        void SetActiveVisually(bool active);
        void SetInputEnabled(bool enabled);
        bool IsActive();
	}
}
