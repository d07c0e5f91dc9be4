/*
 * Defines the contract for movable, rotatable surface controls: selection handles, mouse events
 * that other controls can follow through LocationMove, LocationDown and LocationUp, a Delete
 * event, and bounds.
 */
using System;
using System.Drawing;

namespace AllCanPaint
{
    public interface RotateControl
    {
        bool IsRotate { get; set; }
        bool IsCtrlKey { get; set; }
        void ShowHandles();
        void HideHandles();
        void MoveHandles();
        void Create();
        event Action<object, int, int> MouseMoved;
        event Action<object> MouseDowned;
        event Action<object> MouseUped;
        void LocationMove(int xOffset, int yOffset);
        void LocationDown();
        void LocationUp();
        event Action<object> Delete;
        void DeleteHandles();
        int Left { get; set; }
        int Top { get; set; }
        int Width { get; set; }
        int Height { get; set; }
        Rectangle Bounds { get; }
    }
}
