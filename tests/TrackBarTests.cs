/*
 * Drives the slider directly through its protected mouse, wheel and key handlers, called by
 * reflection on the UI thread. It checks the value the slider lands on, its limits, and how many
 * times Scroll fires. Each test builds a new slider 220 pixels wide with a range of 0 to 20, whose
 * Scroll handler counts into m_scrolls. xUnit creates a new class instance for each test, so the
 * count starts at zero every time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Slider = CustomControl.CustomTrackBar;
using Xunit;
using static Tests.Program;

namespace Tests
{
    public class TrackBarTests
    {
        private int m_scrolls;

        private Slider NewSlider()
        {
            var slider = new Slider();
            slider.Size = new Size(220, 40);
            slider.Maximum = 20;
            slider.Scroll += (sender, e) => m_scrolls++;
            return slider;
        }

        private static MouseEventArgs Mouse(int x, int y, int delta = 0)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, delta);
        }

        [Fact]
        public void MouseClickDragAndWheelMoveTheValueAndRaiseScroll()
        {
            Ui.Run(() =>
            {
                var slider = NewSlider();
                int y = slider.Height / 2;
                Call(slider, "OnMouseDown", Mouse(slider.GetPixelPositionFromValue(12), y));
                // The release is at x 0, yet the value stays at 12, so the release does not set
                // the value from its position.
                Call(slider, "OnMouseUp", Mouse(0, y));
                Assert.Equal(12, slider.Value);
                Assert.Equal(1, m_scrolls);

                // a press on the thumb drags it without jumping
                int thumb = slider.GetPixelPositionFromValue(12);
                Call(slider, "OnMouseDown", Mouse(thumb, y));
                Assert.Equal(12, slider.Value);
                Call(slider, "OnMouseMove", Mouse(slider.GetPixelPositionFromValue(15), y));
                Assert.Equal(15, slider.Value);
                // Dragging past the right edge clamps the value at the Maximum of 20.
                Call(slider, "OnMouseMove", Mouse(slider.Width + 50, y));
                Assert.Equal(20, slider.Value);
                Call(slider, "OnMouseUp", Mouse(0, y));
                // After the release, moving the mouse no longer drags the thumb.
                Call(slider, "OnMouseMove", Mouse(slider.GetPixelPositionFromValue(5), y));
                Assert.Equal(20, slider.Value);
                // The drag raised two more Scroll events.
                Assert.Equal(3, m_scrolls);

                // A delta of -240 moves the value down by just one, from 20 to 19.
                Call(slider, "OnMouseWheel", Mouse(0, y, -240));
                Assert.Equal(19, slider.Value);
                // With LockedControl set, the wheel neither changes the value nor raises Scroll,
                // so the count stays at four.
                slider.LockedControl = true;
                Call(slider, "OnMouseWheel", Mouse(0, y, -120));
                Assert.Equal(19, slider.Value);
                Assert.Equal(4, m_scrolls);
            });
        }

        [Fact]
        public void KeysMoveTheValueWithinRangeWithoutScroll()
        {
            Ui.Run(() =>
            {
                var slider = NewSlider();
                Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal(1, slider.Value);
                // Next, the Page Down key, takes the value from 1 down to the minimum of 0.
                Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Next));
                Assert.Equal(0, slider.Value);
                // Home jumps to the Maximum of 20, and Up after it is clamped there.
                Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Home));
                Assert.Equal(20, slider.Value);
                Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal(20, slider.Value);

                // With left and right arrows chosen, Down is ignored and Left lowers the value by
                // one.
                slider.KeyChangeOption = Slider.CustomTrackBarKeyChangeOption.LeftAndRightArrowKeys;
                Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Equal(20, slider.Value);
                Call(slider, "OnKeyDown", new KeyEventArgs(Keys.Left));
                Assert.Equal(19, slider.Value);

                slider.KeyChangeOption = Slider.CustomTrackBarKeyChangeOption.NoKeyChange;
                Call(slider, "OnKeyDown", new KeyEventArgs(Keys.End));
                Assert.Equal(19, slider.Value);
                // None of the key changes in this test raised Scroll.
                Assert.Equal(0, m_scrolls);
            });
        }

        [Fact]
        public void ValueAndPixelMapOntoEachOtherWithinTheRange()
        {
            Ui.Run(() =>
            {
                var slider = NewSlider();
                slider.Minimum = 10;
                slider.Maximum = 110;
                // The lowest value puts the thumb centre half a thumb width in from the left edge.
                Assert.Equal(slider.SliderButtonSize.Width / 2, slider.GetPixelPositionFromValue(10));
                // Round trips at 10, 35, 60, 85 and 110 must each give back the same value.
                for (int value = 10; value <= 110; value += 25)
                {
                    Assert.Equal(value, slider.GetValueFromPixelPosition(slider.GetPixelPositionFromValue(value)));
                }
                // Pixels beyond either end clamp to the range, and setting a Value above Maximum
                // stores the Maximum.
                Assert.Equal(110, slider.GetValueFromPixelPosition(10000));
                Assert.Equal(10, slider.GetValueFromPixelPosition(-50));
                slider.Value = 500;
                Assert.Equal(110, slider.Value);
            });
        }
    }
}
