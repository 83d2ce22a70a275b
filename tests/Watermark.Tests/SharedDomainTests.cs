/*
 * Tests for the shared watermark model and helpers: canvas JSON round trips, persistence of global
 * settings across reloads, debouncing and deep change notification. A sample canvas with nested
 * controls is shared by the serialization and notification tests. The global-config test points
 * the static Global.AppPath.Root at fresh temp folders.
 */
using Watermark.Shared.Enums;
using Watermark.Shared.Models;

namespace Watermark.Tests
{
    /// <summary>
    /// Putting these tests in the "Global" xUnit collection keeps them from running in parallel
    /// with other tests in that collection that touch the same static state.
    /// </summary>
    [Collection("Global")]
    public class SharedDomainTests
    {
        /// <summary>
        /// Each call makes a new empty folder, so a reload there starts from defaults.
        /// </summary>
        static string TempDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "wm-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Builds a container holding text, logo, line and a nested container. The out parameter
        /// returns that deepest text so tests can change a second-level node.
        /// </summary>
        static WMCanvas SampleCanvas(out WMText nestedText)
        {
            nestedText = new WMText { Exifs = [new WMExif { Prefix = "f/", Value = "FNumber" }] };
            var canvas = new WMCanvas { Name = "模板", CanvasType = CanvasType.Puzzle };
            canvas.Children.Add(new WMContainer
            {
                Path = "a.jpg",
                Controls =
                [
                    new WMText { FontSize = 12 },
                    new WMLogo { Path = "logo.png" },
                    new WMLine { Thickness = 3 },
                    new WMContainer { Controls = [nestedText] }
                ]
            });
            return canvas;
        }

        [Fact]
        public void CanvasRoundTripKeepsTypesAndIds()
        {
            var canvas = SampleCanvas(out _);
            var json = Global.CanvasSerialize(canvas);
            var copy = Global.ReadConfig(json);

            // The exact spacing checks that a "$type" discriminator is written with indented
            // formatting.
            Assert.Contains("\"$type\": \"container\"", json);
            Assert.Equal(canvas.ID, copy.ID);
            Assert.Equal(CanvasType.Split, copy.CanvasType);
            var src = canvas.Children[0].Controls;
            var dst = copy.Children[0].Controls;
            Assert.Equal(src.Select(c => c.GetType()), dst.Select(c => c.GetType()));
            // Order and IDs must match, so controls are recreated in place rather than given new
            // identities.
            Assert.Equal(src.Select(c => c.ID), dst.Select(c => c.ID));
            Assert.Equal("logo.png", ((WMLogo)dst[1]).Path);
            var inner = Assert.IsType<WMText>(Assert.IsType<WMContainer>(dst[3]).Controls.Single());
            Assert.Equal("FNumber", inner.Exifs.Single().Value);

            // explicit nulls in a stored config come back as empty objects
            var old = Global.ReadConfig("{\"Exif\":null,\"FrameProperties\":null,\"Children\":[{\"Controls\":null,\"ContainerProperties\":null,\"Margin\":null}]}");
            Assert.NotNull(old.Exif);
            Assert.NotNull(old.FrameProperties);
            Assert.NotNull(old.Children[0].Controls);
            Assert.NotNull(old.Children[0].ContainerProperties);
            Assert.NotNull(old.Children[0].Margin);
        }

        [Fact]
        public async Task GlobalConfigSurvivesRestart()
        {
            var saved = TempDir();
            Global.AppPath.Root = saved;
            await GlobalConfig.InitConfig();
            // No save call follows, so the test relies on these setters persisting on their own.
            GlobalConfig.AGREE_PRIVATE = true;
            GlobalConfig.DARK_MODE = true;

            Global.AppPath.Root = TempDir();
            await GlobalConfig.InitConfig();
            // A different root has no stored file, so the flag reads as its default, false.
            Assert.False(GlobalConfig.AGREE_PRIVATE);

            Global.AppPath.Root = saved;
            await GlobalConfig.InitConfig();
            Assert.True(GlobalConfig.AGREE_PRIVATE);
            Assert.True(GlobalConfig.DARK_MODE);
        }

        [Fact]
        public async Task DebouncerRunsOnceForABurst()
        {
            int runs = 0;
            // Interlocked keeps the count correct if the callback runs on another thread.
            var debouncer = new Debouncer(() => { Interlocked.Increment(ref runs); return Task.CompletedTask; }, 100);
            // Five calls inside the 100 ms window should collapse into a single run once all tasks
            // finish.
            var calls = Enumerable.Range(0, 5).Select(_ => debouncer.InvokeAsync()).ToArray();
            await Task.WhenAll(calls);
            Assert.Equal(1, runs);
        }

        [Fact]
        public void SubscribeReportsNestedChange()
        {
            var canvas = SampleCanvas(out var nestedText);
            var changed = new List<string>();
            Global.Subscribe(canvas, (s, e) => changed.Add(e.PropertyName));
            nestedText.FontSize = 20;
            nestedText.Exifs[0].Suffix = "s";
            // Both changes come from two levels down, and they must be reported in the order they
            // were made.
            Assert.Equal(["FontSize", "Suffix"], changed);
        }
    }
}
