/*
 * These tests run EyeXSourceContext against an engine file whose lines set engine properties and
 * schedule timed samples such as "gaze ms x y". The test class passes itself to each context or
 * recorder it builds, as dispatcher, display area and DIU converter. Start writes that file,
 * builds a context and calls Init. Tests wait on counted events through Until, and use fixed
 * sleeps only to show that nothing more arrives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using EyeXFramework;

using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
using Tobii.GazeViewer.Common.Selection;
using Tobii.GazeViewer.Common.Time;
using Tobii.Interaction.Framework;

using Xunit;

namespace Tests
{
    /// <summary>
    /// Each job of EyeXSourceContext on the engine stand-in, with the real Xvfb screen. Samples
    /// start at 500 ms, after Init and the test's subscriptions.
    /// </summary>
    public class EyeXSourceContextTests : IDispatcherWrapper, IDisplayAreaProvider, IDiuConverter
    {
        private static readonly Rectangle Screen0 = Screen.PrimaryScreen.Bounds;

        /// <summary>
        /// Giving the engine the primary screen's exact bounds lets the context match the tracked
        /// screen, so projected points are fractions of that screen.
        /// </summary>
        private static readonly string ScreenBounds = string.Format("eyeTracking.screenBounds={0},{1},{2},{3}", Screen0.X, Screen0.Y, Screen0.Width, Screen0.Height);

        void IDispatcherWrapper.Invoke(Action action)
        {
            // Actions run at once on the calling thread, so events reach the test's lists with no
            // dispatcher queue.
            action();
        }

        // For the recorders alone: a display area at 100,50, one DIU a pixel.
        double IDisplayAreaProvider.PixelWidth
        {
            get { return 1000; }
        }

        double IDisplayAreaProvider.PixelHeight
        {
            get { return 1000; }
        }

        System.Windows.Point IDisplayAreaProvider.GetLocalCoordinatesPixelPoint(System.Windows.Point screenPixelPoint)
        {
            // A screen pixel at 300,250 becomes local 200,200, and the recorder tests check for
            // that value.
            return new System.Windows.Point(screenPixelPoint.X - 100, screenPixelPoint.Y - 50);
        }

        double IDiuConverter.ConvertPixelToDiu(double pixels)
        {
            // Because of this identity, a DIU value equals the local pixel value.
            return pixels;
        }

        private EyeXSourceContext Start(params string[] lines)
        {
            EngineFile.Use(lines);
            var context = new EyeXSourceContext(this);
            context.Init();
            return context;
        }

        private static void Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The assert fails the test after 5 s instead of letting it hang, and it checks
                // every 10 ms.
                Assert.True(clock.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(10);
            }
        }

        private static List<CoordinateData> Listen(EyeXSourceContext context)
        {
            var coordinates = new List<CoordinateData>();
            context.CoordinateProvider.CoordinateChanged += (sender, e) => coordinates.Add(e.CoordinateData);
            return coordinates;
        }

        private static double ToPixelX(Fixation fixation)
        {
            // This maps a fixation's X on the 320-wide display plane back to screen pixels. For
            // example, 25 on a 1280 px screen at X 0 gives 25 * 1280 / 320 = 100, and rounding
            // removes floating point noise.
            return Math.Round((fixation.Position.X * Screen0.Width / 320) + Screen0.X);
        }

        [Fact]
        public void TheEngineIsAvailableWhenItsFileExists()
        {
            EngineFile.Use("global.eyeTrackingEnabled=True");
            Assert.True(EyeXSourceContext.IsEyeXAvailable);

            // A new path with no lines names a file that does not exist.
            EngineFile.Use();
            Assert.False(EyeXSourceContext.IsEyeXAvailable);
        }

        [Fact]
        public void TheTrackedScreenIsTheOneWithTheEnginesBounds()
        {
            var reported = new List<string>();
            EngineFile.Use(ScreenBounds, "gaze 500 1 1");
            using (var context = new EyeXSourceContext(this))
            {
                context.TrackedScreenChanged += (sender, e) => reported.Add(e.TrackedScreenDeviceName);
                context.Init();
                // The test waits for exactly one report, and the name must be the primary
                // screen's.
                Until(() => reported.Count == 1);
                Assert.Equal(Screen.PrimaryScreen.DeviceName, reported[0]);
                Assert.Equal(reported[0], context.TrackedScreenDeviceName);
            }

            // Bounds of 1,2,3,4 match no screen, so no name is reported, and the 300 ms sleep
            // allows time for one to appear.
            using (var context = this.Start("eyeTracking.screenBounds=1,2,3,4"))
            {
                Thread.Sleep(300);
                Assert.Null(context.TrackedScreenDeviceName);
            }
        }

        [Fact]
        public void LiveCoordinatesArriveWhileSomebodyListens()
        {
            using (var context = this.Start(ScreenBounds, "gaze 500 320 240", "gaze 520 160 120", "gaze 900 10 10"))
            {
                var coordinates = new List<CoordinateData>();
                EventHandler<CoordinateChangedEventArgs> handler = (sender, e) => coordinates.Add(e.CoordinateData);
                context.CoordinateProvider.CoordinateChanged += handler;
                Until(() => coordinates.Count == 2);
                // The handler is removed after the second sample at 520 ms. The 600 ms sleep
                // passes the 900 ms sample, so a third coordinate would show that it still
                // arrived.
                context.CoordinateProvider.CoordinateChanged -= handler;
                Thread.Sleep(600);

                Assert.Equal(2, coordinates.Count);
                // A sample at x 320 projects to its fraction across the screen, for example 0.25
                // on a 1280 px screen at X 0.
                Assert.Equal((320.0 - Screen0.X) / Screen0.Width, coordinates[0].ProjectedPoint.X);
                Assert.Equal((120.0 - Screen0.Y) / Screen0.Height, coordinates[1].ProjectedPoint.Y);
                // Samples at 320 and 160 give a DIU X ratio of 2 to six places.
                Assert.Equal(2.0, coordinates[0].DiuPoint.X / coordinates[1].DiuPoint.X, 6);
                Assert.True(coordinates.All(coordinate => coordinate.IsValid));
            }
        }

        [Fact]
        public void GazeIsRecordedInOrderBetweenBeginAndEnd()
        {
            using (var context = this.Start(ScreenBounds, "gaze 500 320 240", "gaze 520 160 120", "gaze 900 10 10"))
            {
                // Recording starts before listening, so both early samples are recorded.
                // EndRecording comes after the second sample, and the wait for the third shows
                // that it was not recorded.
                context.GazeRecorder.BeginRecording();
                var coordinates = Listen(context);
                Until(() => coordinates.Count == 2);
                context.GazeRecorder.EndRecording();
                Until(() => coordinates.Count == 3);

                var recorded = context.GazeRecorder.ObtainData().ToList();
                // Multiplying the projected X by the screen width and adding its origin turns it
                // back into screen pixels.
                Assert.Equal(new[] { 320.0, 160.0 }, recorded.Select(data => (data.ProjectedPoint.X * Screen0.Width) + Screen0.X));
                context.GazeRecorder.Reset();
                Assert.Empty(context.GazeRecorder.ObtainData());
            }
        }

        [Fact]
        public void RecordedDiuPointsAreLocalToTheDisplayArea()
        {
            // The stream has no-op start and stop actions and is fed directly through OnNext, so
            // no engine is involved.
            var stream = new EyeXStream<GazePointEventArgs>(() => { }, () => { });
            var recorder = new EyeXGazeRecorder(stream, TimeProvider.Instance, this, this);
            recorder.BeginRecording();
            stream.OnNext(new GazePointEventArgs(300, 250, 0));
            var diu = recorder.ObtainData().Single().DiuPoint;
            Assert.Equal(new[] { 200.0, 200.0 }, new[] { diu.X, diu.Y });

            // The fixation recorder's sample conversion must give the same local DIU point as the
            // gaze recorder.
            diu = new FixationRecorder(this).ConvertData(300, 250);
            Assert.Equal(new[] { 200.0, 200.0 }, new[] { diu.X, diu.Y });
        }

        [Fact]
        public void TwoClustersOfGazeGiveTwoFixations()
        {
            // Two samples at x 100 are followed by two at x 500, and these should form two
            // fixations whose times do not overlap.
            using (var context = this.Start(ScreenBounds, "eyeTracking.displaySize=320,240", "gaze 500 100 100", "gaze 520 100 100", "gaze 540 500 100", "gaze 560 500 100"))
            {
                context.FixationRecorder.BeginRecording();
                var coordinates = Listen(context);
                Until(() => coordinates.Count == 4);
                context.FixationRecorder.EndRecording();

                var fixations = context.FixationRecorder.ObtainData().ToList();
                Assert.Equal(new[] { 100.0, 500.0 }, fixations.Select(ToPixelX));
                Assert.True(fixations[1].StartTime > fixations[0].StartTime + fixations[0].Duration);
            }
        }

        [Fact]
        public void AbsenceEndsAFixationAndEyeDistancesSlowAMove()
        {
            // 400 px on xvfb-run's 1280 px wide screen, 320 mm wide here, is 100 mm: in 100 ms that
            // is fast at the default viewing distance, slow at the 100 m that the eye line gives.
            using (var context = this.Start(
                ScreenBounds, "eyeTracking.displaySize=320,240", "gaze 500 100 100", "gaze 520 100 100", "user.presence=NotPresent",
                "gaze 540 100 100", "gaze 560 100 100", "user.presence=Present", "gaze 660 500 100", "eye 660 1 100000 0 0", "gaze 680 500 100"))
            {
                context.FixationRecorder.BeginRecording();
                var coordinates = Listen(context);
                // Only gaze lines produce coordinates, so six of them means every sample has been
                // delivered.
                Until(() => coordinates.Count == 6);
                context.FixationRecorder.EndRecording();

                // Absence ends the fixation from the first two samples at 100. The 540 and 560 ms
                // samples at 100 and the 660 and 680 ms samples at 500 then form one fixation,
                // since the move is slow at 100 m, and (100+100+500+500)/4 = 300.
                Assert.Equal(new[] { 100.0, 300.0 }, context.FixationRecorder.ObtainData().Select(ToPixelX));
            }
        }

        [Fact]
        public void TheUserNameIsTheEnginesProfileName()
        {
            var names = new List<string>();
            using (var context = this.Start("user.profileName=Ann", "gaze 500 1 1", "user.profileName=Bob", "gaze 520 1 1"))
            {
                context.UserNameProvider.CurrentUserNameChanged += (sender, e) => names.Add(e.UserName);
                // Each profile name line takes effect before the following sample, so the two
                // names arrive in file order.
                Until(() => names.Count == 2);
                Assert.Equal(new[] { "Ann", "Bob" }, names);
                Assert.Equal("Bob", context.UserNameProvider.CurrentUserName);
            }

            using (var context = this.Start("gaze 10 1 1"))
            {
                // With no profile name in the file, the current name is an empty string, not null.
                Assert.Equal(string.Empty, context.UserNameProvider.CurrentUserName);
            }
        }

        [Fact]
        public void TheTrackingStateFollowsTheDeviceStatus()
        {
            var statuses = new List<EyeTrackingDeviceStatus>();
            using (var context = this.Start("eyeTracking.deviceStatus=Tracking", "gaze 500 1 1", "eyeTracking.deviceStatus=TrackingPaused", "gaze 520 1 1"))
            {
                context.EyeTrackingDeviceStatusChanged += (sender, e) => statuses.Add(e.Value);
                // The device status lines produce change events in file order, and TrackingState
                // keeps the last one.
                Until(() => statuses.Count == 2);
                Assert.Equal(new[] { EyeTrackingDeviceStatus.Tracking, EyeTrackingDeviceStatus.TrackingPaused }, statuses.ToArray());
                Assert.Equal(EyeTrackingDeviceStatus.TrackingPaused, context.TrackingState);
            }
        }

        [Fact]
        public void NothingArrivesAfterDispose()
        {
            var context = this.Start(ScreenBounds, "gaze 500 1 1", "gaze 700 1 1");
            var coordinates = Listen(context);
            Until(() => coordinates.Count == 1);
            context.Dispose();
            // Dispose comes after the 500 ms sample, and the 500 ms sleep passes the 700 ms
            // sample, which must not arrive.
            Thread.Sleep(500);

            Assert.Single(coordinates);
        }

        /// <summary>
        /// The fixation recorder on the test's display area, its sample conversion in reach.
        /// </summary>
        private class FixationRecorder : EyeXFixationRecorder
        {
            /// <summary>
            /// The base gets a fresh EyeXHost and a 320 by 240 display plane, the same size the
            /// fixation tests set through displaySize.
            /// </summary>
            public FixationRecorder(EyeXSourceContextTests area)
                : base(null, null, TimeProvider.Instance, area, area, new EyeXHost(), new DisplayPlaneProvider(320, 240))
            {
            }

            public DiuPoint ConvertData(double x, double y)
            {
                // This exposes the base conversion of one gaze sample to the test and keeps only
                // its DIU point.
                return this.ConvertData(new GazePointEventArgs(x, y, 0)).DiuPoint;
            }
        }
    }
}
