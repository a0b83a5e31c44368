/*
 * Feeds pad states to the add-on through helpers inherited from World, advances frames, and checks
 * the host's log from TakeLog and the text collected in Printed. Each Pad call takes a button
 * string, where "-" means none and "+" joins buttons, and optional stick values: the left stick
 * first, then the right. The logs are compared in full, so the order of every key down and up
 * counts.
 */
using StandIn;
using UnityEngine;
using Xunit;

namespace PortGraphics.Tests
{
    // The rules the keys, the pan, the ability menu and the help panel rest on.
    public class ControllerRuleTests : World
    {
        [Fact]
        public void ACommandWithNoKeyOrAKeyTheLibraryCannotPressIsLoggedOnceAndLetsGo()
        {
            // Two passes: the counts below stay at 1, so each missing binding is reported only the
            // first time.
            for (int i = 0; i < 2; i++)
            {
                Pad("L3+R3");
                // Alt goes down for Highlight's middle mouse button, which the library cannot press.
                Assert.Equal("key LeftAlt down\nkey LeftAlt up\n", TakeLog());
                Pad("-");
                Assert.Equal("", TakeLog());
            }
            Assert.Equal(1, Count(Printed.ToString(), "Stop has no key binding"));
            Assert.Equal(1, Count(Printed.ToString(), "the key Mouse2 of Highlight has no Mac key"));
        }

        [Fact]
        public void UnpluggingReleasesEveryKeyAndAButtonHeldOnReconnectIsAFreshPress()
        {
            Pad("X", 0f, 0f, -1f, 0f);
            Assert.Equal("key Space down\nkey Left down\n", TakeLog());
            // One frame after unplugging is enough for both keys and the capture to be let go.
            PortgfxHost.PortHostUnplug();
            Frames(1);
            Assert.Equal("key Space up\nkey Left up\ncapture off\n", TakeLog());
            Pad("X");
            Assert.Equal("key Space down\n", TakeLog());
        }

        [Fact]
        public void ThePanKeepsItsStateBetweenItsThresholds()
        {
            // 0.3 is below the press threshold and 0.4 is above it. Going back to 0.3 keeps Right
            // held, and only 0.25 lets it go, so the release point sits between 0.25 and 0.3.
            Pad("-", 0f, 0f, 0.3f, 0f);
            Assert.Equal("", TakeLog());
            Pad("-", 0f, 0f, 0.4f, 0f);
            Assert.Equal("key Right down\n", TakeLog());
            Pad("-", 0f, 0f, 0.3f, 0f);
            Assert.Equal("", TakeLog());
            Pad("-", 0f, 0f, 0.25f, 0f);
            Assert.Equal("key Right up\n", TakeLog());
        }

        [Fact]
        public void TheStickAnglePicksTheSlotAndWrapsToSlotZero()
        {
            Pad("LT");
            Pad("-", 0f, -1f);
            Assert.Equal("Spells", MenuName());
            // Just left of up is nearer slot 5 than slot 4, and slot 5 is slot 0.
            Pad("-", -0.1f, 1f);
            Assert.Equal("Fireball", MenuName());
            // Less than half a push keeps the selection.
            Pad("-", 0.4f, 0f);
            Assert.Equal("Fireball", MenuName());
        }

        [Fact]
        public void ASubRowOpensAsTheNextRingAndBGoesBackBeforeA()
        {
            Pad("LT");
            Pad("-", 0f, -1f);
            Pad("A", 0f, -1f);
            Pad("-", 0f, -1f);
            Assert.Equal("Shock", MenuName());
            Assert.True(Find("Spells").activeSelf);

            // When A and B are in the same state, B is handled first: the sub-ring closes with
            // nothing used and no slot selected.
            Pad("A+B", 0f, -1f);
            Assert.False(Find("Spells").activeSelf);
            Assert.Equal("", MenuName());
            Assert.DoesNotContain("uses", Printed.ToString());
            Pad("-");
            Pad("B");
            Assert.Equal("capture on\ncapture off\n", TakeLog());
        }

        [Fact]
        public void TheMenuClosesWhenAnotherCharacterIsSelected()
        {
            Pad("LT");
            // Selecting another character closes the ring and ends the capture within one frame.
            StandInGame.Select(1);
            Frames(1);
            Assert.Equal("capture on\ncapture off\n", TakeLog());
            Assert.False(Has("PortController.RadialMenu"));
        }

        [Fact]
        public void ReleasingViewAfterTheHelpShowedOnlyClosesIt()
        {
            Pad("View");
            Frames(30);
            Pad("-");
            Frames(1);
            Assert.False(Has("PortController.Help"));
            Assert.Equal("", TakeLog());
        }
    }
}
