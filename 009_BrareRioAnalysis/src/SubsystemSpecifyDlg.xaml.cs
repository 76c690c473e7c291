using System.Linq;
using System.Windows;

namespace BrareRio.Analysis
{
    /// <summary>
    /// Asks for the name of a new subsystem 3D view and whether loads are transferred.
    /// </summary>
    public partial class SubsystemSpecifyDlg : Window
    {
        private readonly SubsystemSpecification m_spec;

        public SubsystemSpecifyDlg(SubsystemSpecification spec)
        {
            m_spec = spec;
            InitializeComponent();
            DataContext = spec;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // A name an existing view already has is not taken; the dialog stays open.
            if (m_spec.ReservedViewNames != null && m_spec.ReservedViewNames.Contains(m_spec.ViewName))
            {
                TbxViewName.Focus();
                return;
            }
            DialogResult = true;
        }
    }
}
