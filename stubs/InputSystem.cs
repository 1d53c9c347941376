// Stand-in for the Unity Input System package (UnityEngine.InputSystem): the host builds a
// CallbackContext and calls the scripts' callbacks as a PlayerInput component would.
namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        public struct CallbackContext
        {
            readonly Vector2 value;

            /// <summary>Host side: a callback in that phase carrying that value.</summary>
            public CallbackContext(InputActionPhase phase, Vector2 value = default)
            {
                this.phase = phase;
                this.value = value;
            }

            public InputActionPhase phase { get; }
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => value is TValue v ? v : default;
        }
    }
}
