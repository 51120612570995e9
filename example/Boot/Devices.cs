using System;
using System.Globalization;
using UnityEngine;

namespace Boot
{
    /// <summary>
    /// The player's other devices, as the OS and CarbonInput report them to the game: fingers on the touch screen and a
    /// gamepad (player one's). Each command runs a frame after it (a press: two), so the game sees each change:
    ///   touch down N X Y      put finger N down at the screen point X Y (pixels from the bottom left; the screen is
    ///                         1920 x 1080)
    ///   touch move N X Y      move finger N to X Y
    ///   touch up N            lift finger N (a tap: down, then up)
    ///   pad connect           connect the pad (pad disconnect: pull it out)
    ///   pad stick SIDE X Y    push the left or right stick to X Y (-1..1 each; 0 0: let go)
    ///   pad trigger SIDE V    pull the left or right trigger to V (0..1)
    ///   pad press BUTTON      press a button for a frame (A, B, X, Y, Back, Start, LB, RB, LS, RS); pad hold BUTTON and
    ///                         pad release BUTTON keep it down and let it go
    /// </summary>
    internal static class Devices
    {
        public static void Run(string line, Action<int> runFrames)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string command = string.Join(" ", words, 0, Math.Min(2, words.Length));
            int finger = 0;
            float x = 0f, y = 0f;
            bool hasFinger = words.Length > 2 && int.TryParse(words[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out finger);
            bool hasPoint = words.Length == 5 && Number(words[3], out x) && Number(words[4], out y);
            bool left = words.Length > 2 && words[2] == "left";
            bool side = left || words.Length > 2 && words[2] == "right";
            CButton button = CButton.A;
            bool hasButton = words.Length == 3 && Enum.TryParse(words[2], true, out button);
            switch (command)
            {
                case "touch down" when hasFinger && hasPoint:
                    Report(Host.TouchDown(finger, new Vector2(x, y)), finger, "is already down");
                    break;
                case "touch move" when hasFinger && hasPoint:
                    Report(Host.TouchMove(finger, new Vector2(x, y)), finger, "is not down");
                    break;
                case "touch up" when hasFinger && words.Length == 3:
                    Report(Host.TouchUp(finger), finger, "is not down");
                    break;
                case "pad connect":
                case "pad disconnect":
                    GamePad.SetConnected(PlayerIndex.One, words[1] == "connect");
                    break;
                case "pad stick" when side && words.Length == 5 && Number(words[3], out x) && Number(words[4], out y):
                    GamePad.SetAxis(PlayerIndex.One, left ? CAxis.LX : CAxis.RX, x);
                    GamePad.SetAxis(PlayerIndex.One, left ? CAxis.LY : CAxis.RY, y);
                    break;
                case "pad trigger" when side && words.Length == 4 && Number(words[3], out x):
                    GamePad.SetAxis(PlayerIndex.One, left ? CAxis.LT : CAxis.RT, x);
                    break;
                case "pad press" when hasButton:
                    GamePad.SetButton(PlayerIndex.One, button, true);
                    runFrames(1);
                    GamePad.SetButton(PlayerIndex.One, button, false);
                    break;
                case "pad hold" when hasButton:
                case "pad release" when hasButton:
                    GamePad.SetButton(PlayerIndex.One, button, words[1] == "hold");
                    break;
                default:
                    Console.Error.WriteLine($"Unknown command: {line}");
                    return;
            }

            runFrames(1);
        }

        private static void Report(bool done, int finger, string state)
        {
            if (!done)
            {
                Console.Error.WriteLine($"Finger {finger} {state}");
            }
        }

        private static bool Number(string word, out float value)
        {
            return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }
    }
}
