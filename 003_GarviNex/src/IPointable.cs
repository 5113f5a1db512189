/*
 * Contract exposing a button name, a settable visibility flag, an Avalonia visual and a point.
 */
using Avalonia;

namespace GarviNex {
    public interface IPointable {
        public string ButtonName { get; }

        public bool Visible { get; set; }

        public Visual Visual { get; }

        public Point GetPoint();
    }
}
