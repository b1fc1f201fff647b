// Stand-in for Veldevik.Common.InputSpy, the global mouse/keyboard hook of the editor core (not in this commit):
// called members only; registered listeners receive nothing.
using System;

namespace Veldevik.Common
{
    public static class InputSpy
    {
        public interface IInputSpyListener
        {
        }

        public interface IInputSpyMouseListener
        {
        }

        public interface IInputSpyKeyboardListener
        {
        }

        public class InputSpyMouseEventArgs : EventArgs
        {
            public System.Drawing.Point Location { get; }
        }

        public class InputSpyKeyEventArgs : EventArgs
        {
        }

        public static void RegisterListener(IInputSpyListener listener)
        {
        }

        public static void UnregisterListener(IInputSpyListener listener)
        {
        }
    }
}
