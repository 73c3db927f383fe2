/*
 * Dialog listing the new functions offered for install: the caller fills Functions, and the
 * install button sets DialogResult to true, closing the window when shown modally, so the caller
 * can read each item's Install flag.
 */
using System.Collections.Generic;
using System.Windows;
using rensaRen.Updaters;

namespace rensaRen.Xaml
{
    /// <summary>
    /// Окно выбора новых функций для установки
    /// </summary>
    public partial class NewFunctions
    {
        public NewFunctions()
        {
            InitializeComponent();
            rensaRen.Language.SetLanguageProviderForWindow(this);
        }

        /// <summary>
        /// Предлагаемые функции. Отмеченные (Install) устанавливаются
        /// </summary>
        public List<FunctionsInstallItem> Functions
        {
            // Returns whatever list was set, or null before the setter is used.
            get => (List<FunctionsInstallItem>)LbFunctions.ItemsSource;
            set => LbFunctions.ItemsSource = value;
        }

        private void BtInstall_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
