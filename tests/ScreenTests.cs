/*
 * Checks screen and widget input without a running game. Each test builds a Screen or Textbox
 * directly and passes key and mouse events to ProcessInput, whose bool result says whether the
 * input was used. Focus moves among widgets on Tab, Shift with Tab, and left mouse presses; OnShow
 * gives the focus and OnHide takes it. A textbox edits its text from key presses.
 */
using Microsoft.Xna.Framework;
using PlayWithYourPeas.Input;
using PlayWithYourPeas.UI;
using PlayWithYourPeas.UI.Widgets;
using Xunit;

namespace PlayWithYourPeas.Tests
{
    /// <summary>
    /// The rules of the screens: which widget has the focus, and how a textbox edits its text.
    /// </summary>
    public class ScreenTests
    {
        /// <summary>
        /// Builds a key press with the given modifier keys held, combined through TestGame.Held.
        /// </summary>
        static KeyPressEvent Press(byte key, params SpecialKeys[] held)
        {
            return new KeyPressEvent(key, TestGame.Held(held));
        }

        /// <summary>
        /// Places each widget 100 by 20 at x = 10 and the given y, so they stack downwards: y = 0
        /// spans 0 to 20, and y = 30 spans 30 to 50.
        /// </summary>
        static T Add<T>(Screen screen, T widget, float y) where T : Widget
        {
            widget.Position = new Vector2(10, y);
            widget.Size = new Vector2(100, 20);
            screen.AddWidget(widget);
            return widget;
        }

        [Fact]
        public void FocusGoesToTheFirstFocusableWidgetAndTabsAround()
        {
            Screen screen = new Screen("scnTest") { Size = new Vector2(200, 200) };
            Label label = Add(screen, new Label("lbl", "Name", false, Color.Black), 0);
            Textbox name = Add(screen, new Textbox("txt", 8), 30);
            Button ok = Add(screen, new Button("btnOk", "Ok"), 60);
            Add(screen, new Label("lbl2", "", false, Color.Black), 90);
            Button cancel = Add(screen, new Button("btnCancel", "Cancel"), 120);

            // OnShow gives the focus to the textbox, the first widget that can take it; the label
            // before it cannot.
            screen.OnShow();
            Assert.True(name.IsActive);
            Assert.False(label.IsActive);

            Assert.True(screen.ProcessInput(Press((byte)SpecialKeys.TAB)));
            Assert.True(ok.IsActive);
            Assert.False(name.IsActive);
            screen.ProcessInput(Press((byte)SpecialKeys.TAB));
            Assert.True(cancel.IsActive);
            // From the last button, Tab wraps to the textbox, having skipped the empty label
            // between the buttons.
            screen.ProcessInput(Press((byte)SpecialKeys.TAB));
            Assert.True(name.IsActive);
            Assert.False(cancel.IsActive);

            // Shift with Tab, on either Shift key, moves backwards, wrapping from the textbox to
            // Cancel.
            screen.ProcessInput(Press((byte)SpecialKeys.TAB, SpecialKeys.RIGHT_SHIFT));
            Assert.True(cancel.IsActive);
            screen.ProcessInput(Press((byte)SpecialKeys.TAB, SpecialKeys.LEFT_SHIFT));
            Assert.True(ok.IsActive);

            // A left button press on a widget that takes the focus moves it there; on a label,
            // or with another button, it stays.
            screen.ProcessInput(new MouseDownEvent(new Vector2(20, 5), MouseButtons.LEFT));
            // The point (20, 5) falls on the label, so the focus stays on Ok; (20, 35) falls on
            // the textbox.
            Assert.True(ok.IsActive);
            screen.ProcessInput(new MouseDownEvent(new Vector2(20, 35), MouseButtons.RIGHT));
            Assert.True(ok.IsActive);
            screen.ProcessInput(new MouseDownEvent(new Vector2(20, 35), MouseButtons.LEFT));
            Assert.True(name.IsActive);
            Assert.False(ok.IsActive);

            // Hiding the screen takes the focus away.
            screen.OnHide();
            Assert.False(name.IsActive);
        }

        [Fact]
        public void ATextboxTakesLettersDigitsAndBackspaceUpToItsLength()
        {
            Textbox name = new Textbox("txt", 5);
            // Letters come out upper case only with Shift held, Shift leaves a digit as it is, and
            // SPACE types a space: A, n, 7, space, z.
            Assert.True(name.ProcessInput(Press((byte)'A', SpecialKeys.LEFT_SHIFT)));
            name.ProcessInput(Press((byte)'N'));
            name.ProcessInput(Press((byte)'7', SpecialKeys.RIGHT_SHIFT));
            name.ProcessInput(Press((byte)SpecialKeys.SPACE));
            name.ProcessInput(Press((byte)'Z'));
            Assert.Equal("An7 z", name.Text);

            // Past the length, characters are taken and dropped.
            Assert.True(name.ProcessInput(Press((byte)'Q')));
            Assert.Equal("An7 z", name.Text);

            Assert.True(name.ProcessInput(Press((byte)SpecialKeys.BACKSPACE)));
            Assert.Equal("An7 ", name.Text);
            // Six more backspaces on four characters empty the text, and the extra presses leave
            // it empty.
            for (int i = 0; i < 6; i++)
            {
                name.ProcessInput(Press((byte)SpecialKeys.BACKSPACE));
            }
            Assert.Equal("", name.Text);

            // Other keys are left to the screen.
            Assert.False(name.ProcessInput(Press((byte)SpecialKeys.TAB)));
            Assert.False(name.ProcessInput(Press((byte)SpecialKeys.ARROW_LEFT)));
        }
    }
}
