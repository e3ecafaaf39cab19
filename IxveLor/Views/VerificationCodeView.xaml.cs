/*
 * Six single-digit boxes that take the sign-in code. A valid first character clears any shown
 * failure and moves focus to the next box, while a non-digit first character empties the box.
 * Backspace in an empty box, and the arrow keys at the edges of the text, move focus between
 * boxes, so the six behave like one field.
 */
using System.Windows.Controls;
using System.Windows;
using IxveLor.Windows;
using System.Windows.Input;

namespace IxveLor.Views
{
    public partial class VerificationCodeView : LoginWindow
    {
        /// <summary>
        /// The array order decides which box counts as first and which as last for the focus rules
        /// below.
        /// </summary>
        private readonly TextBox[] _textBoxes;

        public VerificationCodeView()
        {
            InitializeComponent();

            _textBoxes = new [] { TextBox1, TextBox2, TextBox3, TextBox4, TextBox5, TextBox6 };

            foreach (var textBox in _textBoxes)
            {
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                textBox.TextChanged += TextBox_TextChanged;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (!string.IsNullOrEmpty(textBox.Text))
            {
                char ch = textBox.Text[0];
                // Only the first character is checked: "7x" passes, while "x7" is emptied.
                if (ch < '0' || ch > '9')
                {
                    // Setting Text raises TextChanged again; the now empty text skips the block
                    // below.
                    textBox.Text = "";
                }
            }

            if (!string.IsNullOrEmpty(textBox.Text))
            {
                var viewModel = DataContext as IxveLor.ViewModels.VerificationCodeViewModel;
                viewModel?.ClearFailure(this);

                // Boxes are compared by Name, so the last box keeps focus after its digit.
                if (textBox.Name != _textBoxes[^1].Name)
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            switch (e.Key)
            {
                // Backspace in an empty box other than the first moves back; in a box that holds
                // text it deletes as usual.
                case Key.Back when textBox.Text.Length == 0 && textBox.Name != _textBoxes[0].Name:
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    break;

                case Key.Left when textBox.CaretIndex == 0:
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    break;

                case Key.Right:
                    // Right moves on only when the caret is at the end of the text; an empty box
                    // has length 0, so there Right always moves on.
                    if (textBox.CaretIndex == textBox.Text.Length)
                    {
                        textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                    break;
            }
        }
    }
}
