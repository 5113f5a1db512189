/*
 * Draws a ring-shaped progress indicator that fills clockwise from the top over a set Duration.
 * Start records the start time and runs a dispatcher timer. Each tick turns elapsed wall-clock
 * time into a fraction in _progress and requests a redraw. Render reads that fraction to draw a
 * thin full track with a thicker arc on top. The timer stops itself once the fraction reaches 1,
 * and Stop resets the fraction to zero.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace GarviNex.Views;

public class LoadingControl : Control
{
    /// <summary>
    /// Fraction of Duration elapsed, clamped between 0 and 1. UpdateProgress writes it and Render
    /// reads it.
    /// </summary>
    private double _progress;
    private DispatcherTimer _timer;
    private DateTime _startTime;

    public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(5);

    // Configurable stroke thickness of the ring
    public double StrokeThickness { get; set; } = 6.0;

    // Brush for the background (unfilled part)
    public IBrush TrackBrush { get; set; } = Brushes.LightGray;

    // Brush for the progress (filled part)
    public IBrush ProgressBrush { get; set; } = Brushes.DodgerBlue;

    public LoadingControl()
    {
        // A 16 ms interval gives roughly 60 redraws per second.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(16) };
        _timer.Tick += (s, e) => UpdateProgress();
        // Lets pointer input pass through to the controls underneath.
        IsHitTestVisible = false;
    }

    public void Start()
    {
        _progress = 0.0;
        _startTime = DateTime.UtcNow;
        _timer.Start();
        InvalidateVisual();
    }

    public void Stop()
    {
        _timer.Stop();
        _progress = 0.0;
        InvalidateVisual();
    }

    private void UpdateProgress()
    {
        var elapsed = DateTime.UtcNow - _startTime;
        // Max(1, ...) avoids dividing by zero when Duration is zero. For example, 2.5 s elapsed of
        // 5 s gives 0.5, and any time past Duration clamps to 1.
        _progress = Math.Min(1.0, elapsed.TotalMilliseconds / Math.Max(1.0, Duration.TotalMilliseconds));
        InvalidateVisual();
        if (_progress >= 1.0)
        {
            _timer.Stop();
        }
    }

    public override void Render(DrawingContext context)
    {
        var bounds = new Rect(Bounds.Size);

        if (bounds.Width <= 0 || bounds.Height <= 0)
            return;

        // Inset bounds by half of stroke thickness so strokes fit inside the control
        double half = StrokeThickness / 2.0;
        double width = Math.Max(0, bounds.Width - 2 * half);
        double height = Math.Max(0, bounds.Height - 2 * half);
        // The centre sits in the middle of the inset area. Unequal width and height make the ring
        // an ellipse rather than a circle.
        double cx = half + width / 2.0;
        double cy = half + height / 2.0;

        double radiusX = width / 2.0;
        double radiusY = height / 2.0;

        // helper to get point on ellipse at angle (degrees)
        Point AngleToPoint(double angleDeg)
        {
            // Screen y grows downward, so -90 degrees is the top and increasing angles move
            // clockwise.
            double rad = angleDeg * Math.PI / 180.0;
            double x = cx + radiusX * Math.Cos(rad);
            double y = cy + radiusY * Math.Sin(rad);
            return new Point(x, y);
        }

        // Draw background track (full circle) using a path arc approach
        var trackPen = new Pen(TrackBrush, StrokeThickness * 0.5, lineCap: PenLineCap.Round);
        // The arc ends one degree short of its start because an arc whose end point equals its
        // start point draws nothing. Closing the figure bridges that one-degree gap.
        var trackFigure = new PathFigure { StartPoint = AngleToPoint(-90), IsClosed = true };
        trackFigure.Segments.Add(new ArcSegment
        {
            Point = AngleToPoint(270 - 1), // near full circle minus epsilon
            Size = new Size(radiusX, radiusY),
            RotationAngle = 0,
            IsLargeArc = true,
            SweepDirection = SweepDirection.Clockwise
        });
        var trackGeometry = new PathGeometry();
        trackGeometry.Figures.Add(trackFigure);
        context.DrawGeometry(null, trackPen, trackGeometry);

        // At exactly 0 or 1 no arc is drawn, so a finished ring shows only the track.
        if (_progress > 0.0 && _progress < 1.0)
        {
            // Draw progress arc
            double startAngle = -90.0; // start at top
            double sweep = 360.0 * _progress; // degrees
            double endAngle = startAngle + sweep;

            var p1 = AngleToPoint(startAngle);
            var p2 = AngleToPoint(endAngle);
            // Sweeps of 180 degrees or more need the large-arc flag. At progress 0.5 the sweep is
            // exactly 180.
            bool largeArc = sweep >= 180.0;

            var figure = new PathFigure { StartPoint = p1, IsClosed = false };
            figure.Segments.Add(new ArcSegment
            {
                Point = p2,
                Size = new Size(radiusX, radiusY),
                RotationAngle = 0,
                IsLargeArc = largeArc,
                SweepDirection = SweepDirection.Clockwise
            });

            var pathGeom = new PathGeometry();
            pathGeom.Figures.Add(figure);

            var progressPen = new Pen(ProgressBrush, StrokeThickness, lineCap: PenLineCap.Round);
            context.DrawGeometry(null, progressPen, pathGeom);
        }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        // Redraws after each layout pass so the ring follows size changes.
        InvalidateVisual();
        return base.ArrangeOverride(finalSize);
    }
}
