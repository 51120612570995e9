/*
 * Bit flags: MessageBox is 2 and Chat is 16, so MessageBox | Chat equals 18.
 */
using System;

namespace Source.Game.Signals
{
    [Flags]
    public enum InGameMenuSignalType
    {
        None = 0
        , MessageBox = 1 << 1
        , DebugService = 1 << 2
        , NavigationBar = 1 << 3
        , Chat = 1 << 4
    }
}
