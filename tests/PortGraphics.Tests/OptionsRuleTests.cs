using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

namespace PortGraphics.Tests
{
    // The rules the Graphics page and the UI scale rest on.
    public class OptionsRuleTests : World
    {
        [Fact]
        public void ThePageIsBuiltAfterTwoActiveTicksAndOnceForEachManager()
        {
            StandInGame.ShowOptions();
            var page = UIOptionsManager.Instance.Pages[0];
            // A hidden page starts the count again.
            page.SetActive(false);
            // This tick runs while the page is hidden, so it must not count towards the two active
            // ticks.
            Frames(1);
            page.SetActive(true);
            Frames(1);
            // One active tick after re-showing is not enough, because hiding reset the count.
            Assert.False(Has("PortGraphics.0"));
            Frames(3);
            Assert.Equal(7, Find("Checks").GetComponentsInChildren<UICheckbox>(true).Length);

            StandInGame.CloseOptions();
            Frames(1);
            // Closing and reopening gives the port a new chance to build, and two active frames
            // are again enough.
            StandInGame.ShowOptions();
            Frames(2);
            Assert.True(Has("PortGraphics.4"));
            Assert.DoesNotContain("fail", TakeLog());
        }

        [Fact]
        public void AFailedBuildIsReportedAndUndoneSoTheNextTickTriesAgain()
        {
            StandInGame.ShowOptions();
            var occlusion = Find("Occlusion");
            // Taking Occlusion out of the checkbox grid makes the build find no grid of rows.
            occlusion.transform.parent = null;
            Frames(2);
            Assert.StartsWith("fail PortGraphics.Tick: System.InvalidOperationException: the Graphics page has no grid of checkbox rows", TakeLog());
            Assert.False(Has("PortGraphics.0"));

            // The rows would reach below a higher tooltip line: the page is left as the game made it.
            occlusion.transform.parent = Find("Checks").transform;
            var divider = Find("TooltipDivider").transform;
            divider.localPosition = new Vector3(0f, -60f, 0f);
            Frames(1);
            Assert.StartsWith("fail PortGraphics.Tick: System.InvalidOperationException: the Graphics page with the rows of the port goes below the tooltip line", TakeLog());
            Assert.False(Has("PortGraphics.0"));
            // Gamma and Occlusion keep the game's own positions, which shows that the part-built
            // rows were undone.
            Assert.Equal(140f, Find("Gamma").transform.localPosition.y);
            Assert.Equal(-40f, occlusion.transform.localPosition.y);

            // Once the divider sits low enough, the single next tick builds the page, and
            // sharpness starts at 4.
            divider.localPosition = new Vector3(0f, -200f, 0f);
            Frames(1);
            Assert.Equal("", TakeLog());
            Assert.Equal(4, Get<UIOptionsSlider>("PortGraphics.sharpness").Setting);
        }

        [Fact]
        public void ARefusedSavePutsTheControlsBackAndShowsTheMessageBox()
        {
            StandInGame.ShowOptions();
            Frames(2);
            // A folder in the settings file's place cannot be written.
            Directory.CreateDirectory(Settings);
            StandInGame.Click(Find("PortGraphics.1"));
            StandInGame.Slide(Find("PortGraphics.sharpness"), 7);
            Assert.False(Get<UICheckbox>("PortGraphics.1").isChecked);
            Assert.Equal(4, Get<UIOptionsSlider>("PortGraphics.sharpness").Setting);
            // Each of the two refused changes shows its own message box.
            Assert.Equal(2, Count(Printed.ToString(), "Game: message box Graphics: The graphics setting could not be saved"));
            Assert.Equal("", PortgfxHost.PortHostLog());
        }

        [Fact]
        public void AFixedSizeRootIsNotRaisedToItsMinimumAndAHeightTheGameSetsLaterIsKept()
        {
            var fixedRoot = new GameObject("Fixed").AddComponent<UIRoot>();
            fixedRoot.scalingStyle = UIRoot.Scaling.FixedSize;
            var tallRoot = new GameObject("Tall").AddComponent<UIRoot>();
            foreach (var root in new[] { fixedRoot, tallRoot })
            {
                root.minimumHeight = 1000;
                root.maximumHeight = 1200;
            }
            Frames(1);
            // The fixed-size root ends with both heights at 900 instead of its minimum of 1000,
            // while the other root's maximum drops from 1200 to 1000.
            Assert.Equal(900, fixedRoot.maximumHeight);
            Assert.Equal(900, fixedRoot.minimumHeight);
            Assert.Equal(1000, tallRoot.maximumHeight);

            StandInGame.Root.maximumHeight = 800;
            Frames(2);
            Assert.Equal(800, StandInGame.Root.maximumHeight);
            // In NGUI a root's scale is 2 divided by its active height, so a kept height of 800
            // gives 2/800.
            Assert.Equal(2f / 800f, StandInGame.Root.transform.localScale.x);
        }
    }
}
