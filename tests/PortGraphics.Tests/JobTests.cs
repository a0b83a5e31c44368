using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

namespace PortGraphics.Tests
{
    // One test for each job of the add-on.
    public class JobTests : World
    {
        [Fact]
        public void GraphicsPageGetsTheRowsAndTheSharpeningSlider()
        {
            // Only hdr and sharpness are in the file. Rows 0 and 2 still come out ticked, and rows
            // 3 and 4 do not, with no line of their own.
            File.WriteAllText(Settings, "hdr 1\nsharpness 6\n");
            StandInGame.ShowOptions();
            Frames(2);

            string[] labels = { "MetalFX Upscaling", "HDR Output", "16x Anisotropic Filtering",
                "Supersampled Shadows (Restart)", "32-bit Render Targets (Restart)" };
            bool[] saved = { true, true, true, false, false };
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal(labels[i], Get<UILabel>("PortGraphics." + i).text);
                Assert.Equal(saved[i], Get<UICheckbox>("PortGraphics." + i).isChecked);
                // Rows start two steps below the top, 30 apart: row 0 sits at -60 and row 4 at
                // -180.
                Assert.Equal(-30f * (i + 2), Find("PortGraphics." + i).transform.localPosition.y);
            }
            // The grid grew by 140, and the sliders under it moved down as much.
            Assert.Equal(0f, Find("Gamma").transform.localPosition.y);
            Assert.Equal(-70f, Find("Quality").transform.localPosition.y);
            Bounds quality = PageBounds("Quality"), sharpness = PageBounds("PortGraphics.sharpness");
            Assert.Equal(PageBounds("TooltipDivider").min.x, quality.min.x);
            // The sharpening slider keeps from Quality the same horizontal gap that FrameRateMax
            // keeps from Gamma.
            Assert.Equal(quality.max.x + PageBounds("FrameRateMax").min.x - PageBounds("Gamma").max.x, sharpness.min.x);
            Assert.Equal(quality.center.y, sharpness.center.y);
            Assert.Equal("RCAS Sharpening", Get<UILabel>("PortGraphics.sharpness").text);
            var slider = Get<UIOptionsSlider>("PortGraphics.sharpness");
            Assert.Equal(9, slider.Range);
            Assert.Equal(6, slider.Setting);
        }

        [Fact]
        public void TickingARowOrMovingTheSliderSavesAtOnceAndHoverShowsTheTooltip()
        {
            StandInGame.ShowOptions();
            Frames(2);
            StandInGame.Click(Find("PortGraphics.1"));
            StandInGame.Slide(Find("PortGraphics.sharpness"), 7);
            // Both changes reach the host at once, with no frame in between, and the file already
            // holds hdr 1.
            Assert.Equal("set hdr 1\nset sharpness 7\n", PortgfxHost.PortHostLog());
            Assert.Contains("hdr 1", File.ReadAllText(Settings));

            StandInGame.Hover(Find("PortGraphics.sharpness"));
            Assert.Contains("Game: tooltip: Sharpens the final image", Printed.ToString());
        }

        [Fact]
        public void RootsAreLimitedToTheScreenHeightOverThePixelScale()
        {
            Frames(1);
            Assert.Equal(900, StandInGame.Root.maximumHeight);
            // The x scale is 2 divided by the 900 of maximumHeight, about 0.00222.
            Assert.Equal(2f / 900f, StandInGame.Root.transform.localScale.x);
        }

        [Fact]
        public void AButtonPressesTheFirstKeyOfItsCommandModifiersFirstUntilLetGo()
        {
            // Pause is on Space and then P, Select Party on Ctrl+A.
            Pad("X+Y");
            Assert.Equal("key Space down\nkey LeftControl down\nkey A down\n", TakeLog());
            Pad("-");
            // Keys go up in a different order: Space, then A, with Ctrl last, after the key it
            // modifies.
            Assert.Equal("key Space up\nkey A up\nkey LeftControl up\n", TakeLog());
        }

        [Fact]
        public void TheRightStickPansTheCamera()
        {
            // Pushing the right stick 0.8 up, past the pan threshold, holds Up.
            Pad("-", 0f, 0f, 0f, 0.8f);
            Assert.Equal("key Up down\n", TakeLog());
            Pad("-");
            Assert.Equal("key Up up\n", TakeLog());
        }

        [Fact]
        public void TheLeftTriggerOpensARingOfTheAbilityBarAndAUsesTheSlot()
        {
            Pad("LT");
            Assert.Equal("capture on\n", TakeLog());
            // The disc, five slots (Fireball, Heal, Spells, Potion, Rest) and three prompts.
            Assert.Equal(9, Find("PortController.RadialMenu").GetComponentsInChildren<UITexture>(true).Length);
            Pad("-", 1f, 0f);
            Assert.Equal("Heal", MenuName());
            // Pressing A while pointing at Heal uses it, ends the capture and removes the ring.
            Pad("A", 1f, 0f);
            Assert.Contains("Game: Aldric uses Heal", Printed.ToString());
            Assert.Equal("capture off\n", TakeLog());
            Assert.False(Has("PortController.RadialMenu"));
        }

        [Fact]
        public void HoldingViewShowsHelpAndATapPressesTheInventoryKey()
        {
            Pad("View");
            Frames(30);
            Assert.True(Has("PortController.Help"));
            Assert.Contains(Find("PortController.Help").GetComponentsInChildren<UILabel>(true), l => l.text == "Select Party");
            Pad("-");
            Assert.False(Has("PortController.Help"));

            TakeLog();
            Pad("View");
            Pad("-");
            Assert.Equal("key I down\n", TakeLog());
            Frames(1);
            Assert.Equal("key I up\n", TakeLog());
        }

        [Fact]
        public void InAWindowTheDpadStepsTheCursorAndTheBadgeShowsOnTheControl()
        {
            StandInGame.ShowInventory(true);
            Pad("Right", 0f, 0f, 1f, 0f);
            // Slot 1 is nearest: its centre is 1040, 700 from the top left. Neither d-pad right nor
            // the right stick presses a key.
            Assert.Equal("snap on\nwarp 1040 700\n", TakeLog());
            Pad("-");
            Frames(1);
            Assert.True(Has("PortController.Badge"));
            // Moving the mouse away hides the badge within two frames.
            PortgfxHost.PortHostMouse(10, 10);
            Frames(2);
            Assert.False(Has("PortController.Badge"));
        }

        [Fact]
        public void TheIconsAreRenderedByTheLibraryAndAgainForANewGeneration()
        {
            Pad("View");
            Frames(30);
            var help = Find("PortController.Help");
            var icon = (Texture2D)help.GetComponentsInChildren<UITexture>(true)[1].mainTexture;
            // Index 32*64+32 = 2080 is the pixel in row 32, column 32 of a 64-pixel-wide icon, and
            // it must be fully opaque.
            Assert.Equal(255, icon.GetPixels32()[32 * 64 + 32].a);
            // Another controller between two frames brings a new generation: the panel is rebuilt.
            PortgfxHost.PortHostUnplug();
            Pad("View");
            // The old panel was destroyed, so its reference compares equal to null.
            Assert.True(help == null);
            Assert.True(Has("PortController.Help"));
        }

        [Fact]
        public void AFailureReachesPortGfxFailWithThePlace()
        {
            GameState.Controls = null;
            Pad("X");
            // With no bindings, the failure is logged with the method where it happened and the
            // exception's type and message.
            Assert.StartsWith("fail PortController.Tick: System.InvalidOperationException: the game has no key bindings for Pause", TakeLog());
        }
    }
}
