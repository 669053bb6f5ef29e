/*
 * Gives each test class its own GUID-named temp folder and points AppPaths there; tests run one at
 * a time because AppPaths is process-wide.
 */
using sTorrent.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace sTorrent.Tests;

/// <summary>Every test class works on its own throw-away data folder.</summary>
public abstract class TestData : IDisposable
{
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "sTorrent-tests-" + Guid.NewGuid().ToString("N"));

    protected TestData()
    {
        AppPaths.Override(Path.Combine(Dir, "data"));
        AppPaths.EnsureCreated();
        JsonFile.TakeFailures();
    }

    public virtual void Dispose()
    {
        // Cleanup that fails with an IOException is ignored; other exceptions still surface.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
