/*
 * Finds or creates a single detector on first use. It fills Hardware from the platform and input
 * flags on the first Mode read or Detect call, then switches the mode each frame from the input
 * seen: touches win over gamepad buttons, which win over any other key. Update does nothing until
 * Detect has run, so mode tracking starts only after Mode, IsMode or Detect is called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.Helpers.Control
{
    /// <summary>
    /// Detects the available input hardware (Detect) and keeps track of the active control mode:
    /// the mode follows the last used input (touch, keyboard/mouse or a gamepad button).
    /// </summary>
    public class ControlDetector : MonoBehaviour
    {
        protected static ControlDetector instance;
        /// <summary>The detector in the loaded scenes; created on first use if there is none.</summary>
        public static ControlDetector Instance
        {
            get
            {
                if (instance == null)
                {
                    // The true argument also finds inactive objects, so a disabled detector
                    // already in a scene is reused instead of a second one being created.
                    instance = FindObjectOfType<ControlDetector>(true);
                    if (instance == null)
                    {
                        var go = new GameObject(nameof(ControlDetector));
                        // The created detector survives scene loads, so the cached instance keeps
                        // pointing to a live object.
                        DontDestroyOnLoad(go);
                        instance = go.AddComponent<ControlDetector>();
                    }
                }
                return instance;
            }
        }

        public List<ControlHardware> Hardware = new List<ControlHardware>();

        [SerializeField] protected ControlMode mode;
        [SerializeField] protected bool detected;

        public ControlMode Mode
        {
            get
            {
                // Detect sets detected, so this getter triggers it only once.
                if (!detected)
                    Detect();
                return mode;
            }
        }

        public bool IsMode(params ControlMode[] modes)
        {
            var current = Mode;
            foreach (var m in modes)
                if (m == current)
                    return true;
            return false;
        }

        /// <summary>Fills Hardware and picks the initial mode (touch on touch devices, else keyboard and mouse).</summary>
        public void Detect()
        {
            detected = true;
            Hardware.Clear();
            // A desktop with a touch screen and a mouse gets all three entries and starts in Touch
            // mode. A phone gets only the touch screen, plus the mouse if mousePresent is true.
            if (Input.touchSupported || Application.isMobilePlatform)
                Hardware.Add(ControlHardware.Mobile_TouchScreen);
            if (!Application.isMobilePlatform)
                Hardware.Add(ControlHardware.Desktop_Keyboard);
            if (Input.mousePresent)
                Hardware.Add(ControlHardware.Desktop_Mouse);

            mode = Hardware.Contains(ControlHardware.Mobile_TouchScreen) ? ControlMode.Touch : ControlMode.KeyboardAndMouse;
        }

        protected void Awake()
        {
            if (instance == null)
                instance = this;
        }

        protected void Update()
        {
            if (!detected)
                return;

            if (Input.touchCount > 0)
            {
                mode = ControlMode.Touch;
                return;
            }

            // Gamepad is added to Hardware only here, on the first joystick button press, because
            // Detect never adds it.
            if (gamepadButtonDown())
            {
                if (!Hardware.Contains(ControlHardware.Gamepad))
                    Hardware.Add(ControlHardware.Gamepad);
                mode = ControlMode.Gamepad;
                return;
            }

            // This is reached only when there are no touches and no joystick button presses, so
            // any other key or mouse button press selects keyboard and mouse. Frames with no input
            // keep the current mode.
            if (Input.anyKeyDown)
                mode = ControlMode.KeyboardAndMouse;
        }

        protected static bool gamepadButtonDown()
        {
            for (var key = KeyCode.JoystickButton0; key <= KeyCode.JoystickButton19; key++)
                if (Input.GetKeyDown(key))
                    return true;
            return false;
        }
    }
}
