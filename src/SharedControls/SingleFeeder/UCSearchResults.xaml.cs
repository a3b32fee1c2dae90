/*
 * Wraps a translation list, a document list and their buttons, and passes each of their events on
 * to the owner through events of its own, mostly with this control as sender. The setters for the
 * selected items and for the document source run through ChangeByCode, which raises a flag while
 * the change runs. The selection handlers check that flag, so a change made in code is not
 * reported as if the user made it. Every translation selection change, from either source, asks
 * the listeners which of the two translation buttons to enable. The constructor forwards the two
 * lists' ItemContainerGenerator events.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SingleFeeder
{
    /// <summary>
    /// The search results: the translations on the left with their send buttons, the documents that hold them on the right.
    /// The selection events are raised for the selections that the user makes, not for those that the setters make.
    /// </summary>
    public partial class UCSearchResults : UserControl
    {
        /// <summary>
        /// True only while ChangeByCode runs its action; the selection handlers read it during that
        /// same call, because the list box raises SelectionChanged while the property is being set.
        /// </summary>
        private bool changingByCode;

        public event SelectionChangedEventHandler TranslationSelectionChanged;
        public event EventHandler<SelectionChangingButtonsEventArgs> TranslationSelectionChangingButtons;
        public event SelectionChangedEventHandler DocumentSelectionChanged;
        public event RoutedEventHandler TranslationButtonClick;
        /// <summary>Raised with the button as sender, which the handler opens a menu on.</summary>
        public event RoutedEventHandler TranslationButton2Click;
        public event RoutedEventHandler TranslationRefreshButtonClick;
        public event RoutedEventHandler DocumentButtonClick;
        /// <summary>Raised with the translation list's ItemContainerGenerator as sender.</summary>
        public event EventHandler TranslationItemContainerGeneratorStatusChanged;
        /// <summary>Raised with the translation list's ItemContainerGenerator as sender.</summary>
        public event ItemsChangedEventHandler TranslationItemContainerItemsChanged;
        /// <summary>Raised with the document list's ItemContainerGenerator as sender.</summary>
        public event EventHandler DocumentItemContainerGeneratorStatusChanged;

        public UCSearchResults()
        {
            InitializeComponent();
            // Subscribes after InitializeComponent, because the list boxes exist only from then
            // on; each lambda passes on the generator's own sender and arguments.
            lbTranslations.ItemContainerGenerator.StatusChanged += (sender, e) => TranslationItemContainerGeneratorStatusChanged?.Invoke(sender, e);
            lbTranslations.ItemContainerGenerator.ItemsChanged += (sender, e) => TranslationItemContainerItemsChanged?.Invoke(sender, e);
            lbDocuments.ItemContainerGenerator.StatusChanged += (sender, e) => DocumentItemContainerGeneratorStatusChanged?.Invoke(sender, e);
        }

        public IEnumerable TranslationItemsSource
        {
            get { return lbTranslations.ItemsSource; }
            // Unlike the document source, this setter does not go through ChangeByCode, so a
            // selection change that comes from replacing the source reaches
            // TranslationSelectionChanged.
            set { lbTranslations.ItemsSource = value; }
        }

        public object SelectedTranslationItem
        {
            get { return lbTranslations.SelectedItem; }
            set { ChangeByCode(() => lbTranslations.SelectedItem = value); }
        }

        public IList SelectedTranslationItems { get { return lbTranslations.SelectedItems; } }

        public IEnumerable DocumentItemsSource
        {
            get { return lbDocuments.ItemsSource; }
            // Replacing the source can change the selection; running it through ChangeByCode keeps
            // that change from raising DocumentSelectionChanged.
            set { ChangeByCode(() => lbDocuments.ItemsSource = value); }
        }

        public ItemCollection DocumentItems { get { return lbDocuments.Items; } }

        public object SelectedDocumentItem
        {
            get { return lbDocuments.SelectedItem; }
            set { ChangeByCode(() => lbDocuments.SelectedItem = value); }
        }

        public bool DocumentButtonIsEnabled
        {
            get { return btnDocument.IsEnabled; }
            set { btnDocument.IsEnabled = value; }
        }

        public object DocumentButtonTag
        {
            get { return btnDocument.Tag; }
            set { btnDocument.Tag = value; }
        }

        public object DocumentButtonCaption
        {
            get { return btnDocument.Content; }
            set { btnDocument.Content = value; }
        }

        /// <summary>
        /// The width that a translation shows in without being cut.
        /// </summary>
        public double ItemWidthLeft
        {
            // Takes the list's rendered width less the scroll bar and a fixed 12; e.g. 300 - 17 -
            // 12 = 271. Before layout ActualWidth is 0, so the result is negative.
            get { return lbTranslations.ActualWidth - SystemParameters.VerticalScrollBarWidth - 12; }
        }

        public void ScrollToDocument(object document)
        {
            lbDocuments.ScrollIntoView(document);
        }

        private void ChangeByCode(Action change)
        {
            // The flag is reset in finally, so selections the user makes later are still reported
            // even if the change throws.
            changingByCode = true;
            try
            {
                change();
            }
            finally
            {
                changingByCode = false;
            }
        }

        private void lbTranslations_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the report depends on the flag; the button states below are refreshed for
            // code-made changes too.
            if (!changingByCode)
                TranslationSelectionChanged?.Invoke(this, e);
            // With no subscriber, both buttons take the values that a new args object starts with.
            var buttons = new SelectionChangingButtonsEventArgs();
            TranslationSelectionChangingButtons?.Invoke(this, buttons);
            btnTranslation.IsEnabled = buttons.EnableButton1;
            btnTranslation2.IsEnabled = buttons.EnableButton2;
        }

        private void lbDocuments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!changingByCode)
                DocumentSelectionChanged?.Invoke(this, e);
        }

        private void btnTranslation_Click(object sender, RoutedEventArgs e)
        {
            TranslationButtonClick?.Invoke(this, e);
        }

        private void btnTranslation2_Click(object sender, RoutedEventArgs e)
        {
            TranslationButton2Click?.Invoke(sender, e);
        }

        private void btnTranslationRefresh_Click(object sender, RoutedEventArgs e)
        {
            TranslationRefreshButtonClick?.Invoke(this, e);
        }

        private void btnDocument_Click(object sender, RoutedEventArgs e)
        {
            DocumentButtonClick?.Invoke(this, e);
        }
    }
}
