using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(BRADENO.Tests.AvaloniaTestApp))]

namespace BRADENO.Tests;

/// <summary>
/// The Avalonia application of the [AvaloniaFact] tests: the headless platform, drawn with Skia.
/// </summary>
public class AvaloniaTestApp : Application
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<AvaloniaTestApp>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
