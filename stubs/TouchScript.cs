// Stand-in for the TouchScript touch library, not the real thing: no touches arrive; it only keeps the list of active touches.
using System.Collections.Generic;

namespace TouchScript {
    public class TouchPoint { }

    public class TouchManager {
        public static TouchManager Instance { get; } = new TouchManager();
        public List<TouchPoint> ActiveTouches { get; } = new List<TouchPoint>();
    }
}
