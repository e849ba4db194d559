using System.Windows;
using Mathematics;

namespace Project
{
    /// <summary>
    /// Tells a tap from a drag: movement counts once the touch leaves a circle around the start
    /// point.
    /// </summary>
    class MouseMove
    {
        bool _isMoving;
        double _x;
        double _y;
        public bool WasMoving { get { return _isMoving; } }

        /// <summary>
        /// Set move flag - maybe
        /// </summary>
        public void Set(Point point, int delta = 10)
        {
            // Once set, the flag stays true until Start is called again; distance must strictly
            // exceed delta.
            if (!_isMoving && Base.Distance(point.X, point.Y, _x, _y) > delta)
                _isMoving = true;
        }

        /// <summary>
        /// Set move flag - true
        /// </summary>
        public void Set()
        {
            // Forces the gesture to count as a drag regardless of distance.
            _isMoving = true;
        }

        /// <summary>
        /// Start measuring movement
        /// </summary>
        public void Start(Point point)
        {
            _x = point.X;
            _y = point.Y;
            _isMoving = false;
        }
    }
}
