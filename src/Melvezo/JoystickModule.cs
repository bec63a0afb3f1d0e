using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// Maps a controller's raw keys and axes onto the game's joystick buttons and axes. A button
    /// is down while one of its keys is held or one of its axes is past the threshold; ButtonDowned
    /// and ButtonUpped go out with the button as filter, AxisChanged with the axis.
    /// </summary>
    public class JoystickModule : Module
    {
        public class ButtonDowned : MessageBase
        {
            public JoystickButton Button;
        }

        public class ButtonUpped : MessageBase
        {
            public JoystickButton Button;
        }

        public class AxisChanged : MessageBase
        {
            public JoystickAxis Axis;
            public float Value;
        }

        private class AxisBind
        {
            public JoystickAxisRaw Raw;
            public JoystickAxis Axis;
            public JoystickButton Positive;
            public JoystickButton Negative;
            public float Threshold;
        }

        private readonly List<KeyValuePair<KeyCode, JoystickButton>> buttons = new List<KeyValuePair<KeyCode, JoystickButton>>();
        private readonly List<AxisBind> axes = new List<AxisBind>();
        private readonly HashSet<JoystickButton> pressed = new HashSet<JoystickButton>();
        private readonly HashSet<JoystickButton> down = new HashSet<JoystickButton>();
        private readonly Dictionary<JoystickAxis, float> values = new Dictionary<JoystickAxis, float>();

        public void RegisterButton(KeyCode source, JoystickButton button)
        {
            buttons.Add(new KeyValuePair<KeyCode, JoystickButton>(source, button));
        }

        /// <summary>
        /// Past threshold the raw axis presses positive, below minus threshold negative; inside it
        /// the axis reads 0.
        /// </summary>
        public void RegisterAxis(JoystickAxisRaw raw, JoystickAxis axis, JoystickButton positive, JoystickButton negative, float threshold)
        {
            axes.Add(new AxisBind { Raw = raw, Axis = axis, Positive = positive, Negative = negative, Threshold = threshold });
        }

        public override void Update()
        {
            down.Clear();
            foreach (var pair in buttons)
            {
                if (pair.Key != KeyCode.None && Input.GetKey(pair.Key))
                    down.Add(pair.Value);
            }
            foreach (var bind in axes)
            {
                float value = bind.Raw == JoystickAxisRaw.None ? 0f : Input.GetAxisRaw(bind.Raw.ToString());
                if (value > bind.Threshold)
                    down.Add(bind.Positive);
                else if (value < -bind.Threshold)
                    down.Add(bind.Negative);
                else
                    value = 0f;
                if (bind.Axis != JoystickAxis.None && value != values.GetOrDefault(bind.Axis))
                {
                    values[bind.Axis] = value;
                    new AxisChanged { Axis = bind.Axis, Value = value }.Dispatch(bind.Axis);
                }
            }
            down.Remove(JoystickButton.None);

            foreach (var button in down)
            {
                if (pressed.Add(button))
                    new ButtonDowned { Button = button }.Dispatch(button);
            }
            pressed.RemoveWhere(button =>
            {
                if (down.Contains(button))
                    return false;
                new ButtonUpped { Button = button }.Dispatch(button);
                return true;
            });
        }
    }
}
