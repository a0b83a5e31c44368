using StandIn;
using UnityEngine;
using Xunit;

namespace PortGraphics.Tests
{
    // The rules the d-pad's steps in a window rest on. The slots' centres, from the top left of the
    // 2880 x 1800 screen: 1040, 1440 and 1840 across, 700 and 1100 down.
    public class SnapRuleTests : World
    {
        public SnapRuleTests()
        {
            StandInGame.ShowInventory(true);
        }

        // A control of the inventory window, in root units from the screen's centre.
        private static void Control(string name, float x, float y, float z, float size, bool clickable)
        {
            var go = NGUITools.AddChild(StandInGame.Inventory.gameObject);
            go.name = name;
            go.transform.localPosition = new Vector3(x, y, z);
            go.AddComponent<Collider>().size = new Vector3(size, size, 1f);
            if (clickable) UIEventListener.Get(go).onClick = g => { };
        }

        [Fact]
        public void TheNearestControlAheadWinsAndCoveredOnesAndTheBackdropAreSkipped()
        {
            // Nearer, but as far across as it is ahead.
            Control("Across", -150f, 0f, 0f, 40f, true);
            PortgfxHost.PortHostMouse(1040, 700);
            Pad("Right");
            Assert.Equal("snap on\nwarp 1440 700\n", TakeLog());

            // Up from slot 5, the backdrop's centre is nearest and slot 2 is under a cover.
            Object.DestroyImmediate(Find("Across"));
            Control("Cover", 0f, 100f, -1f, 130f, false);
            PortgfxHost.PortHostMouse(1440, 1100);
            Pad("-");
            Frames(3);
            Pad("Up");
            Assert.Equal("warp 1040 700\n", TakeLog());
        }

        [Fact]
        public void AHeldDirectionRepeats()
        {
            PortgfxHost.PortHostMouse(1040, 700);
            Pad("Right");
            Frames(15);
            Assert.Equal("snap on\nwarp 1440 700\n", TakeLog());
            Frames(10);
            Assert.Equal("warp 1840 700\n", TakeLog());
            Pad("-");
            PortgfxHost.PortHostMouse(1040, 700);
            Frames(30);
            Assert.Equal("", TakeLog());
        }
    }
}
