using System.ComponentModel;
using System.Windows;
using RevitConnector.ViewModels;

namespace RevitConnector.View
{
    /// <summary>
    /// The save-document dialog; its answer is the view model's choice.
    /// </summary>
    public partial class SaveRevitDocumentDialog : Window
    {
        public SaveRevitDocumentDialog()
        {
            InitializeComponent();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            DialogResult = (DataContext as SaveRevitDocumentDialogViewModel)?.Result ?? false;
            base.OnClosing(e);
        }
    }
}
