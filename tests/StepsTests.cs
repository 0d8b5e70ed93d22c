using System;
using System.Threading.Tasks;
using SenseTestApplication.Model;
using Xunit;

namespace SenseApp.Tests
{
    public class StepsTests : PhoneTest
    {
        [Fact]
        public async Task TodaysCountIsMeasuredFromYesterdaysLastReading()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            Steps(yesterday.AddHours(10), 1000, 90);
            Steps(yesterday.AddHours(20), 9500, 300);
            Steps(DateTimeOffset.Now, 12000, 420);
            var steps = StepViewModel.GetInstance();

            await steps.Initialize();
            Assert.True(await steps.UpdateCurrentSteps());

            Assert.Equal("2500 steps", steps.TotalWalkingSteps);
            Assert.Equal("00:20:50", steps.TotalWalkingTime);
            Assert.Equal("120 steps", steps.TotalRuningSteps);
            Assert.Equal("00:00:40", steps.TotalRunTime);
        }
    }
}
