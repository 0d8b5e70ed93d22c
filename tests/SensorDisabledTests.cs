/*
 * Tests how the models report a sensor state set on SenseRecorder before initialization, since the
 * error is captured by Init or Initialize. GetSenseAppError returns the SenseError as an int, and
 * ShowErrorMessage prints text for it.
 */
using System.Threading.Tasks;
using Lumia.Sense;
using SenseTestApplication.Model;
using Xunit;

namespace SenseApp.Tests
{
    public class SensorDisabledTests : PhoneTest
    {
        [Fact]
        public async Task InitializeKeepsTheSenseErrorAndShowErrorMessageExplainsIt()
        {
            SenseRecorder.SetState(Sensor.TrackPointMonitor, SensorState.Disabled);
            var routes = new RouteViewModel();
            await routes.Initialize();

            // The same Disabled state gives different errors per sensor: SenseDisabled for the
            // track-point monitor, MotionDataDisabled for the step counter.
            Assert.Equal((int)SenseError.SenseDisabled, routes.GetSenseAppError());
            Assert.Contains("Motion data has been disabled.", await Printed(routes.ShowErrorMessage));

            SenseRecorder.SetState(Sensor.StepCounter, SensorState.Disabled);
            var steps = StepViewModel.GetInstance();
            await steps.Initialize();

            Assert.Equal((int)SenseError.MotionDataDisabled, steps.GetSenseAppError());
        }

        [Fact]
        public async Task AnUnsupportedSensorIsAnOtherFailure()
        {
            SenseRecorder.SetState(Sensor.PlaceMonitor, SensorState.Unsupported);
            var maps = new MapsModel();
            await maps.Init();

            Assert.Equal((int)SenseError.SensorNotAvailable, maps.GetSenseAppError());
            // Unsupported maps to SensorNotAvailable, for which only the generic failure text is
            // expected.
            Assert.Contains("Other failure, not parsed for the application", await Printed(maps.ShowErrorMessage));
        }
    }
}
