/*
 * Checks that the startup argument is matched whole, without regard to case, and that each
 * StartupTaskState maps onto a StartupState, with an unknown value becoming Unavailable.
 */
using CursorLang.Core.Models;
using CursorLang.Core.Services;
using Windows.ApplicationModel;

namespace CursorLang.Core.Tests;

public sealed class StartupTests
{
    [Fact]
    public void StartupArgumentIsFoundInAnyCase()
    {
        Assert.True(StartupLaunch.HasArgument(["--STARTUP"]));
        // Neither a different argument nor the word without its dashes counts.
        Assert.False(StartupLaunch.HasArgument(["--start", "startup"]));
    }

    [Theory]
    [InlineData(StartupTaskState.Enabled, StartupState.Enabled)]
    [InlineData(StartupTaskState.DisabledByUser, StartupState.DisabledByUser)]
    [InlineData(StartupTaskState.DisabledByPolicy, StartupState.DisabledByPolicy)]
    [InlineData((StartupTaskState)99, StartupState.Unavailable)]
    public void TaskStatesTranslateToStartupStates(StartupTaskState task, StartupState expected)
    {
        Assert.Equal(expected, StartupService.Translate(task));
    }
}
