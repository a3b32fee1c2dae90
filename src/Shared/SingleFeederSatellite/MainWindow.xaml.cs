/*
 * Runs a tray-resident helper window. A global hotkey listener captures text from whatever window
 * is in front, and that text, or text typed into the search box, drives a debounced full-text
 * search on a background worker. Results are shown as translations, as the documents containing
 * them, and as paragraph previews. A double-click or a send button turns the chosen text or
 * picture into an HTML fragment and a container, which the sender delivers to the remembered
 * client window. Handlers share state: the client window handle, the full result list and its
 * filtered observable copy, the preselected document kept in the user control's Tag, and the
 * highlight counter pair kept in lbParagraphs.Tag. Showing the window requires a working database
 * connection.
 */
namespace SingleFeederSatellite
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Controls.Primitives;
  using System.Windows.Documents;
  using System.Windows.Input;
  using System.Windows.Interop;
  using System.Windows.Media;
  using SatelliteInterface;
  using SingleFeeder;
  using SingleFeederDBCore;
  using SingleFeederSatellite.Properties;
  using SF_Interface;
  using System.Collections.ObjectModel;
  using System.Runtime.InteropServices;
  using MIFInterface;
  using System.Xml.Linq;
  using System.Diagnostics;
  using System.IO;

  /// <summary>
  /// Interaktionslogik für MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window
  {
    #region Construction
    /// <summary>
    /// Order matters here: InitializeComponent must run before the named controls are used, and the
    /// settings upgrade runs before the listener reads its hotkey settings. The database delegates
    /// are set before any image or fragment builder can be created.
    /// </summary>
    public MainWindow()
    {
      InitializeComponent();
      if (Settings.Default.UpgradeRequired)
      {
        UpgradeSettings();
      }
      SetDatabaseDelegates();
      // getSelectedSearchCombination takes the first checked button in this order, and each
      // button's Tag must hold a SearchCombination.
      SearchCombinationRadioButtons = new RadioButton[] { rbSearchExact, rbAnd, rbOr };
      // searchResults keeps the full, unfiltered result list, while searchResultsObs holds only
      // the subset currently displayed by the user control.
      searchResults = new List<SearchResult>();
      searchResultsObs = new ObservableCollection<SearchResult>();
      searchResultsUC.TranslationItemsSource = searchResultsObs;
      imgHelper = new SimpleImageHelper();
      // All three timers share timer_Tick, which tells them apart by reference and disables each
      // one on its tick, so every timer fires once per start. The 300 ms search timer debounces
      // typing and captures.
      searchTimer = CreateTimer(300);
      scrollTimer = CreateTimer(100);
      focusTimer = CreateTimer(100);
      listener = new SatelliteListener(Settings.Default.StrgNeeded, Settings.Default.AltNeeded, Settings.Default.ShiftNeeded, Settings.Default.AltGrNeeded, Settings.Default.SelectedFKey);
      listener.HotkeyShowPress += listener_HotkeyShowPress;
      listener.TextCaptured += listener_TextCaptured;
      listener.AfterReset += listener_AfterReset;
      // The sender receives two callbacks: one raises the stored client window, and one reports
      // whether that window is still in the foreground.
      sender = new SatelliteSender(BringClientWindowToTop, CheckClientWindow);
      sender.Sent += sender_Sent;
      nIcon = new System.Windows.Forms.NotifyIcon();
      nIcon.DoubleClick += nIcon_DoubleClick;
      // Passing true shows the hotkey balloon tip once at startup.
      InitTrayIcon(true);
      // BufferWindowPositionAndSizing clears this flag, so any window built after the first close
      // restores its saved placement.
      if (!App.DoNotRestorePosition)
      {
        RestoreWindowPositionAndSizing();
      }
    }

    /// <summary>
    /// Timers are created stopped. They are started by Start or by setting IsEnabled, and
    /// timer_Tick stops them again.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer CreateTimer(int milliseconds)
    {
      var timer = new System.Windows.Threading.DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(milliseconds) };
      timer.Tick += timer_Tick;
      return timer;
    }
    #endregion

    #region Member
    private SatelliteListener listener;
    private SatelliteSender sender;
    /// <summary>
    /// Holds the foreground window captured when the window is shown or the hotkey is pressed
    /// again. It is reset to zero on hide, and SearchResultTextBlock_MouseDown refuses to send
    /// while it is zero.
    /// </summary>
    private IntPtr clientWindowHandle;
    private IntPtr satelliteWindowHandle;
    private FullTextSearch search;
    /// <summary>
    /// Forces BindDocumentResults to rebuild the document list even when the search reports no
    /// rebuild is needed. It is set after a document's ignore state is toggled.
    /// </summary>
    private bool ignoreChanged;
    /// <summary>
    /// Separates a real quit from closing to the tray: Window_Closing only lets the close proceed,
    /// and only disposes the tray icon, when this is true.
    /// </summary>
    private bool shutdown;
    private System.Windows.Forms.NotifyIcon nIcon;
    private System.Windows.Forms.MenuItem mItemShow;
    private System.Windows.Threading.DispatcherTimer searchTimer;
    private System.Windows.Threading.DispatcherTimer scrollTimer;
    private System.Windows.Threading.DispatcherTimer focusTimer;
    private BackgroundWorker bgwSearch;
    /// <summary>
    /// Set to true whenever a new document list is bound and cleared after the scroll timer has
    /// scrolled to a highlighted document, so the automatic scroll happens once per binding.
    /// </summary>
    private bool scrollingEnabled;
    private SimpleImageHelper imgHelper;
    private RadioButton[] SearchCombinationRadioButtons;
    private List<SearchResult> searchResults;
    private ObservableCollection<SearchResult> searchResultsObs;
    /// <summary>
    /// Compared with the database id on every show. A different id replaces the ignore set and
    /// triggers a check of the configured languages.
    /// </summary>
    private Guid databaseId;
    /// <summary>
    /// The same set instance is handed to every FullTextSearch created in ToggleShow and is changed
    /// in place by ToggleIgnoreDocument_Click.
    /// </summary>
    private HashSet<int> ignoreDocumentIds;
    #endregion
    #region MemberPicTreeView
    private CategoryHelper<PictureNode> picCatHelper;
    private DatabaseTreeViewBuilder<PictureNode> picTreeBuilder;
    #endregion

    #region DllImports

    /// <summary>
    /// SetForegroundWindow is called before a double-click sends text, and the send only happens if
    /// it returns true.
    /// </summary>
    [DllImport("USER32.DLL")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll", SetLastError = true)]
    static extern bool BringWindowToTop(IntPtr hWnd);
    [DllImport("USER32.DLL")]
    public static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);
    [DllImport("user32.dll")]
    public static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, out uint ProcessId);

    [DllImport("user32.dll")]
    public static extern int GetWindowTextLength(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);

    #endregion

    #region Properties
    /// <summary>
    /// Logical visibility as tracked by ToggleShow. Captured text is ignored while this is false.
    /// </summary>
    public bool Showing { get; set; }
    public bool WorkingConnection { get; private set; }
    public bool ListenerUnreliable { get { return listener.Unreliable; } }
    public string SearchText { get { return tbSearch.Text; } private set { tbSearch.Text = value; } }
    /// <summary>
    /// True while the user is typing in the search box. Captured text is then ignored, and the box
    /// is refocused after a search. The hotkey, the reset button and a completed send set it back
    /// to false.
    /// </summary>
    public bool TextBoxInput { get; private set; }
    public bool IsExtended { get { return extended; } }
    private bool extended;
    /// <summary>
    /// Three states: null means PrepareShowNumbersTri will consult the validator; true means
    /// ShowNumbersTri runs after the next activation; false is set once that dialog is accepted.
    /// </summary>
    private bool? showNumbersTri;
    /// <summary>
    /// Makes ShowNumbersTri show a warning and close instead of opening the number dialog.
    /// </summary>
    private bool showNumbersErr;
    private string _dataDirectory;
    /// <summary>
    /// The path is computed and its directory created on first access, then cached. A null or empty
    /// cache is computed again.
    /// </summary>
    public string DataDirectory
    {
      get
      {
        if (string.IsNullOrEmpty(_dataDirectory))
        {
          this._dataDirectory = SimpleHelper.GetUserDirectory(UserDirectoryPart.ApplicationData, UserDirectoryPart.CompanyDataSubDirectory);
          DirectoryInfo dataDir = new DirectoryInfo(_dataDirectory);
          if (!dataDir.Exists)
          {
            dataDir.Create();
          }
        }
        return _dataDirectory;
      }
    }
    #endregion

    #region Settings
    /// <summary>
    /// The connection values are read before Upgrade, because Upgrade copies the previous version's
    /// settings over the current ones. Re-applying the installed connection afterwards lets it win
    /// over the upgraded values. If any parameter was empty, nothing is re-applied and the upgraded
    /// values stand. Clearing UpgradeRequired before saving makes this run only once.
    /// </summary>
    private static void UpgradeSettings()
    {
      var dbConnection = GetCurrentDbConnection();
      Console.WriteLine("Upgrading settings");
      Settings.Default.Upgrade();
      if (dbConnection != null)
      {
        ApplyDbConnectionToSettings(dbConnection);
      }
      Settings.Default.UpgradeRequired = false;
      Console.WriteLine("saving user settings");
      Settings.Default.Save();
    }
    /// <summary>
    /// Gets a Dictionary containg db connection parameter-values of the installed program version if all params have values. 
    /// Otherwise, NULL is returned.
    /// </summary>
    private static Dictionary<DatabaseConnectionParameter, string> GetCurrentDbConnection()
    {
      Console.WriteLine("Getting current db connection");
      var ret = new Dictionary<DatabaseConnectionParameter, string>();
      // Returns null on the first empty value, so an incomplete parameter set is never applied.
      foreach (var paramSettingPair in SFConstants.SatelliteDbConParams)
      {
        Console.WriteLine("{0}:", paramSettingPair.Key);
        var param = paramSettingPair.Key;
        var setting = paramSettingPair.Value;
        var value = Settings.Default[setting] as string;
        if (string.IsNullOrEmpty(value))
        {
          Console.WriteLine("Has no value");
          return null;
        }
        ret[param] = value;
      }
      Console.WriteLine("Success, all parameter values returned");
      return ret;
    }

    /// <summary>
    /// Applies given db connection parameter-values to the user settings.
    /// </summary>
    private static void ApplyDbConnectionToSettings(Dictionary<DatabaseConnectionParameter, string> parameters)
    {
      Console.WriteLine("Applying installed database connection parameters to user settings");
      foreach (var paramSettingPair in SFConstants.SatelliteDbConParams)
      {
        // The dictionary comes from GetCurrentDbConnection, which is built from the same pairs, so
        // every key looked up here is present.
        Settings.Default[paramSettingPair.Value] = parameters[paramSettingPair.Key];
      }
    }
    #endregion
    /// <summary>
    /// Registers the shared database's methods as static delegates on the image, HTML fragment and
    /// container classes, which fetch their data through them. This must happen before any
    /// SatelliteImage or HtmlFragmentBuilder is created. The null arguments leave those slots
    /// unset.
    /// </summary>
    private void SetDatabaseDelegates()
    {
      var db = SingleFeederDB.DB;
      SatelliteImage.SetDatabaseDelegates(new SFImageBase.GetSharedPictureDirectoryDelegate(db.GetSharedPictureDirectory),
             new SFImageBase.GetPictureFileCrc32Delegate(db.GetPictureFileCrc32),
             new SFImageBase.RegisterPictureFileDelegate(db.RegisterPictureFile),
             new SFImageBase.GetPictureNameByPictureSetDelegate(db.GetPictureNameByPictureSet),
             new SFImageBase.GetPictureIdDelegate(db.GetPictureId),
             new SFImageBase.GetPictureFormatDataDelegate(db.GetPictureFormatData),
             new SFImageBase.GetOriginalPictureDataIntoStreamDelegate(db.GetOriginalPictureData),
             new SFImageBase.GetDatabaseIdDelegate(db.GetDatabaseId));

      HtmlFragmentBuilder.SetDatabaseDelegates(db.GetDOCXClipboardHTML, db.GetLinkFilenamesOfDOCXDocument, db.GetDOCXLinkFileData);
      MIFContainerBase.SetDatabaseDelegates(null, db.GetFramemakerDocumentClipboardXml, null, null, db.GetAllPictureIdsAndCRCs, db.GetAllPictureIdsAndLanguages, db.GetDatabaseId,null, null);
    }
    #region Listener Events
    /// <summary>
    /// While the window is hidden, the hotkey shows it, and ToggleShow captures the client window.
    /// While it is shown, the hotkey re-targets: the current foreground window becomes the client
    /// and names the title. If the satellite itself is in front, the user is told to click the
    /// editor first.
    /// </summary>
    private void listener_HotkeyShowPress(object sender, EventArgs e)
    {
      try
      {
        if (!Showing)
        {
          ToggleShow(true);
          // Activating while the number check is pending lets satelliteWindow_Activated open its
          // dialog.
          if (showNumbersTri == true)
          {
            this.Activate();
          }
        }
        else
        {
          RestoreIfMinimized();

          satelliteWindowHandle = new WindowInteropHelper(this).Handle;

          clientWindowHandle = GetForegroundWindow();

          if (clientWindowHandle == satelliteWindowHandle)
          {
            MessageBox.Show(string.Format(SharedTextResources.SFSatelliteMainWindow_msgClickTextEditor_Format, keyStrokeString()),
            SharedTextResources.SFSatelliteMainWindow_msgClickTextEditor_Format_Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            // Returning here skips the TextBoxInput reset, so a typed search survives this
            // message.
            return;
          }
          else
          {
            ApplyClientWindowName(clientWindowHandle);
          }
        }
        TextBoxInput = false;
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void RestoreIfMinimized()
    {
      if (this.WindowState == WindowState.Minimized)
        this.WindowState = WindowState.Normal;
    }

    /// <summary>
    /// Empties the search text, both result collections, the document list, the preselected
    /// document and the paragraph preview.
    /// </summary>
    void listener_AfterReset(object sender, EventArgs e)
    {
      try
      {
        SearchText = string.Empty;
        if (searchResults != null) searchResults.Clear();
        searchResultsObs.Clear();
        ClearDocuments();
        ClearPreSelectedDocument();
        lbParagraphs.Items.Clear();
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    /// <summary>
    /// An empty array is used rather than null. ShowParagraphsForDocument(null) also sets the
    /// highlight pair to {0,0} and disables the previous, next and document buttons.
    /// </summary>
    private void ClearDocuments()
    {
      searchResultsUC.DocumentItemsSource = new string[0];
      ShowParagraphsForDocument(null);
    }

    void listener_TextCaptured(object sender, EventArgs e)
    {
      // Captured text is dropped while the window is hidden or while the user is typing, so it
      // never overwrites typed text.
      if (!TextBoxInput && Showing)
      {
        RestoreIfMinimized();
        SearchText = listener.CapturedText;
        RestartSearchTimer();
      }
    }

    /// <summary>
    /// Stopping and restarting makes the search run 300 ms after the last change. For example,
    /// keystrokes at 0, 100 and 250 ms lead to a single search at about 550 ms.
    /// </summary>
    private void RestartSearchTimer()
    {
      if (searchTimer.IsEnabled)
      {
        searchTimer.Stop();
      }

      searchTimer.Start();
    }

    #endregion
    #region Window

    /// <summary>
    /// Restores the Window Position and Sizing from the last hiding of the window.
    /// </summary>
    private void RestoreWindowPositionAndSizing()
    {
      try
      {
        double left = Settings.Default.WindowLeft;
        double top = Settings.Default.WindowTop;
        if (left <= SystemParameters.VirtualScreenWidth && top <= SystemParameters.VirtualScreenHeight)
        {
          this.Left = left;
          this.Top = top;
        }
        double width = Settings.Default.WindowWidth;
        double height = Settings.Default.WindowHeight;
        if (width <= SystemParameters.VirtualScreenWidth && height <= SystemParameters.VirtualScreenHeight)
        {
          this.Width = width;
          this.Height = height;
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    /// <summary>
    /// Buffers the Window Position and Sizing for the next showing of the window.
    /// </summary>
    private void BufferWindowPositionAndSizing()
    {
      // Called on every close, whether the window hides or quits, so the next show or next start
      // restores this placement.
      App.DoNotRestorePosition = false;
      Settings.Default.WindowLeft = this.Left;
      Settings.Default.WindowTop = this.Top;
      Settings.Default.WindowWidth = this.Width;
      Settings.Default.WindowHeight = this.Height;
      Settings.Default.Save();
    }
    #endregion
    #region Notify Icon
    /// <summary>
    /// Builds the hint from the modifier flags in a fixed order. For example, the first and third
    /// flags set with "F9" selected give "Strg + Shift + F9". The spaces are then replaced with
    /// non-breaking ones so the combination is not wrapped.
    /// </summary>
    private String keyStrokeString()
    {

      String s = "";

      if (Settings.Default.StrgNeeded) s = s + "Strg + ";
      if (Settings.Default.AltNeeded) s = s + "Alt + ";
      if (Settings.Default.ShiftNeeded) s = s + "Shift + ";
      if (Settings.Default.AltGrNeeded) s = s + "AltGr + ";
      s = s + Settings.Default.SelectedFKey;

      s = s.Replace(" ", SFConstants.NonBreakingSpace);

      return s;
    }
    /// <summary>
    /// The context menu offers open, settings and quit. The default open item shares its handler
    /// with double-clicking the icon, and the balloon tip stays up to 5000 ms.
    /// </summary>
    private void InitTrayIcon(bool showBalloonTip)
    {
      try
      {
        var hotKeyString = keyStrokeString();

        nIcon.Text = SharedTextResources.Satellite_ProgramName;
        nIcon.Icon = Properties.Resources.Logo;
        nIcon.Visible = true;

        
        if(showBalloonTip)
          nIcon.ShowBalloonTip(5000, SharedTextResources.SFSatelliteMainWindow_BalloonTip_Format_Title, 
            string.Format(SharedTextResources.SFSatelliteMainWindow_BalloonTip_Format, hotKeyString), System.Windows.Forms.ToolTipIcon.Info);

        mItemShow = new System.Windows.Forms.MenuItem() { Text = SharedTextResources.Open, DefaultItem = true };
        mItemShow.Click += new EventHandler(nIcon_DoubleClick);

        System.Windows.Forms.MenuItem itemSettings = new System.Windows.Forms.MenuItem() { Text = SharedTextResources.Settings };
        itemSettings.Click += new EventHandler(itemSettings_Click);

        System.Windows.Forms.MenuItem mItemClose = new System.Windows.Forms.MenuItem() { Text = SharedTextResources.Quit };
        mItemClose.Click += new EventHandler(itemShutdown_Click);

        System.Windows.Forms.ContextMenu menu = new System.Windows.Forms.ContextMenu();
        menu.MenuItems.AddRange(
            new System.Windows.Forms.MenuItem[] { mItemShow, itemSettings, mItemClose });
        nIcon.ContextMenu = menu;
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    private void DisposeTrayIcon()
    {
      // The icon is hidden before disposal so it leaves the notification area straight away.
      nIcon.Visible = false;
      nIcon.Dispose();
    }
    /// <summary>
    /// The settings dialog is modal and is owned by this window only while the window is shown.
    /// Results are reloaded afterwards only if the window is visible and the database or language
    /// settings changed.
    /// </summary>
    private void itemSettings_Click(object sender, EventArgs e)
    {
      var formSettings = new SatelliteSettings(this, true);
      if (Showing)
      {
        formSettings.Owner = this;
      }
      formSettings.ShowDialog();
      if (Showing && (formSettings.DatabaseSettingsChanged || formSettings.LanguageSettingsChanged))
      {
        DatabaseChanged();
      }
    }
    private void itemShutdown_Click(object sender, EventArgs e)
    {
      // Goes through the same quit path as the shutdown button, with null event arguments.
      buttonShutdown_Click(sender, null);
    }
    private void nIcon_DoubleClick(object sender, EventArgs e)
    {
      ToggleShow(true);
    }
    #endregion
    #region EventTriggers
    /// <summary>
    /// Handed to the sender; returns true only while the stored client window is still the
    /// foreground window.
    /// </summary>
    public bool CheckClientWindow()
    {
      return clientWindowHandle == GetForegroundWindow();
    }

    public bool BringClientWindowToTop()
    {
      return BringWindowToTop(clientWindowHandle);
    }

    #endregion
    #region Events
    private void buttonReset_Click(object sender, RoutedEventArgs e)
    {
      tbSearch.Focus();
      TextBoxInput = false;
      listener.Reset();
    }

    /// <summary>
    /// The buffer gets one extra character because GetWindowText counts the terminating null in
    /// nMaxCount. The client's title is then placed into the window title format.
    /// </summary>
    private void ApplyClientWindowName(IntPtr pointer)
    {
      int length = GetWindowTextLength(pointer);
      StringBuilder sb = new StringBuilder(length + 1);

      GetWindowText(pointer, sb, sb.Capacity);
      Title = string.Format(SharedTextResources.Satellite_BaseTitle, sb);
    }

    /// <summary>
    /// Does nothing when the requested state equals Showing. If the connection test fails, the
    /// settings dialog opens and the window stays hidden. On success, a fresh FullTextSearch
    /// sharing the ignore set is created and the listener is reset. Unless doNotFocus is set, the
    /// current foreground window is stored as the client.
    /// </summary>
    private void ToggleShow(bool showing, bool doNotFocus = false)
    {
      try
      {
        if (Showing != showing)
        {
          if (showing)
          {
            bool serverConnected;
            WorkingConnection = SingleFeederDB.DB.TestConnection(out serverConnected);
            if (WorkingConnection)
            {
              Guid id = SingleFeederDB.DB.GetDatabaseId(false);
              if (id != databaseId)
              {
                databaseId = id;
                // A new database starts with no ignored documents, because document ids from the
                // previous one would not apply.
                ignoreDocumentIds = new HashSet<int>();

                CheckLanguagesAvailable();
              }
              SeperationTester.Refresh(this);
              search = new FullTextSearch(this, ignoreDocumentIds);
              listener.Reset();
              if (!doNotFocus)
              {
                clientWindowHandle = GetForegroundWindow();
                ApplyClientWindowName(clientWindowHandle);
              }
              ShowInTaskbar = showing;
              SetKeyStrokeInfo();
              Visibility = showing ? Visibility.Visible : Visibility.Hidden;
              PrepareShowNumbersTri();
              // Showing is set last, after the window is visible and prepared, so captured text is
              // only accepted from then on.
              Showing = showing;
            }
            else
            {
              var settings = new SatelliteSettings(this, serverConnected);
              settings.ShowDialog();
            }
          }
          else
          {
            // Hiding forgets the client, so a double-click cannot send until the window is shown
            // again.
            clientWindowHandle = IntPtr.Zero;
            if (!shutdown)
            {
              Hide();
              showing = false;
            }
            Showing = showing;
            Visibility = showing ? Visibility.Visible : Visibility.Hidden;
            ShowInTaskbar = showing;
          }

        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    /// <summary>
    /// Falls back to the database's base language for each setting whose language the database
    /// lacks, saving after each change.
    /// </summary>
    private void CheckLanguagesAvailable()
    {
      var languages = SingleFeederDB.DB.GetAllLanguages();
      if (!CheckLanguageAvailable(Settings.Default.SearchLanguage, languages))
      {
        Settings.Default.SearchLanguage = languages.GetBaseLanguageShort();
        Settings.Default.Save();
      }
      if (!CheckLanguageAvailable(Settings.Default.OutputLanguage, languages))
      {
        Settings.Default.OutputLanguage = languages.GetBaseLanguageShort();
        Settings.Default.Save();
      }
    }

    /// <summary>
    /// Checks whether a language, contained in the settings, is contained in the list of Languages in the database
    /// </summary>
    /// <param name="languageShort">The Language to check</param>
    /// <param name="languages">The list of languages from the database</param>
    /// <returns>Whether the language is contained in the database</returns>
    private bool CheckLanguageAvailable(string languageShort, List<LanguageWrapper> languages)
    {
      // Uses an exact string comparison, and an empty language list yields false.
      return languages.Any(lang => lang.LanguageShort == languageShort);
    }

    private void SetKeyStrokeInfo()
    {
      this.tbKeyStroke.Text = string.Format(SharedTextResources.SFSatelliteMainWindow_Hint02_Format, keyStrokeString());
    }
    /// <summary>
    /// The close is cancelled unless a quit was requested, so closing the window hides it to the
    /// tray. The placement is saved in both cases, and the tray icon is disposed only on quit.
    /// </summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      BufferWindowPositionAndSizing();
      e.Cancel = !shutdown;
      if (shutdown)
      {
        DisposeTrayIcon();
      }
      ToggleShow(false);
    }
    private void SearchResultTextBlock_MouseDown(object sender, MouseButtonEventArgs e)
    {
      TextBlock tbSender;
      // The conditions short-circuit in order, so the foreground switch is only attempted for a
      // double-click on a TextBlock while a client is known, and text is sent only if the switch
      // succeeds.
      if (e.ClickCount == 2 && clientWindowHandle != IntPtr.Zero && (tbSender = sender as TextBlock) != null && SetForegroundWindow(clientWindowHandle))
      {
        SendTextToClient(tbSender);
        e.Handled = true;
      }
    }
    /// <summary>
    /// A single block whose Tag is a SearchResult sends that translation, and its null paragraph
    /// entry is then ignored. Otherwise every Tag must be a ParagraphSearchResult. An empty array
    /// also passes, since 0 equals 0, and sends an empty paragraph list.
    /// </summary>
    private void SendTextToClient(params TextBlock[] textblocks)
    {
      try
      {
        SearchResult searchResult = null;
        if (textblocks.Length == 1)
        {
          searchResult = (textblocks[0].Tag as SearchResult);
        }
        List<ParagraphSearchResult> paragraphSearchResults = textblocks.Select(tb => tb.Tag as ParagraphSearchResult).ToList();

        if (searchResult != null || paragraphSearchResults.Count == paragraphSearchResults.Count(result => result != null))
        {
          SendTextToClient(searchResult, null, null, paragraphSearchResults);
        }
        else if (searchResult == null && paragraphSearchResults.Count > 0)
        {
          Console.WriteLine("At least one ParagraphSearchResult object is null. Please check TextBlock.Tag");
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    /// <summary>
    /// Handles three shapes of input. A paragraph list is sorted and sent as paragraphs. A search
    /// result whose paragraph style has a positive TranslationSetId becomes one paragraph. Any
    /// other search result becomes a series of spans or a single plain span. Both the fragment
    /// builder and the container receive the same parent and elements.
    /// </summary>
    private void SendTextToClient(SearchResult searchResult = null, SearchResultParagraphStyle paragraphStyle = null, List<SearchResultSpanStyle> spanStyles = null, List<ParagraphSearchResult> paragraphSearchResults = null)
    {
      try
      {
        DocumentSearchResult parent = null;
        HtmlElement[] paragraphs = null;
        if (searchResult == null && paragraphSearchResults != null)
        {
          // The comparer orders the paragraphs, so the selection order does not matter. The parent
          // is the first non-null parent found in that order.
          paragraphSearchResults.Sort(new ParagraphSearchResultComparer());
          paragraphs = paragraphSearchResults.Select(result => new SatelliteParagraph(result)).ToArray();
          parent = paragraphSearchResults.Where(result => result.Parent != null).Select(result => result.Parent).FirstOrDefault();
          if (parent == null)
          {
            Console.WriteLine("parent DocumentSearchResult of ParagraphSearchResult is null.");
          }
        }
        else if (searchResult != null)
        {
          // With no style supplied, the first style with a latent style name is preferred, then
          // the first with a style name. If neither exists, paragraphStyle stays null.
          if (searchResult.ParagraphStyles != null && searchResult.ParagraphStyles.Count > 0 && paragraphStyle == null)
          {
            paragraphStyle = searchResult.ParagraphStyles.FirstOrDefault(stl => !string.IsNullOrEmpty(stl.ParagraphLatentStyleName));
            if (paragraphStyle == null)
            {
              paragraphStyle = searchResult.ParagraphStyles.FirstOrDefault(stl => !string.IsNullOrEmpty(stl.ParagraphStyleName));
            }
          }

          if (spanStyles == null)
          {
            if (paragraphStyle != null)
            {
              // Span style sets are keyed by translation set id, and a missing key gives an empty
              // list.
              if (!searchResult.SpanStyles.TryGetValue(paragraphStyle.TranslationSetId, out spanStyles))
              {
                spanStyles = new List<SearchResultSpanStyle>();
              }
            }
            else
            {
              // On an empty dictionary, FirstOrDefault yields a default pair whose Value is null,
              // which the next check turns into an empty list.
              spanStyles = searchResult.SpanStyles != null ? searchResult.SpanStyles.FirstOrDefault().Value : null;
              if (spanStyles == null)
              {
                spanStyles = new List<SearchResultSpanStyle>();
              }
            }
          }


          List<ParagraphSearchResultPart> parts = null;
          // Parts are built only from a non-empty span style list, which guarantees
          // spanStyles.First() below has an element.
          if (spanStyles != null && spanStyles.Count > 0)
          {
            parts = ParagraphSearchResultPart.ListFromSpanStyle(spanStyles, searchResult);
          }

          if (paragraphStyle != null && paragraphStyle.TranslationSetId > 0)
          {
            if (parts == null)
            {
              // With no span parts, the whole output text becomes one part, carrying the not-found
              // flag returned by GetOutputText.
              bool notFound = false;
              var text = searchResult.GetOutputText(ref notFound);
              parts = new List<ParagraphSearchResultPart>() { 
                  new ParagraphSearchResultPart()
                  {
                    SpanId = searchResult.SpanId,
                    Text = text,
                    TranslationSetId = paragraphStyle.TranslationSetId,
                    IsNotFound = notFound
                  }
                };
            }
            // FrameMaker document ids above zero mark the paragraph as MIF. The parent carries
            // both document ids of the style.
            var paragraphResult = new ParagraphSearchResult()
            {
              IsMIF = paragraphStyle.FrameMakerDocumentId > 0,
              ParagraphUnique = paragraphStyle.ParagraphUnique,
              LatentStyleName = paragraphStyle.ParagraphLatentStyleName,
              DisplayStyleName = paragraphStyle.ParagraphDisplayStyleName,
              StyleName = paragraphStyle.ParagraphStyleName,
              IsNumberedHeading = paragraphStyle.IsNumberedHeading,
              Parts = parts
            };
            paragraphs = new HtmlElement[] { new SatelliteParagraph(paragraphResult) };
            parent = new DocumentSearchResult() { DOCXDocumentId = paragraphStyle.DocxDocumentId, FrameMakerDocumentId = paragraphStyle.FrameMakerDocumentId };
          }

          // A missing or non-positive style id with span parts yields one span per part, with the
          // parent's DOCX id taken from the first span style.
          if ((paragraphStyle == null || paragraphStyle.TranslationSetId <= 0) && parts != null)
          {
            parent = new DocumentSearchResult() { DOCXDocumentId = spanStyles.First().DocxDocumentId };
            paragraphs = parts.Select(part => new SatelliteSpan(part.Text, false)
            {
              ClassName = part.StyleName,
              FieldCode = part.FieldCode,
              FieldValue = part.FieldValue,
              IsNotFound = part.IsNotFound
            }).ToArray();
          }
          else if (paragraphStyle == null || paragraphStyle.TranslationSetId <= 0)
          {
            bool notFound = false;
            paragraphs = new HtmlElement[] { new SatelliteSpan(searchResult.GetOutputText(ref notFound), true) { IsNotFound = notFound } };
          }
        }

        // When both the search result and the paragraph list are null, parent and paragraphs are
        // null here.
        var fragmentBuilder = new HtmlFragmentBuilder(parent, paragraphs);
        var container = new SatelliteMIFContainer(parent, paragraphs);

        sender.SendToClient(fragmentBuilder, container);
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void sender_Sent(object sender, EventArgs e)
    {
      // Clears the typing flag so the next captured text is accepted again, then resets the
      // listener.
      TextBoxInput = false;
      listener.Reset();
    }
    private void buttonUpdate_Click(object sender, RoutedEventArgs e)
    {
      UpdateTexts();
    }
    private void UpdateTexts()
    {
      if (search != null)
      {
        search.Update();
      }
    }
    /// <summary>
    /// Resetting the flag to null makes PrepareShowNumbersTri consult the validator again. The
    /// picture tree reloads now only if its tab is open, and otherwise on the next selection of
    /// that tab.
    /// </summary>
    private void DatabaseChanged()
    {
      showNumbersTri = null;
      PrepareShowNumbersTri();
      UpdateTexts();
      if(TabPictures.IsSelected)
        LoadPictureTreeview();
    }

    private void buttonShutdown_Click(object sender, RoutedEventArgs e)
    {
      // shutdown is set before Close so that Window_Closing lets the close proceed and disposes
      // the tray icon.
      shutdown = true;
      Close();
      System.Windows.Forms.Application.Exit();
    }
    private void timer_Tick(object sender, EventArgs e)
    {
      System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
      if (timer != null)
      {
        // Disabling first makes every timer one-shot.
        timer.IsEnabled = false;
        if (sender == searchTimer)
        {
          SearchAsync();
        }
        else if (timer == scrollTimer)
        {
          // The scroll timer's Tag holds either a document to scroll to in the user control or a
          // paragraph TextBlock in lbParagraphs. Only scrolling to a document clears
          // scrollingEnabled.
          DocumentSearchResult doc = scrollTimer.Tag as DocumentSearchResult;
          if (doc != null)
          {
            searchResultsUC.ScrollToDocument(doc);
            scrollingEnabled = false;
          }
          else
          {
            TextBlock tb = scrollTimer.Tag as TextBlock;
            if (tb != null)
            {
              lbParagraphs.ScrollIntoView(tb);
            }
          }
        }
        else if (timer == focusTimer)
        {
          tbSearch.Focus();
        }
      }
    }
    #endregion
    #region SearchMethods
    /// <summary>
    /// At least one of the three buttons must be checked. The first checked one in the array order
    /// wins.
    /// </summary>
    private SearchCombination getSelectedSearchCombination()
    {
      var activeRadioButton = SearchCombinationRadioButtons.First(rb => rb.IsChecked.Value);
      return (SearchCombination)activeRadioButton.Tag;
    }
    /// <summary>
    /// The worker is created once and reused. A request made while it is busy is dropped, and
    /// bgwSearch_RunWorkerCompleted catches up when the text has changed. The window stays disabled
    /// until the search completes.
    /// </summary>
    private void SearchAsync()
    {
      try
      {
        if (bgwSearch == null)
        {
          bgwSearch = new BackgroundWorker();
          bgwSearch.DoWork += bgwSearch_DoWork;
          bgwSearch.RunWorkerCompleted += bgwSearch_RunWorkerCompleted;
        }

        if (!bgwSearch.IsBusy && ValidateSearchText())
        {
          IsEnabled = false;
          bgwSearch.RunWorkerAsync(new SearchArguments()
          {
            Text = SearchText,
            Combination = getSelectedSearchCombination()
          });
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private bool ValidateSearchText()
    {
      // Rejects exactly one character. For example, null and "" pass, "a" fails and "ab" passes.
      return SearchText == null || SearchText.Length != 1;
    }

    /// <summary>
    /// Runs on the worker thread: searchResults is replaced there, and every change to the
    /// displayed collection is marshalled through the dispatcher, one Invoke per result. Exceptions
    /// are logged, leaving e.Result null.
    /// </summary>
    void bgwSearch_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        SearchArguments args = e.Argument as SearchArguments;
        if (args != null)
        {
          searchResults = search.Search(args.Text, args.Combination);
          System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { searchResultsObs.Clear(); }));
          foreach (SearchResult res in searchResults.Where(res => !res.Ignore))
          {
            AddSearchResult(res);
          }
          
          // The count checks the full list, so the placeholder only appears when the search
          // returned nothing; if every result is ignored, the view is left empty instead.
          if (searchResults.Count == 0)
          {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { ClearDocuments(); }));
            AddSearchResult(SearchResult.Empty);
          }
          e.Result = args;
        }
        else
        {
          Console.WriteLine("bgwSearch_DoWork: SearchArguments are NULL");
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void AddSearchResult(SearchResult result)
    {
      System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { searchResultsObs.Add(result); }));
    }

    /// <summary>
    /// If the text changed during the search and is still valid, the search runs again and the
    /// window stays disabled. For example, if "ho" was searched while the user typed "hou", the
    /// skipped request is made up here. Otherwise the window is re-enabled, and the box is
    /// refocused if the user was typing.
    /// </summary>
    void bgwSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      SearchArguments searchArguments = e.Result as SearchArguments;
      if (searchArguments != null && searchArguments.Text != SearchText && ValidateSearchText())
      {
        SearchAsync();
      }
      else
      {
        if (TextBoxInput)
        {
          FocusTextbox();
        }
        IsEnabled = true;
      }
    }

    /// <summary>
    /// The 100 ms focus timer fires after the completion handler has set IsEnabled back to true, so
    /// focus lands on an enabled box.
    /// </summary>
    private void FocusTextbox()
    {
      if (!focusTimer.IsEnabled)
      {
        focusTimer.Start();
      }
    }
    #endregion
    #region Translation ListView Events
    private void TranslationItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      // Once the translation containers exist, the document list is rebuilt with no highlighted
      // span (-1).
      if (((ItemContainerGenerator)sender).Status == GeneratorStatus.ContainersGenerated)
      {
        BindDocumentResults(-1);
      }
    }
    private void searchResultsUC_TranslationItemContainerItemsChanged(object sender, ItemsChangedEventArgs e)
    {
      // Triggers the same rebuild when the change reports zero items while the full result list is
      // not empty.
      if (e.ItemCount == 0 && searchResults != null && searchResults.Count > 0)
      {
        BindDocumentResults(-1);
      }
    }

    /// <summary>
    /// Only reacts when the mouse enters. The tooltip is shown only when the text is wider than the
    /// left column, that is, when it is cut off.
    /// </summary>
    private void TextBlock_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var val = (bool)e.NewValue;
      if (!val)
      {
        return;
      }
      TextBlock tb = (TextBlock)sender;
      bool showTooltip = tb.ActualWidth > searchResultsUC.ItemWidthLeft;
      ((ToolTip)tb.ToolTip).Visibility =  showTooltip ? Visibility.Visible : Visibility.Collapsed;
    }

    private void searchResultsUC_SelectionChangingButtons(object sender, SelectionChangingButtonsEventArgs e)
    {
      var searchResult = searchResultsUC.SelectedTranslationItem as SearchResult;
      // The first button needs a selected result with a positive SpanId. The second needs exactly
      // one positive-SpanId result among all selected items.
      e.EnableButton1 = searchResult != null && searchResult.SpanId > 0;
      e.EnableButton2 = searchResultsUC.SelectedTranslationItems.OfType<SearchResult>().Count(res => res.SpanId > 0) == 1;
    }

    private void searchResultsUC_TranslationSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      SearchResult result = e.AddedItems.OfType<SearchResult>().FirstOrDefault();
      if (result != null)
      {
        BindDocumentResults(result.SpanId);
      }
    }
    /// <summary>
    /// Rebuilds the document list only when the search reports it is needed or an ignore toggle
    /// forced it. The previously selected document is forgotten if it is no longer in the new list.
    /// Setting scrollingEnabled allows one automatic scroll once the new containers are generated.
    /// </summary>
    private void BindDocumentResults(int highlightSpanId)
    {
      try
      {
        if (search.GetDocumentsNecessary(highlightSpanId) || ignoreChanged)
        {
          ignoreChanged = false;
          List<DocumentSearchResult> documents = search.GetDocumentsForSpans(searchResults.ToList(), highlightSpanId);
          DocumentSearchResult prevDocResult = GetPreSelectedDocument();
          if(prevDocResult != null
            && documents.FirstOrDefault(res => res.DocumentId == prevDocResult.DocumentId) == null)
          {
            ClearPreSelectedDocument();
          }

          scrollingEnabled = true;
          searchResultsUC.DocumentItemsSource = documents;
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    #endregion
    #region Document ListView Events
    private void FilterSearchResults(DocumentSearchResult documentResult)
    {
      try
      {
        // Skipped while the worker runs, because the worker is filling the same collection. A null
        // document shows every result that is not ignored.
        if (bgwSearch == null || !bgwSearch.IsBusy)
        {
          SearchResult preSelectedSearchResult = searchResultsUC.SelectedTranslationItem as SearchResult;
          searchResultsObs.Clear();
          foreach (var result in searchResults.Where(result => !result.Ignore && (documentResult == null || documentResult.ContainedSpanIds.Contains(result.SpanId))))
          {
            searchResultsObs.Add(result);
          }
          // The previous translation selection is restored only if it survived the filter.
          if (preSelectedSearchResult != null && searchResultsObs.Contains(preSelectedSearchResult))
          {
            searchResultsUC.SelectedTranslationItem = preSelectedSearchResult;
          }
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    /// <summary>
    /// The preselected document is stored in the user control's Tag, so it survives rebinding the
    /// document list.
    /// </summary>
    private DocumentSearchResult GetPreSelectedDocument()
    {
      return searchResultsUC.Tag as DocumentSearchResult;
    }

    private void ClearPreSelectedDocument()
    {
      searchResultsUC.Tag = null;
    }

    private void SetPreSelectedDocument(DocumentSearchResult doc)
    {
      searchResultsUC.Tag = doc;
    }

    /// <summary>
    /// After the document containers are built, the preselected document is matched by DocumentId,
    /// because rebinding creates new instances. If it is missing, the selection becomes null and
    /// the paragraphs are left as they were. The first highlighted document is then scheduled for
    /// one scroll if scrolling is still allowed.
    /// </summary>
    private void DocumentItemContainerGenerator_StatusChanged(object sender, EventArgs e)
    {
      try
      {
        if (((ItemContainerGenerator)sender).Status == GeneratorStatus.ContainersGenerated)
        {
          DocumentSearchResult firstDocument;
          DocumentSearchResult pre = GetPreSelectedDocument();
          if (pre != null)
          {
            firstDocument = searchResultsUC.DocumentItems.OfType<DocumentSearchResult>().FirstOrDefault(item => pre.DocumentId == item.DocumentId);
          }
          else
          {
            firstDocument = searchResultsUC.DocumentItems.OfType<DocumentSearchResult>().FirstOrDefault();
          }


          searchResultsUC.SelectedDocumentItem = firstDocument;
          if (firstDocument != null)
          {
            ShowParagraphsForDocument(firstDocument);
          }

          DocumentSearchResult firstDocWithHighlight = searchResultsUC.DocumentItems.OfType<DocumentSearchResult>().FirstOrDefault(item => item.Highlight);
          if(firstDocWithHighlight != null)
          {
            if (!scrollTimer.IsEnabled && scrollingEnabled)
            {
              scrollTimer.Tag = firstDocWithHighlight;
              scrollTimer.IsEnabled = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    private void searchResultsUC_DocumentSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      // Deselecting leaves no added item, so null is passed, which clears the preview and shows
      // all results again.
      DocumentSearchResult result = e.AddedItems.OfType<DocumentSearchResult>().FirstOrDefault();
      ShowParagraphsForDocument(result);
      FilterSearchResults(result);
    }
    /// <summary>
    /// Builds one wrapped TextBlock per paragraph, with search spans in bold. Paragraphs that
    /// contain a search span are numbered from 1 in HighlightIndex. For example, with three
    /// paragraphs where the first and third hold spans, they get indexes 1 and 2, the Tag becomes
    /// {0, 2}, and the final scroll moves to index 1.
    /// </summary>
    private void ShowParagraphsForDocument(DocumentSearchResult item)
    {
      try
      {
        lbParagraphs.Items.Clear();

        int ctHighlightSpans = 0;

        searchResultsUC.DocumentButtonIsEnabled = false;

        if (item != null)
        {
          SetPreSelectedDocument(item);
          if (item.HasExternalDocument)
          {
            searchResultsUC.DocumentButtonIsEnabled = true;
            searchResultsUC.DocumentButtonTag = item;

            if (item.FrameMakerDocumentId > 0)
            {
              searchResultsUC.DocumentButtonCaption = SharedTextResources.SFSatelliteMainWindow_OpenMIF;
            }
            else if(item.DOCXDocumentId > 0)
            {
              searchResultsUC.DocumentButtonCaption = SharedTextResources.SFSatelliteMainWindow_OpenDocx;
            }
          }

          SearchResult result = searchResultsUC.SelectedTranslationItem as SearchResult;
          if (result != null)
          {
            var paragraphs = search.GetParagraphsOfDocument(item, result);
            if (paragraphs.Count == 0)
            {
              // The placeholder is a plain string, which the TextBlock filters in
              // ScrollToParagraphResult and lbParagraphs_SelectionChanged skip.
              lbParagraphs.Items.Add(SharedTextResources.SFSatelliteMainWindow_NoPreview);
            }

            foreach (ParagraphSearchResult paragraph in paragraphs)
            {
              TextBlock block = new TextBlock()
              {
                Tag = paragraph,
              };
              block.MouseLeftButtonDown += paraTextBlock_MouseLeftButtonDown;
              bool hasSpan = paragraph.Parts.Count(part => part.IsSearchSpan) > 0;

              foreach (ParagraphSearchResultPart part in paragraph.Parts)
              {
                String text = part.Text;

                if (part.IsSearchSpan)
                {
                  block.Inlines.Add(new Run(text)
                  {
                    FontWeight = FontWeights.Bold
                  });
                }
                else
                {
                  block.Inlines.Add(text);
                }
              }
              if (hasSpan)
              {
                paragraph.HighlightIndex = ++ctHighlightSpans;
              }
              block.TextWrapping = TextWrapping.Wrap;
              block.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
              block.Margin = new Thickness(3.0, 0, 3.0, 0);
              lbParagraphs.Items.Add(block);
            }
          }
        }
        // The Tag pair is {current index, count of highlighted paragraphs}. With no document it is
        // {0, 0}, which disables navigation.
        lbParagraphs.Tag = new int[] { 0, ctHighlightSpans };
        btnPrev.IsEnabled = btnNext.IsEnabled = ctHighlightSpans > 0;

        ScrollToParagraphResult(true);
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void paraTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      TextBlock tb;
      if (e.ClickCount > 1 && (tb = sender as TextBlock) != null)
      {
        SendTextToClient(tb);
      }
    }
    private void btnPrev_Click(object sender, RoutedEventArgs e)
    {
      ScrollToParagraphResult(false);
    }

    private void btnNext_Click(object sender, RoutedEventArgs e)
    {
      ScrollToParagraphResult(true);
    }

    /// <summary>
    /// Steps through the highlighted paragraphs with wrap-around. For example, with a count of 3,
    /// next from 3 goes to 1 and previous from 1 goes to 3. If a scroll is already pending, its
    /// earlier target is kept.
    /// </summary>
    private void ScrollToParagraphResult(bool next)
    {
      try
      {
        var indexInfo = lbParagraphs.Tag as int[];
        if (indexInfo != null && indexInfo[1] > 0)
        {
          if (next)
          {
            indexInfo[0]++;
            if (indexInfo[0] > indexInfo[1])
            {
              indexInfo[0] = 1;
            }
          }
          else
          {
            indexInfo[0]--;
            if (indexInfo[0] < 1)
            {
              indexInfo[0] = indexInfo[1];
            }
          }

          TextBlock firstHighlightedParagraph = lbParagraphs.Items.OfType<TextBlock>()
                  .First(tb => tb.Tag is ParagraphSearchResult
                    && ((ParagraphSearchResult)tb.Tag).HighlightIndex == indexInfo[0]);
          firstHighlightedParagraph.Focus();
          if (!scrollTimer.IsEnabled)
          {
            scrollTimer.Tag = firstHighlightedParagraph;
            scrollTimer.IsEnabled = true;
          }
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void OpenDocument_Click(object sender, RoutedEventArgs e)
    {
      DocumentSearchResult result = null;
      try
      {
        // The sender is either the user control, which supplies the document through its button
        // Tag, or a context MenuItem whose Tag is the document.
        if ((searchResultsUC.Equals(sender) && (result = searchResultsUC.DocumentButtonTag as DocumentSearchResult) != null)
          || ((sender as System.Windows.Controls.MenuItem) != null && (result = ((sender as System.Windows.Controls.MenuItem).Tag as DocumentSearchResult)) != null))
        {
          // The wait cursor and disabled window last until bgwOpenDocument_RunWorkerCompleted
          // calls Completed.
          PleaseWait();
          BackgroundWorker bgw = new BackgroundWorker();
          bgw.DoWork += bgwOpenDocument_DoWork;
          bgw.RunWorkerCompleted += bgwOpenDocument_RunWorkerCompleted;
          bgw.RunWorkerAsync(result);
        }
        else
        {
          FGMessageBox.Show(SharedTextResources.SFSatelliteMainWindow_msgOpeningError,
          null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void PleaseWait()
    {
      IsEnabled = false;
      System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
    }

    private void Completed()
    {
      System.Windows.Input.Mouse.OverrideCursor = null;
      IsEnabled = true;
    }

    /// <summary>
    /// Runs on the worker thread. A DOCX document is fetched as bytes and opened. Otherwise, a
    /// FrameMaker document is written by the database to the temporary path passed by reference and
    /// opened through the shell. If neither succeeds, an error message is shown.
    /// </summary>
    void bgwOpenDocument_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        DocumentSearchResult result = e.Argument as DocumentSearchResult;
        if (result != null && result.HasExternalDocument)
        {
          byte[] buffer = null;
          string path = null;
          if (result.DOCXDocumentId > 0 && SingleFeederDB.DB.GetDOCXDocumentOriginalData(result.DOCXDocumentId, out path, out buffer))
          {
            SatelliteHelper.OpenDocumentBytes(buffer, path);
            return;
          }
          path = TempFileManager.GetTempPath();
          if (result.FrameMakerDocumentId > 0 && SingleFeederDB.DB.GetFramemakerOriginalDocument(result.FrameMakerDocumentId, ref path))
          {
            Process.Start(path);
            return;
          }
        }
        FGMessageBox.Show(SharedTextResources.SFSatelliteMainWindow_msgOpeningError,
          null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    void bgwOpenDocument_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Always runs, because DoWork catches its own exceptions, so the cursor and window are
      // always restored.
      Completed();
    }
    
    /// <summary>
    /// Sends all paragraphs the user has selected by pressing Strg + A. Also works when the user hasn't selected anything.
    /// </summary>
    private void btnSendParagraphs_Click(object sender, RoutedEventArgs e)
    {
      // From the send button, the selected paragraph TextBlocks are sent, and an empty selection
      // still sends an empty list. Any other sender sends the selected translation instead.
      if (btnSendParagraphs.Equals(sender))
      {
        SendTextToClient(lbParagraphs.SelectedItems.OfType<TextBlock>().ToArray());
      }
      else
      {
        SearchResult result = searchResultsUC.SelectedTranslationItem as SearchResult;
        if (result != null)
        {
          SendTextToClient(result);
        }
      }
    }
    /// <summary>
    /// Opens a context menu offering the available styles for sending the selected translation.
    /// </summary>    
    private void btnSendParagraphsAs_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        System.Windows.Controls.Button btn = sender as System.Windows.Controls.Button;
        SearchResult result = searchResultsUC.SelectedTranslationItem as SearchResult;

        if (btn != null && result != null)
        {
          // A new menu is built on each click. Its Tag holds the result so StyleItemClick can find
          // it.
          System.Windows.Controls.ContextMenu contMenu = new ContextMenu();
          contMenu.Tag = result;

          AddStyleContextMenuItems(contMenu, result);

          btn.ContextMenu = contMenu;
          btn.ContextMenu.IsOpen = true;
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void StyleContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      FrameworkElement fe;
      ContextMenu ctx;
      SearchResult result;
      MenuItem firstItem;
      try
      {
        // Fills the first MenuItem of the element's own context menu as a submenu. The menu's Tag
        // is set only if empty, and StyleItemClick reaches it two levels up.
        if ((fe = sender as FrameworkElement) != null && ((ctx = fe.ContextMenu) != null) && ((result = fe.Tag as SearchResult) != null) && ((firstItem = ctx.Items.OfType<MenuItem>().FirstOrDefault()) != null) )
        {
          if (ctx.Tag == null)
          {
            ctx.Tag = result;
          }

          AddStyleContextMenuItems(firstItem, result);
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    /// <summary>
    /// Adds one item for unformatted text, one per paragraph style and one per span style set of the search result.
    /// </summary>    
    private void AddStyleContextMenuItems(ItemsControl menuOrMenuItem, SearchResult result)
    {
      try
      {
        // Only an empty menu is filled, so reopening does not duplicate entries. For example, a
        // span set with a style named "Bold" and a field is labelled "Zeichenformatierung: Bold,
        // Feld".
        if (!menuOrMenuItem.HasItems)
        {
          List<MenuItem> menuItems = new List<MenuItem>();
          menuItems.Add(new MenuItem()
          {
            Header = "Unformatierter Text"
          });
          menuItems.AddRange(result.ParagraphStyles.Select(style => new MenuItem()
          {
            Header = style.GetUserLabel(),
            Tag = style
          }));
          foreach (int spanStyleId in result.SpanStyles.Keys)
          {
            List<SearchResultSpanStyle> spanStyles = result.SpanStyles[spanStyleId];
            string header = string.Format("Zeichenformatierung: {0}", string.Join(", ", spanStyles.Select(stl => string.IsNullOrEmpty(stl.FieldCode) ? stl.SpanStyleName : "Feld").ToArray()));
            MenuItem item = new MenuItem()
            {
              Header = header,
              Tag = spanStyles
            };
            menuItems.Add(item);
          }

          foreach (MenuItem item in menuItems)
          {
            item.Click += StyleItemClick;
            menuOrMenuItem.Items.Add(item);
          }
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void StyleItemClick(object sender, RoutedEventArgs e)
    {
      MenuItem item, subMenu;
      ContextMenu contMenu;
      SearchResult result;
      try
      {
        // The result is read from the context menu that is either the item's parent or, for
        // submenu items, its grandparent.
        if (((item = sender as MenuItem) != null) && ((contMenu = item.Parent as ContextMenu) != null || (subMenu = item.Parent as MenuItem) != null && ((contMenu = subMenu.Parent as ContextMenu) != null)) && ((result = contMenu.Tag as SearchResult) != null))
        {
          SearchResultParagraphStyle paragraphStyle = item.Tag as SearchResultParagraphStyle;
          List<SearchResultSpanStyle> spanStyles = item.Tag as List<SearchResultSpanStyle>;
          if (paragraphStyle == null)
          {
            // Both the unformatted item (null Tag) and the span set items (list Tag) get a style
            // with id -1. In SendTextToClient, a non-empty span list then becomes spans, and an
            // empty one becomes plain output text.
            paragraphStyle = new SearchResultParagraphStyle() { TranslationSetId = -1 };
          }
          else if (spanStyles == null)
          {
            // A paragraph style item picks the span styles stored under its TranslationSetId.
            spanStyles = result.SpanStyles.Where(pair => pair.Key == paragraphStyle.TranslationSetId).Select(pair => pair.Value).FirstOrDefault();
          }

          if (spanStyles == null)
          {
            spanStyles = new List<SearchResultSpanStyle>();
          }

          SendTextToClient(result, paragraphStyle, spanStyles, null);
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    #endregion

    private void lbParagraphs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Only TextBlock items count, so the no-preview placeholder never enables sending.
      btnSendParagraphs.IsEnabled = lbParagraphs.SelectedItems.OfType<TextBlock>().Count() > 0;
    }

    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // SelectionChanged also bubbles up from inner selectors, so the picture tree reloads only
      // when TabPictures itself is among the added items.
      if (e.AddedItems.Contains(TabPictures))
      {
        LoadPictureTreeview();
      }
    }

    #region Picture handling
    /// <summary>
    /// The builder is created once, and the tree is rebuilt in the output language on every call.
    /// </summary>
    private void LoadPictureTreeview()
    {
      try
      {
        InitPicTreeviewBuilder();
        picTreeBuilder.BuildTree(true, Settings.Default.OutputLanguage, null, null, null, null, true);
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    private void InitPicTreeviewBuilder()
    {
      if(picTreeBuilder == null)
      {
        picCatHelper = new CategoryHelper<PictureNode>(SingleFeederDB.DB.GetCategoriesFromTree, SingleFeederDB.DB.GetAllPictureNodes);

        picTreeBuilder = new DatabaseTreeViewBuilder<PictureNode>(trvPictures, picCatHelper, null, null, null, null, null, null, null, null, null, null, null, false);
        picTreeBuilder.ItemAdded += builder_ItemAdded;
      }
    }

    void builder_ItemAdded(object sender, DatabaseTreeViewBuilder<PictureNode>.ItemEventArgs<PictureNode> e)
    {
      // Every tree item gets the double-click handler that sends its picture.
      e.TreeViewItem.MouseDoubleClick += PictureTreeViewItem_MouseDoubleClick;
    }

    void PictureTreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      try
      {
        TreeViewItemMultiSelect tvi = sender as TreeViewItemMultiSelect;
        PictureNode node;
        if (tvi != null && ((node = tvi.Tag as PictureNode) != null))
        {
          // The fragment is built on a worker thread and sent from the completion handler on the
          // UI thread, with the window disabled meanwhile.
          BackgroundWorker bgw = new BackgroundWorker();
          bgw.DoWork += bgwSendPicture_DoWork;
          bgw.RunWorkerCompleted += bgwSendPicture_RunWorkerCompleted;
          PleaseWait();
          bgw.RunWorkerAsync(node);
        }
      }
      catch (ArgumentException ex)
      {
        FGMessageBox.Show(ex.Message, SharedTextResources.ErrorHeader, MessageBoxButton.OK, MessageBoxImage.Error);
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    void bgwSendPicture_DoWork(object sender, DoWorkEventArgs e)
    {
      PictureNode node;
      if ((node = e.Argument as PictureNode) != null)
      {
        try
        {
          // Images are addressed by PictureSetId and output language. If building throws, e.Result
          // stays null and nothing is sent.
          HtmlFragmentBuilder fragBuilder = new HtmlFragmentBuilder(null, new HtmlElement[] { new SatelliteImage(node.PictureSetId, Settings.Default.OutputLanguage) });
          fragBuilder.ImageMode = true;
          e.Result = fragBuilder;
        }
        catch (ArgumentException ex)
        {
          FGMessageBox.Show(ex.Message, SharedTextResources.ErrorHeader, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
          SatelliteHelper.LogErrorAndInfoToUser(ex);
        }
      }
    }

    void bgwSendPicture_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Completed runs first so the window is re-enabled even if sending throws. The field is
      // written as this.sender because the parameter named sender hides it.
      Completed();
      HtmlFragmentBuilder fragBuilder;
      if ((fragBuilder = e.Result as HtmlFragmentBuilder) != null)
      {
        try
        {
          this.sender.SendToClient(fragBuilder, null);
        }
        catch (ArgumentException ex)
        {
          FGMessageBox.Show(ex.Message, SharedTextResources.ErrorHeader, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch (Exception ex)
        {
          SatelliteHelper.LogErrorAndInfoToUser(ex);
        }
      }
    }

    private void trvPictures_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      try
      {
        TreeViewItemMultiSelect tvi = trvPictures.SelectedItem as TreeViewItemMultiSelect;
        PictureNode node;
        if (tvi != null && ((node = tvi.Tag as PictureNode) != null))
        {
          // The preview is looked up by the node's Id, while sending uses its PictureSetId.
          imgPicPreview.Source = imgHelper.GetPreviewImage(node.Id, SingleFeederDB.DB.GetPreviewPictureData);
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }
    #endregion
    private void btnRefresh_Click(object sender, RoutedEventArgs e)
    {
      // Clears the document filter, showing every result that is not ignored.
      FilterSearchResults(null);
    }

    private void textBox1_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      TextBoxInputSearch();
    }
    private void textBox1_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      TextBoxInputSearch();
    }

    /// <summary>
    /// Preview events fire before the text changes, but the 300 ms debounce means the search reads
    /// the updated text.
    /// </summary>
    private void TextBoxInputSearch()
    {
      TextBoxInput = true;
      RestartSearchTimer();
    }

    private void rbSearchCombination_Click(object sender, RoutedEventArgs e)
    {
      // Changing the combination searches at once, without the debounce.
      SearchAsync();
    }

    private void TextboxOnPaste(object sender, DataObjectPastingEventArgs e)
    {
      TextBoxInputSearch();
    }

    private void ToggleIgnoreDocument_Click(object sender, RoutedEventArgs e)
    {
      DocumentSearchResult doc= null;
      IgnoreMode? ignoreMode = null;
      try
      {
        ContextMenu ctx;
        MenuItem item;
      
        // The item's Tag must be a boxed IgnoreMode and the menu's Tag a document, or nothing
        // happens.
        if ((item = sender as MenuItem) != null && (ctx = item.Parent as ContextMenu) != null 
          && (ignoreMode = item.Tag as IgnoreMode?) != null && (doc = ctx.Tag as DocumentSearchResult) != null)
        {
          doc.Ignore = (IgnoreMode)ignoreMode == IgnoreMode.Ignore;
          if (doc.Ignore)
          {
            // Ignoring a document shows all remaining results and records its id in the set shared
            // with the search. Un-ignoring removes the id and filters to that document.
            FilterSearchResults(null);

            if (!ignoreDocumentIds.Contains(doc.DocumentId))
            {
              ignoreDocumentIds.Add(doc.DocumentId);
            }
          }
          else
          {
            ignoreDocumentIds.Remove(doc.DocumentId);
            FilterSearchResults(doc);
          }
          // Forces a rebuild of the document list with the last highlighted span.
          ignoreChanged = true;
          BindDocumentResults(search.LastHighlightSpanId);
        }
      }
      catch (Exception ex)
      {
        SatelliteHelper.LogErrorAndInfoToUser(ex);
      }
    }

    private void btnSearch_Click(object sender, RoutedEventArgs e)
    {
      SearchAsync();
    }

    /// <summary>
    /// This method and GetDbName are handed to NumbersValidator as delegates.
    /// </summary>
    private string GetDbServer()
    {
      return Settings.Default.DbServer;
    }

    private string GetDbName()
    {
      return Settings.Default.DbName;
    }

    private void satelliteWindow_Activated(object sender, EventArgs e)
    {
      if (showNumbersTri == true)
      {
        // Each activation while the check is pending starts a one-shot 500 ms timer, which
        // disables itself before calling ShowNumbersTri.
        var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500), IsEnabled = true };
        timer.Tick += (t, s) =>
        {
          timer.IsEnabled = false;
          ShowNumbersTri();
        };
      }
    }

    private void PrepareShowNumbersTri()
    {
      try
      {
        // Runs only while the flag is null. A failed check or an exception sets both flags to
        // true, and a document with Tri set sets only the first. Any other outcome leaves the flag
        // null, so the check runs again on the next call.
        if (!showNumbersTri.HasValue)
        {
          showNumbersErr = false;
          var validator = new NumbersValidator(SingleFeederDB.DB.GetNumber, GetDbServer, GetDbName);
          NumbersDocument doc;
          if (!validator.GetNumbers(out doc))
          {
            showNumbersTri = showNumbersErr = true;
          }
          else if (doc.Tri)
          {
            showNumbersTri = true;
          }
        }
      }
      catch (Exception ex)
      {
        showNumbersTri = showNumbersErr = true;
        SimpleHelper.LogExceptionAndMethod(ex);
      }
    }

    private void ShowNumbersTri()
    {
      try
      {
        // The flag is cleared first, so later activations do not start another dialog.
        this.showNumbersTri = null;
        if (showNumbersErr)
        {
          var msgBoxImage = MessageBoxImage.Exclamation;
          FGMessageBox.Show(SharedTextResources.Message_InvalidNumbersAddIn, SharedTextResources.Message_InvalidNumbersAddIn_Header,
        MessageBoxButton.OK, msgBoxImage, MessageBoxResult.OK);

        }
        else
        {
          NumberWindow numbers = new NumberWindow(false, false, SingleFeederDB.DB.GetINumber, SingleFeederDB.DB.UpdateINumber, null);
          if (numbers.ShowDialog() == true)
          {
            showNumbersTri = false;
            return;
          }
        }
        // Reached after the warning or a declined dialog. Because shutdown is false,
        // Window_Closing cancels the close and the window hides to the tray.
        this.Close();
      }
      catch (Exception ex)
      {
        var msgBoxImage = MessageBoxImage.Error;
        FGMessageBox.Show(SharedTextResources.Message_UnknownErrorPleaseInformUs, null, MessageBoxButton.OK, msgBoxImage, MessageBoxResult.OK);
        SimpleHelper.LogExceptionAndMethod(ex);
      }
    }
  }

}
