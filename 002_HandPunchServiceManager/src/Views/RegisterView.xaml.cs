/*
 * Moves keyboard focus through five text boxes as each fills to four characters, then on to the
 * register button, so a value split into five sections can be typed without clicking between
 * fields. Each KeyUp handler checks only its own box. Exactly four characters triggers the jump;
 * shorter or longer text leaves focus in place. Because KeyUp fires for any key, pressing a key in
 * an already full box jumps again.
 */
using HandPunchServiceManager.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace HandPunchServiceManager.Views
{
    /// <summary>
    /// Interaction logic for RegisterView.xaml
    /// </summary>
    public partial class RegisterView : UserControl
    {
        public RegisterView()
        {
            InitializeComponent();
        }

        private void textBoxSection1_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection1.Text.Length == 4)
            {
                textBoxSection2.Focus();
                // SelectAll lets typing replace any text already in the next section.
                textBoxSection2.SelectAll();
            }
        }

        private void textBoxSection2_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection2.Text.Length == 4)
            {
                textBoxSection3.Focus();
                textBoxSection3.SelectAll();
            }
        }

        private void textBoxSection3_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection3.Text.Length == 4)
            {
                textBoxSection4.Focus();
                textBoxSection4.SelectAll();
            }
        }

        private void textBoxSection4_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection4.Text.Length == 4)
            {
                textBoxSection5.Focus();
                textBoxSection5.SelectAll();
            }
        }

        private void textBoxSection5_KeyUp(object sender, KeyEventArgs e)
        {
            if (textBoxSection5.Text.Length == 4)
            {
                // The last section has no next box, so focus goes to the button instead.
                buttonRegister.Focus();
            }
        }
    }
}
