/*
 * Checks how GatewayPaths chooses the data root and reads the marker file, and how Backoff picks a
 * delay from its schedule. Resolve takes its candidates in the order environment, marker,
 * current-user registry, local-machine registry and default, with the base folder last.
 */
using RalroDex.Shared;

namespace RalroDex.Tests;

public class SharedTests
{
    [Fact]
    public void ResolveTakesFirstNonBlankSourceInOrder()
    {
        var baseDir = Path.Combine(Path.GetTempPath(), "bin");

        // Quotes and surrounding spaces are removed, and a relative result is placed under the
        // base folder.
        Assert.Equal(new GatewayPaths.DataRootResolution(Path.Combine(baseDir, "env"), GatewayPaths.SourceEnvironment),
            GatewayPaths.Resolve(" \"env\" ", "marker", "hkcu", "hklm", "/default", baseDir));
        Assert.Equal(new GatewayPaths.DataRootResolution(Path.Combine(baseDir, "marker"), GatewayPaths.SourceMarker),
            GatewayPaths.Resolve("  ", "marker", "hkcu", "hklm", "/default", baseDir));
        Assert.Equal(GatewayPaths.SourceRegistryCurrentUser,
            GatewayPaths.Resolve(null, "", "hkcu", "hklm", "/default", baseDir).Source);
        Assert.Equal(new GatewayPaths.DataRootResolution(Path.Combine(baseDir, "data"), GatewayPaths.SourceRegistryLocalMachine),
            GatewayPaths.Resolve(null, null, null, "data", "/default", baseDir));
        Assert.Equal(new GatewayPaths.DataRootResolution("/default", GatewayPaths.SourceDefault),
            GatewayPaths.Resolve(null, null, null, null, " /default ", baseDir));
        // A blank default falls back to DefaultProgramDataRoot.
        Assert.Equal(GatewayPaths.DefaultProgramDataRoot,
            GatewayPaths.Resolve(null, null, null, null, "", baseDir).Path);
    }

    [Fact]
    public void ResolveExpandsEnvironmentVariablesAndKeepsRootedPaths()
    {
        Environment.SetEnvironmentVariable("RALRODEX_TEST_ROOT", "/srv/ralrodex");
        Environment.SetEnvironmentVariable("RALRODEX_TEST_BLANK", " ");

        Assert.Equal("/srv/ralrodex/data", GatewayPaths.Resolve("%RALRODEX_TEST_ROOT%/data", null, null, null, "/d", "/bin").Path);
        // A variable that expands to blank counts as blank, so the marker is chosen next.
        Assert.Equal(GatewayPaths.SourceMarker, GatewayPaths.Resolve("%RALRODEX_TEST_BLANK%", "/m", null, null, "/d", "/bin").Source);
    }

    [Fact]
    public void MarkerContentIsFirstLineThatIsNotBlankOrComment()
    {
        var file = Path.GetTempFileName();
        try
        {
            // Blank lines and lines starting with # are skipped, the first remaining line is
            // trimmed and unquoted, and later lines are ignored.
            File.WriteAllLines(file, ["", "  # comment", "  \"/data/root\"  ", "/ignored"]);
            Assert.Equal("/data/root", GatewayPaths.TryReadMarkerContent(file));

            File.WriteAllLines(file, ["# only a comment", "   "]);
            Assert.Null(GatewayPaths.TryReadMarkerContent(file));
        }
        finally
        {
            File.Delete(file);
        }

        // Once the file is deleted, a missing marker gives null rather than an exception.
        Assert.Null(GatewayPaths.TryReadMarkerContent(file));
    }

    [Fact]
    public void BackoffClampsToScheduleEnds()
    {
        // Attempts below the schedule's start get its first delay, 5 seconds, and attempts past
        // its end get the last, 15 minutes.
        Assert.Equal(TimeSpan.FromSeconds(5), Backoff.ForAttempt(-3));
        Assert.Equal(TimeSpan.FromMinutes(1), Backoff.ForAttempt(2));
        Assert.Equal(TimeSpan.FromMinutes(15), Backoff.ForAttempt(7));
        // Attempt 9 against a two-entry schedule clamps to its last entry, 2 seconds.
        Assert.Equal(TimeSpan.FromSeconds(2), Backoff.ForAttempt(9, [TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)]));
    }
}
