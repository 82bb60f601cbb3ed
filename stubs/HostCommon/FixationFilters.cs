// Replacement for the host application's gaze data and fixation filter: a real velocity-threshold
// filter. Not the host's own library.
namespace Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters
{
    using System.Windows;

    /// <summary>
    /// One recorded gaze sample: DIU point, point on the plane in mm, normalized point, eye
    /// distance in mm (0 when unknown), timestamp in microseconds and validity.
    /// </summary>
    public class GazeData
    {
        public GazeData(DiuPoint diuPoint, Point planePoint, Point normalizedPoint, double distance, long timestamp, bool isValid)
        {
            this.DiuPoint = diuPoint;
            this.PlanePoint = planePoint;
            this.NormalizedPoint = normalizedPoint;
            this.Distance = distance;
            this.Timestamp = timestamp;
            this.IsValid = isValid;
        }

        public DiuPoint DiuPoint { get; private set; }

        public Point PlanePoint { get; private set; }

        public Point NormalizedPoint { get; private set; }

        public double Distance { get; set; }

        public long Timestamp { get; private set; }

        public bool IsValid { get; private set; }
    }

    /// <summary>
    /// A fixation: mean position on the plane in mm, start time and duration in microseconds.
    /// </summary>
    public class Fixation
    {
        public Fixation(Point position, long startTime, long duration)
        {
            this.Position = position;
            this.StartTime = startTime;
            this.Duration = duration;
        }

        public Point Position { get; private set; }

        public long StartTime { get; private set; }

        public long Duration { get; private set; }
    }
}

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    using Tobii.GazeViewer.Common.DisplayAreaHandling;
    using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;

    public static class FixationFilterProvider
    {
        public static VelocityThresholdFixationFilter GetFixationFilter(IDisplayPlaneProvider displayPlaneProvider)
        {
            return new VelocityThresholdFixationFilter(displayPlaneProvider);
        }
    }

    /// <summary>
    /// Consecutive valid samples whose angular speed stays under the threshold form one fixation;
    /// an invalid sample or a faster move ends it.
    /// </summary>
    public class VelocityThresholdFixationFilter
    {
        private const double ThresholdDegreesPerSecond = 30;

        private const double DefaultDistanceMillimeters = 650;

        private readonly IDisplayPlaneProvider _displayPlaneProvider;

        public VelocityThresholdFixationFilter(IDisplayPlaneProvider displayPlaneProvider)
        {
            this._displayPlaneProvider = displayPlaneProvider;
        }

        public IEnumerable<Fixation> GetFixationList(IEnumerable<GazeData> samples)
        {
            var fixations = new List<Fixation>();
            var group = new List<GazeData>();
            foreach (var sample in samples)
            {
                if (!sample.IsValid || (group.Count > 0 && this.GetAngularSpeed(group.Last(), sample) >= ThresholdDegreesPerSecond))
                {
                    this.AddFixation(fixations, group);
                    group = new List<GazeData>();
                }

                if (sample.IsValid)
                {
                    group.Add(sample);
                }
            }

            this.AddFixation(fixations, group);
            return fixations;
        }

        private void AddFixation(List<Fixation> fixations, List<GazeData> group)
        {
            // A lone sample is no fixation.
            if (group.Count > 1)
            {
                var plane = this._displayPlaneProvider.MillimeterSize;
                var position = new Point(group.Average(sample => sample.NormalizedPoint.X) * plane.Width, group.Average(sample => sample.NormalizedPoint.Y) * plane.Height);
                fixations.Add(new Fixation(position, group[0].Timestamp, group.Last().Timestamp - group[0].Timestamp));
            }
        }

        private double GetAngularSpeed(GazeData from, GazeData to)
        {
            var plane = this._displayPlaneProvider.MillimeterSize;
            var millimeters = Math.Sqrt(
                Math.Pow((to.NormalizedPoint.X - from.NormalizedPoint.X) * plane.Width, 2) +
                Math.Pow((to.NormalizedPoint.Y - from.NormalizedPoint.Y) * plane.Height, 2));
            var distance = to.Distance > 0 ? to.Distance : DefaultDistanceMillimeters;
            var degrees = 2 * Math.Atan(millimeters / 2 / distance) * 180 / Math.PI;
            return degrees / ((to.Timestamp - from.Timestamp) / 1e6);
        }
    }
}
