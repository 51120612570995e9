// Stand-in for the CarbonInput plugin's gamepad API (global namespace): GamePad, GamePadState, CAxis,
// CButton, PlayerIndex. No pad is connected and every axis is neutral, unless the host connects a pad and
// sets its buttons and axes (SetConnected, SetButton, SetAxis), as a player's pad would. Pressed/Released
// report a change during the frame that first sees it: the host's change between frames, the next frame.
using System.Collections.Generic;
using UnityEngine;

public enum PlayerIndex
{
    One,
    Two,
    Three,
    Four,
    Any
}

public enum CButton
{
    A,
    B,
    X,
    Y,
    Back,
    Start,
    LB,
    RB,
    LS,
    RS
}

public enum CAxis
{
    LX,
    LY,
    RX,
    RY,
    LT,
    RT
}

public sealed class GamePadState
{
    // How far an axis must be pushed to count as held.
    private const float AxisHeldThreshold = 0.5f;

    internal bool Connected;
    private readonly Dictionary<CButton, bool> _buttons = new Dictionary<CButton, bool>();
    private readonly Dictionary<CButton, int> _buttonChangedFrame = new Dictionary<CButton, int>();
    private readonly Dictionary<CAxis, float> _axes = new Dictionary<CAxis, float>();
    private readonly Dictionary<CAxis, int> _axisReleasedFrame = new Dictionary<CAxis, int>();

    internal bool Button(CButton button)
    {
        return _buttons.TryGetValue(button, out bool down) && down;
    }

    internal float Axis(CAxis axis)
    {
        return _axes.TryGetValue(axis, out float value) ? value : 0f;
    }

    internal void SetButton(CButton button, bool down)
    {
        if (Button(button) != down)
        {
            _buttons[button] = down;
            _buttonChangedFrame[button] = Time.frameCount + 1;
        }
    }

    internal void SetAxis(CAxis axis, float value)
    {
        bool wasHeld = Mathf.Abs(Axis(axis)) >= AxisHeldThreshold;
        _axes[axis] = value;
        if (wasHeld && Mathf.Abs(value) < AxisHeldThreshold)
        {
            _axisReleasedFrame[axis] = Time.frameCount + 1;
        }
    }

    // The button went down during this frame.
    public bool Pressed(CButton button)
    {
        return Button(button) && _buttonChangedFrame.TryGetValue(button, out int frame) && frame == Time.frameCount;
    }

    // The axis was let go (back under the held threshold) during this frame.
    public bool Released(CAxis axis)
    {
        return _axisReleasedFrame.TryGetValue(axis, out int frame) && frame == Time.frameCount;
    }
}

public static class GamePad
{
    private static readonly GamePadState[] _pads =
    {
        new GamePadState(), new GamePadState(), new GamePadState(), new GamePadState()
    };

    private static readonly GamePadState _none = new GamePadState();

    // PlayerIndex.Any stands for the first connected pad.
    private static GamePadState Pad(PlayerIndex index)
    {
        if (index != PlayerIndex.Any)
        {
            return _pads[(int)index];
        }
        foreach (GamePadState pad in _pads)
        {
            if (pad.Connected)
            {
                return pad;
            }
        }
        return _none;
    }

    public static bool AnyConnected()
    {
        foreach (GamePadState pad in _pads)
        {
            if (pad.Connected)
            {
                return true;
            }
        }
        return false;
    }

    public static GamePadState GetState(PlayerIndex id)
    {
        return Pad(id);
    }

    public static float GetAxis(CAxis axis, PlayerIndex id)
    {
        GamePadState pad = Pad(id);
        return pad.Connected ? pad.Axis(axis) : 0f;
    }

    public static bool GetButton(CButton button, PlayerIndex id)
    {
        GamePadState pad = Pad(id);
        return pad.Connected && pad.Button(button);
    }

    public static Vector2 GetRightStick(PlayerIndex id)
    {
        return new Vector2(GetAxis(CAxis.RX, id), GetAxis(CAxis.RY, id));
    }

    // The host's part: connect or disconnect the pad of one player.
    public static void SetConnected(PlayerIndex id, bool connected)
    {
        _pads[(int)id].Connected = connected;
    }

    // The host's part: press or release a button on one player's pad.
    public static void SetButton(PlayerIndex id, CButton button, bool down)
    {
        _pads[(int)id].SetButton(button, down);
    }

    // The host's part: move an axis of one player's pad (sticks -1..1, triggers 0..1).
    public static void SetAxis(PlayerIndex id, CAxis axis, float value)
    {
        _pads[(int)id].SetAxis(axis, value);
    }
}
