/*
 * A borderless Windows Forms launcher window that finds a game folder, keeps a mods folder inside
 * it in step with a remote JSON manifest, and starts the game. The constructor does four things in
 * order: it resolves the folder, migrates the versions file, starts an immediate update check and
 * a 60-second timer, and fills the status log. RefreshModStatus then compares the remote manifest,
 * the local versions file and the folders on disk to decide which buttons are enabled. Installs
 * run either from the Install button or automatically from the timed check; both download
 * archives, extract them into the mods folder and record each finished mod in the local versions
 * file. The isBusy flag is shared by these paths so timed checks skip while an install runs, and
 * several owned overlay windows show images around the form and follow it as it moves, resizes or
 * is activated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows.Forms;
using ca;

namespace SolraVan
{
    public class MainForm : Form
    {
        /// <summary>
        /// Native call used only by ApplyDarkTitleBar; the int is passed by reference together with
        /// its size in bytes, 4.
        /// </summary>
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attrib, ref int value, int size);

        /// <summary>
        /// Paired with the SendMessage overload below in TitleBar_MouseDown, which releases mouse
        /// capture before sending its message.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        /// <summary>
        /// Int-parameter overload used for the title bar message and for the edit-control queries
        /// in the log scrolling code, where the IntPtr result is cast to int.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        /// <summary>
        /// Overload with a by-ref rectangle, used only by UpdateLogTextRect to hand a NativeRect to
        /// the rich text box.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref NativeRect lParam);

        /// <summary>
        /// Sequential layout of four ints so the struct marshals as the native rectangle
        /// UpdateLogTextRect sends; the field order Left, Top, Right, Bottom must stay as it is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeRect
        {
            public int Left, Top, Right, Bottom;
        }

        /// <summary>
        /// Disposed in OnFormClosed; it supplies download URLs for non-package mods and performs
        /// every archive download, reporting progress through a callback.
        /// </summary>
        private readonly R2Service r2Service;
        /// <summary>
        /// Resolved once by DetectGamePath and possibly a folder that does not exist, which is why
        /// the install paths check Directory.Exists before writing anything.
        /// </summary>
        private readonly string gameDir;
        /// <summary>
        /// Current mods folder inside gameDir; RemoveUnknownMods deletes every subfolder here that
        /// the remote manifest does not name.
        /// </summary>
        private readonly string newModsDir;
        /// <summary>
        /// Versions record kept inside newModsDir, so it travels with that folder when
        /// BtnDisableMods_Click moves it away and when an install moves it back.
        /// </summary>
        private readonly string localVersionsFile;
        /// <summary>
        /// One client for every manifest request, disposed in OnFormClosed.
        /// </summary>
        private readonly System.Net.Http.HttpClient httpClient;
        /// <summary>
        /// Raises CheckModUpdatesAsync every 60 seconds on the UI thread; stopped and disposed when
        /// the form closes.
        /// </summary>
        private System.Windows.Forms.Timer updateCheckTimer;
        /// <summary>
        /// Palette for the custom chrome; each action button has a normal and a hover back color,
        /// and BtnDefaultDisabled is the back color for every disabled button.
        /// </summary>
        private static readonly Color BgColor = Color.FromArgb(33, 27, 20);
        private static readonly Color ChromeColor = Color.FromArgb(28, 22, 16);
        private static readonly Color ChromeTextColor = Color.FromArgb(245, 230, 200);
        private static readonly Color ChromeMutedColor = Color.FromArgb(210, 195, 165);
        private static readonly Color BtnDestructive = Color.FromArgb(168, 90, 58);
        private static readonly Color BtnDestructiveHover = Color.FromArgb(147, 75, 47);
        private static readonly Color BtnDefault = Color.FromArgb(200, 160, 95);
        private static readonly Color BtnDefaultHover = Color.FromArgb(180, 140, 80);
        private static readonly Color BtnDefaultDisabled = Color.FromArgb(74, 59, 42);
        private static readonly Color BtnPositive = Color.FromArgb(111, 138, 79);
        private static readonly Color BtnPositiveHover = Color.FromArgb(95, 122, 68);
        private static readonly Color LogBackground = Color.FromArgb(38, 30, 22);
        private static readonly Color ChromeBorder = Color.FromArgb(120, 100, 70);
        /// <summary>
        /// Set by BtnInstall_Click and DownloadModsAsync for their whole run and cleared in their
        /// finally blocks; CheckModUpdatesAsync returns early while it is true, so a timer tick
        /// cannot start a second install.
        /// </summary>
        private bool isBusy = false;
        private Panel titleBarPanel;
        private Label lblTitle;
        private Label lblVersion;
        private Button btnMinimize;
        private Button btnClose;
        private Label lblStatus;
        /// <summary>
        /// Receives the status frame image but is hidden once the form is shown; the image is then
        /// drawn by statusFrameOverlayForm instead.
        /// </summary>
        private PictureBox pictureBoxEmberlight;
        private Panel logPanel;
        private RichTextBox txtStatus;
        /// <summary>
        /// Custom scrollbar standing in for the rich text box's own, which are turned off;
        /// SyncRichTextBoxScroll and UpdateLogScrollBar keep the two in step in both directions.
        /// </summary>
        private DarkVScrollBar logScrollBar;
        /// <summary>
        /// Bitmaps copied from files in the application folder; each stays null when its file is
        /// missing, and the matching overlay is then never shown.
        /// </summary>
        private Image chatImage;
        private Image groupMeImage;
        private Image groupDiscordImage;
        private Image logoImage;
        private Image statusFrameImage;
        /// <summary>
        /// Separate borderless windows owned by this form, so images can reach past its edges;
        /// created on Shown, placed by the Update...Position methods and closed in
        /// MainForm_FormClosing.
        /// </summary>
        private ImageOverlayForm chatOverlayForm;
        private ImageOverlayForm groupMeOverlayForm;
        private ImageOverlayForm groupDiscordOverlayForm;
        private ImageOverlayForm statusFrameOverlayForm;
        private PictureBox pictureBoxLogo;
        private ProgressBar progressBar;
        private Button btnInstall;
        private Button btnPlay;
        private Button btnDisableMods;
        /// <summary>
        /// Last seen window state; HandleWindowStateChange compares against it so overlays are
        /// hidden or restored only on an actual change of state.
        /// </summary>
        private FormWindowState lastWindowState = FormWindowState.Normal;

        /// <summary>
        /// InitializeComponent must run first because the title labels and the log box are filled
        /// here, and gameDir must be known before the versions paths are built and the update check
        /// starts.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            lastWindowState = WindowState;

            // The version text is empty when the assembly has no version; the window text is then
            // the title alone and lblVersion is hidden.
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            var title = Strings.A();
            var versionText = version != null ? Strings.a() + version : string.Empty;
            this.Text = string.IsNullOrEmpty(versionText) ? title : title + Strings.B() + versionText;
            if (lblTitle != null)
            {
                lblTitle.Text = title;
            }
            if (lblVersion != null)
            {
                lblVersion.Text = versionText;
                lblVersion.Visible = !string.IsNullOrEmpty(versionText);
            }
            // Icon loading is best effort; a missing or unreadable file leaves the default icon in
            // place.
            try
            {
                var iconPath = Path.Combine(AppContext.BaseDirectory, Strings.b());
                if (File.Exists(iconPath)) this.Icon = new Icon(iconPath);
            }
            catch { }

            r2Service = new R2Service();
            gameDir = DetectGamePath();
            newModsDir = Path.Combine(gameDir, Strings.C());
            // The versions file used to sit directly in gameDir. If it exists there but not yet in
            // the mods folder, it is moved in, creating the folder first; when a file already
            // exists in the mods folder, the old one is left untouched.
            var oldVersionsFile = Path.Combine(gameDir, Strings.c());
            localVersionsFile = Path.Combine(newModsDir, Strings.c());
            httpClient = new System.Net.Http.HttpClient();
            try
            {
                if (File.Exists(oldVersionsFile) && !File.Exists(localVersionsFile))
                {
                    if (!Directory.Exists(newModsDir))
                        Directory.CreateDirectory(newModsDir);
                    File.Move(oldVersionsFile, localVersionsFile);
                    Log(Strings.D());
                }
            }
            catch (Exception ex)
            {
                Log(Strings.d() + ex.Message);
            }

            // The same file that BtnPlay_Click launches decides whether gameDir looks valid; only
            // the log lines differ, and the path is kept either way.
            if (File.Exists(Path.Combine(gameDir, Strings.E())))
            {
                Log(Strings.e() + gameDir);
            }
            else
            {
                Log(Strings.F() + gameDir);
                Log(Strings.f());
            }

            // Fire-and-forget first check that runs alongside RefreshModStatus below, so both may
            // fetch the manifest at the same time; its own try block catches failures.
            _ = CheckModUpdatesAsync();

            // Ticks are raised on the UI thread, and the async handler awaits each check, so
            // controls may be touched directly inside it.
            updateCheckTimer = new System.Windows.Forms.Timer();
            updateCheckTimer.Interval = 60000;
            updateCheckTimer.Tick += async (s, e) => { await CheckModUpdatesAsync(); };
            updateCheckTimer.Start();

            // Sets buttons and log text from the current disk state; being async void, it is still
            // running when the constructor returns.
            RefreshModStatus();
        }

        /// <summary>
        /// Tries, in order, a fixed default folder, then 24 combinations of six drive prefixes and
        /// four sub-paths, then library paths listed in a settings file under Program Files (x86).
        /// A candidate is accepted only if it contains the file named by Strings.E(). When nothing
        /// matches, the default is returned even though it failed the check.
        /// </summary>
        private string DetectGamePath()
        {
            var defaultPath = Strings.G();
            if (File.Exists(Path.Combine(defaultPath, Strings.E()))) return defaultPath;

            var drives = new[] { Strings.g(), Strings.H(), Strings.h(), Strings.I(), Strings.i(), Strings.J() };
            var subPaths = new[] { Strings.j(), Strings.K(), Strings.k(), Strings.L() };

            foreach (var drive in drives)
            {
                foreach (var sub in subPaths)
                {
                    // Prefix and separator text are joined before Path.Combine, so each candidate
                    // reads prefix + Strings.l() + sub.
                    var candidate = Path.Combine(drive + Strings.l(), sub);
                    if (File.Exists(Path.Combine(candidate, Strings.E()))) return candidate;
                }
            }

            // The settings file path is built under the 32-bit Program Files folder; if that file
            // is absent this whole step is skipped, and any read or parse error is swallowed.
            var steamVdf = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Strings.M(), Strings.m(), Strings.N());
            if (File.Exists(steamVdf))
            {
                try
                {
                    var content = File.ReadAllText(steamVdf);
                    // Lines are split on '\n' only; a trailing '\r' may remain, but it lies past
                    // the closing quote and is never copied into the path.
                    foreach (var line in content.Split('\n'))
                    {
                        if (line.Contains(Strings.n()))
                        {
                            // If no quote follows, IndexOf returns -1 and start becomes 0, which
                            // the check below rejects; end must also lie past start, so an empty
                            // quoted value "" is skipped.
                            var start = line.IndexOf('"', line.IndexOf(Strings.n()) + 6) + 1;
                            var end = line.IndexOf('"', start);
                            if (start > 0 && end > start)
                            {
                                // The extracted text is normalized with a string replacement
                                // before the library subfolders are appended to it.
                                var path = line.Substring(start, end - start).Replace(Strings.O(), Strings.o());
                                var candidate = Path.Combine(path, Strings.m(), Strings.P(), Strings.p());
                                if (File.Exists(Path.Combine(candidate, Strings.E()))) return candidate;
                            }
                        }
                    }
                }
                catch { }
            }

            // Fallback even when the default folder lacks the file; the constructor then logs a
            // warning but keeps this path.
            return defaultPath;
        }

        /// <summary>
        /// A new window handle loses the attribute, so it is re-applied every time a handle is
        /// created rather than once in the constructor.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            ApplyDarkTitleBar();
        }

        /// <summary>
        /// Passes attribute 20 on Windows builds 10.0.19041 and later and 19 on older ones, each
        /// with the 4-byte int value 1. Any failure, including a missing native entry point, is
        /// swallowed and leaves the default title bar.
        /// </summary>
        private void ApplyDarkTitleBar()
        {
            try
            {
                if (Handle == IntPtr.Zero) return;

                int useDarkMode = 1;
                if (Environment.OSVersion.Version >= new Version(10, 0, 19041))
                {
                    DwmSetWindowAttribute(Handle, 20, ref useDarkMode, 4);
                }
                else
                {
                    DwmSetWindowAttribute(Handle, 19, ref useDarkMode, 4);
                }
            }
            catch { }
        }

        /// <summary>
        /// The timer is stopped before the HTTP client and r2Service are disposed, so no new tick
        /// can start a request on disposed objects.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            updateCheckTimer?.Stop();
            updateCheckTimer?.Dispose();
            httpClient?.Dispose();
            r2Service?.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Both states keep the light text color, and only the back color depends on Enabled, so
        /// call this after every change to Enabled. The hover handlers skip disabled buttons, which
        /// keeps the disabled color from being overwritten on mouse enter or leave.
        /// </summary>
        private void SetButtonStyle(Button button, Color enabled, Color disabled)
        {
            if (button.Enabled)
            {
                button.BackColor = enabled;
                button.ForeColor = ChromeTextColor;
            }
            else
            {
                button.BackColor = disabled;
                button.ForeColor = ChromeTextColor;
            }
        }

        /// <summary>
        /// Builds every control by hand. The form has no border, so titleBarPanel with its two
        /// labels and two 36x36 buttons forms the window chrome, and MouseDown on the panel and
        /// both labels goes to TitleBar_MouseDown. The form's Move, Activated and Resize events all
        /// reposition the overlays. titleBarPanel is added last and pictureBoxLogo fills the client
        /// area; LoadLogoImage later sends it to the back. ResumeLayout(false) ends the suspension
        /// without forcing an immediate layout pass.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();

            titleBarPanel = new Panel
            {
                BackColor = ChromeColor,
                Dock = DockStyle.Top,
                Location = new Point(0, 0),
                Margin = new Padding(0),
                Name = Strings.Q(),
                Size = new Size(827, 36),
                TabIndex = 0
            };
            titleBarPanel.MouseDown += TitleBar_MouseDown;

            lblTitle = new Label
            {
                Text = Strings.A(),
                ForeColor = ChromeTextColor,
                Font = new Font(Strings.U(), 9f),
                AutoSize = true,
                Location = new Point(10, 9),
                Name = Strings.u(),
                Size = new Size(115, 15),
                TabIndex = 0
            };
            lblTitle.MouseDown += TitleBar_MouseDown;

            // Title bar buttons
            btnClose = new Button
            {
                Text = Strings.r(),
                ForeColor = ChromeTextColor,
                Font = new Font(Strings.q(), 9f, FontStyle.Bold),
                Size = new Size(36, 36),
                Location = new Point(791, 0),
                FlatStyle = FlatStyle.Flat,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Margin = new Padding(0),
                Name = Strings.R(),
                TabIndex = 2,
                UseVisualStyleBackColor = true
            };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.Click += (s, e) => Close();

            btnMinimize = new Button
            {
                Text = Strings.s(),
                ForeColor = ChromeMutedColor,
                Font = new Font(Strings.q(), 9f, FontStyle.Bold),
                Size = new Size(36, 36),
                Location = new Point(755, 0),
                FlatStyle = FlatStyle.Flat,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Margin = new Padding(0),
                Name = Strings.S(),
                TabIndex = 1,
                UseVisualStyleBackColor = true
            };
            btnMinimize.FlatAppearance.BorderSize = 0;
            btnMinimize.Click += (s, e) => WindowState = FormWindowState.Minimized;

            // Version text displayed in the title bar (top-right)
            lblVersion = new Label
            {
                Text = Strings.t(),
                ForeColor = ChromeMutedColor,
                Font = new Font(Strings.q(), 8.5f),
                Size = new Size(190, 15),
                Location = new Point(552, 9),
                TextAlign = ContentAlignment.MiddleRight,
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                Name = Strings.T(),
                TabIndex = 3
            };
            lblVersion.MouseDown += TitleBar_MouseDown;

            lblStatus = new Label
            {
                Text = Strings.A(),
                ForeColor = ChromeTextColor,
                Font = new Font(Strings.q(), 27.75f, FontStyle.Bold, GraphicsUnit.Point, 0),
                Size = new Size(395, 54),
                Location = new Point(418, 65),
                TextAlign = ContentAlignment.MiddleCenter,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                Visible = false,
                Margin = new Padding(4, 0, 4, 0),
                Name = Strings.V(),
                TabIndex = 0
            };

            pictureBoxEmberlight = new PictureBox
            {
                BackColor = Color.Transparent,
                Size = new Size(395, 54),
                Location = new Point(418, 65),
                SizeMode = PictureBoxSizeMode.AutoSize,
                Margin = new Padding(0),
                Name = Strings.v(),
                TabIndex = 8,
                TabStop = false
            };

            pictureBoxLogo = new PictureBox
            {
                BackColor = Color.Transparent,
                Dock = DockStyle.Fill,
                Location = new Point(0, 0),
                Margin = new Padding(0),
                Name = Strings.W(),
                SizeMode = PictureBoxSizeMode.StretchImage,
                TabIndex = 9,
                TabStop = false
            };

            logPanel = new Panel
            {
                BackColor = ChromeBorder,
                Size = new Size(568, 310),
                Location = new Point(123, 222),
                Anchor = AnchorStyles.Top,
                Margin = new Padding(0),
                Name = Strings.w(),
                TabIndex = 1
            };
            logPanel.Resize += (s, e) => LayoutLogPanel();

            logScrollBar = new DarkVScrollBar
            {
                Location = new Point(0, 0),
                Name = Strings.X(),
                Size = new Size(12, 0),
                TabIndex = 1
            };
            logScrollBar.ValueChanged += (s, e) => SyncRichTextBoxScroll();

            txtStatus = new RichTextBox
            {
                BackColor = LogBackground,
                BorderStyle = BorderStyle.None,
                Font = new Font(Strings.x(), 9f),
                ForeColor = ChromeMutedColor,
                Location = new Point(0, 0),
                Size = new Size(568, 310),
                ReadOnly = true,
                ScrollBars = RichTextBoxScrollBars.None,
                Margin = new Padding(0),
                Name = Strings.Y(),
                TabIndex = 0,
                Text = Strings.y()
            };
            txtStatus.SizeChanged += (s, e) => { UpdateLogScrollBar(); UpdateLogTextRect(); };
            txtStatus.TextChanged += (s, e) => UpdateLogScrollBar();
            txtStatus.HandleCreated += (s, e) => UpdateLogTextRect();
            txtStatus.MouseWheel += (s, e) => BeginInvoke(new Action(UpdateLogScrollBar));

            progressBar = new ProgressBar
            {
                Location = new Point(14, 564),
                Size = new Size(799, 27),
                Style = ProgressBarStyle.Continuous,
                Visible = false,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(4, 3, 4, 3),
                Name = Strings.Z(),
                TabIndex = 5
            };

            btnInstall = new Button
            {
                Text = Strings.aA(),
                Location = new Point(14, 598),
                Size = new Size(140, 46),
                BackColor = BtnDefault,
                ForeColor = ChromeTextColor,
                Font = new Font(Strings.q(), 10f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                Margin = new Padding(4, 3, 4, 3),
                Name = Strings.z(),
                TabIndex = 2
            };
            btnInstall.FlatAppearance.BorderSize = 0;
            btnInstall.Click += BtnInstall_Click;
            btnInstall.MouseEnter += (s, e) =>
            {
                if (btnInstall.Enabled)
                {
                    btnInstall.BackColor = BtnDefaultHover;
                    btnInstall.ForeColor = ChromeTextColor;
                }
            };
            btnInstall.MouseLeave += (s, e) =>
            {
                if (btnInstall.Enabled) { btnInstall.BackColor = BtnDefault; btnInstall.ForeColor = ChromeTextColor; }
            };

            btnPlay = new Button
            {
                Text = Strings.aB(),
                Location = new Point(336, 598),
                Size = new Size(140, 46),
                BackColor = BtnPositive,
                ForeColor = ChromeTextColor,
                Font = new Font(Strings.q(), 10f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                Anchor = AnchorStyles.Bottom,
                Margin = new Padding(4, 3, 4, 3),
                Name = Strings.aa(),
                TabIndex = 3
            };
            btnPlay.FlatAppearance.BorderSize = 0;
            btnPlay.Click += BtnPlay_Click;
            btnPlay.MouseEnter += (s, e) =>
            {
                if (btnPlay.Enabled) { btnPlay.BackColor = BtnPositiveHover; btnPlay.ForeColor = ChromeTextColor; }
            };
            btnPlay.MouseLeave += (s, e) =>
            {
                if (btnPlay.Enabled) { btnPlay.BackColor = BtnPositive; btnPlay.ForeColor = ChromeTextColor; }
            };

            btnDisableMods = new Button
            {
                Text = Strings.aC(),
                Location = new Point(673, 598),
                Size = new Size(140, 46),
                BackColor = BtnDestructive,
                ForeColor = ChromeTextColor,
                Font = new Font(Strings.q(), 10f, FontStyle.Bold),
                FlatStyle = FlatStyle.Flat,
                UseVisualStyleBackColor = false,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                Enabled = false,
                Margin = new Padding(4, 3, 4, 3),
                Name = Strings.ab(),
                TabIndex = 4
            };
            btnDisableMods.FlatAppearance.BorderSize = 0;
            btnDisableMods.Click += BtnDisableMods_Click;
            btnDisableMods.MouseEnter += (s, e) =>
            {
                if (btnDisableMods.Enabled)
                {
                    btnDisableMods.BackColor = BtnDestructiveHover;
                    btnDisableMods.ForeColor = ChromeTextColor;
                }
            };
            btnDisableMods.MouseLeave += (s, e) =>
            {
                if (btnDisableMods.Enabled)
                {
                    btnDisableMods.BackColor = BtnDestructive;
                    btnDisableMods.ForeColor = ChromeTextColor;
                }
            };

            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = BgColor;
            ClientSize = new Size(827, 658);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = Strings.ac();
            StartPosition = FormStartPosition.CenterScreen;
            Text = Strings.A();
            FormClosing += MainForm_FormClosing;
            Shown += MainForm_Shown;
            Move += (s, e) => ApplyWindowState();
            Resize += MainForm_Resize;
            Activated += (s, e) => ApplyWindowState();

            // Add controls
            titleBarPanel.Controls.Add(btnClose);
            titleBarPanel.Controls.Add(btnMinimize);
            titleBarPanel.Controls.Add(lblVersion);
            titleBarPanel.Controls.Add(lblTitle);
            logPanel.Controls.Add(logScrollBar);
            logPanel.Controls.Add(txtStatus);
            Controls.Add(btnDisableMods);
            Controls.Add(btnPlay);
            Controls.Add(btnInstall);
            Controls.Add(progressBar);
            Controls.Add(logPanel);
            Controls.Add(pictureBoxEmberlight);
            Controls.Add(pictureBoxLogo);
            Controls.Add(lblStatus);
            Controls.Add(titleBarPanel);

            ResumeLayout(false);
        }

        /// <summary>
        /// Only the left button acts: mouse capture is released, then message 0xA1 with wParam 2 is
        /// sent to the form's own handle; other buttons do nothing.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(Handle, 0xA1, 2, 0);
            }
        }

        /// <summary>
        /// Re-centers the play button and log panel on every resize. HandleWindowStateChange deals
        /// with minimize and restore before ApplyWindowState repositions the overlays.
        /// </summary>
        private void MainForm_Resize(object sender, EventArgs e)
        {
            Invalidate();
            CenterPlayButton();
            CenterLogPanel();
            HandleWindowStateChange();
            ApplyWindowState();
        }

        private void SyncRichTextBoxScroll()
        {
            if (!txtStatus.IsHandleCreated) return;

            // EM_GETFIRSTVISIBLELINE = 0x00CE
            int currentFirst = (int)SendMessage(txtStatus.Handle, 0x00CE, 0, 0);
            int diff = logScrollBar.Value - currentFirst;

            if (diff != 0)
            {
                // EM_LINESCROLL = 0x00B6
                SendMessage(txtStatus.Handle, 0x00B6, 0, diff);
            }
        }

        /// <summary>
        /// Rebuilds the range from the line count and box height: with 50 lines and a 308-pixel box
        /// using a 14-pixel font, Maximum is 49 and LargeChange is 22. The value is then set to the
        /// first visible line, so text scrolled by the wheel or by ScrollToCaret moves the thumb.
        /// Both divisors are clamped, keeping visibleLines at least 1.
        /// </summary>
        private void UpdateLogScrollBar()
        {
            if (!txtStatus.IsHandleCreated) return;

            int totalLines = txtStatus.Lines.Length;
            int visibleLines = Math.Max(1, txtStatus.ClientSize.Height / Math.Max(1, txtStatus.Font.Height));
            int currentFirst = (int)SendMessage(txtStatus.Handle, 0x00CE, 0, 0);

            logScrollBar.Minimum = 0;
            logScrollBar.Maximum = Math.Max(0, totalLines - 1);
            logScrollBar.LargeChange = visibleLines;
            logScrollBar.SmallChange = 1;
            logScrollBar.SetValue(currentFirst, false);
        }

        private void CenterPlayButton()
        {
            if (btnPlay == null) return;
            // Integer centering: an 827-wide client and the 140-wide button give left 343, and a
            // client narrower than the button clamps to 0.
            var newLeft = Math.Max(0, (this.ClientSize.Width - btnPlay.Width) / 2);
            btnPlay.Left = newLeft;
        }

        private void CenterLogPanel()
        {
            if (logPanel == null) return;
            // The size is reset to 568x310 before centering, so the panel never stretches with the
            // form; LayoutLogPanel then places its children inside.
            logPanel.Size = new Size(568, 310);
            var newLeft = Math.Max(0, (this.ClientSize.Width - logPanel.Width) / 2);
            logPanel.Left = newLeft;
            LayoutLogPanel();
        }

        /// <summary>
        /// Places the overlay in screen coordinates, 200 pixels right of the horizontally centered
        /// image position and 50 below the form's top. With an 827-wide client and a 395-wide image
        /// the centered offset is 216, so the overlay's left is Left + 416. The image is reapplied
        /// on each call, and the overlay is hidden while minimized.
        /// </summary>
        private void UpdateStatusFrameOverlayPosition()
        {
            if (statusFrameImage == null || statusFrameOverlayForm == null || statusFrameOverlayForm.IsDisposed) return;

            if (WindowState == FormWindowState.Minimized)
            {
                statusFrameOverlayForm.Hide();
                return;
            }

            var imageWidth = statusFrameImage.Width;
            var overlayLeft = Math.Max(0, (this.ClientSize.Width - imageWidth) / 2);
            var targetLeft = this.Left + overlayLeft + 200;
            var targetTop = this.Top + Math.Max(0, 50);
            statusFrameOverlayForm.UpdateImage(statusFrameImage, statusFrameImage.Size);
            statusFrameOverlayForm.Location = new Point(targetLeft, targetTop);
            statusFrameOverlayForm.Show();
        }

        /// <summary>
        /// Leaves one pixel of logPanel visible on every side, so its ChromeBorder color acts as a
        /// frame. For the 568x310 panel, panelWidth is 567 and panelHeight 309. The text box gets
        /// (1, 1, 558, 308) and the 8-wide scrollbar (559, 1, 8, 308), ending at x 567. The text
        /// inset and scroll range are then recomputed for the new sizes.
        /// </summary>
        private void LayoutLogPanel()
        {
            var border = 1;
            var top = 1;
            var panelWidth = logPanel.ClientSize.Width - 1;
            var panelHeight = logPanel.ClientSize.Height - 1;
            var offsetY = Math.Max(0, panelHeight - top);
            var scrollBarLeft = Math.Max(border, panelWidth - 8);
            var textRight = Math.Max(border, scrollBarLeft);
            txtStatus.Bounds = new Rectangle(border, top, Math.Max(0, textRight - border), offsetY);
            logScrollBar.Bounds = new Rectangle(scrollBarLeft, top, 8, offsetY);
            UpdateLogTextRect();
            UpdateLogScrollBar();
        }

        /// <summary>
        /// Sets a text rectangle 2 pixels inside the client area on each side; Right and Bottom are
        /// clamped to at least 2, so a tiny box never gets an inverted rectangle. The inset must be
        /// re-sent after every size change, which is why SizeChanged, HandleCreated and
        /// LayoutLogPanel all call this.
        /// </summary>
        private void UpdateLogTextRect()
        {
            if (!txtStatus.IsHandleCreated) return;

            // EM_SETRECT = 0xB3. Insets the text area inside the log box.
            NativeRect rect = new NativeRect
            {
                Left = 2,
                Top = 2,
                Right = Math.Max(2, txtStatus.ClientSize.Width - 2),
                Bottom = Math.Max(2, txtStatus.ClientSize.Height - 2)
            };
            SendMessage(txtStatus.Handle, 0xB3, IntPtr.Zero, ref rect);
        }

        /// <summary>
        /// Applies only to the one mod named by Strings.aD(), compared without case; every other
        /// name returns at once. Two fixed files are moved from that mod's folder into a subfolder
        /// of another mod's folder. Both folders must already exist, or the step is logged and
        /// skipped. Errors are logged, never thrown, so the remaining mods still extract.
        /// </summary>
        private void RelocateModFiles(string modName)
        {
            if (!string.Equals(modName, Strings.aD(), StringComparison.OrdinalIgnoreCase)) return;
            try
            {
                var source = Path.Combine(newModsDir, Strings.aD());
                var target = Path.Combine(newModsDir, Strings.ad(), Strings.aE());
                if (!Directory.Exists(source))
                {
                    Log(Strings.ae());
                    return;
                }
                if (!Directory.Exists(target))
                {
                    Log(Strings.aF());
                    return;
                }
                MoveModFile(source, target, Strings.af());
                MoveModFile(source, target, Strings.aG());
            }
            catch (Exception ex)
            {
                Log(Strings.ag() + ex.Message);
            }
        }

        /// <summary>
        /// Copy with overwrite, then delete, so an existing file at the target is replaced; a
        /// missing source file is logged and skipped.
        /// </summary>
        private void MoveModFile(string source, string target, string fileName)
        {
            var sourceFile = Path.Combine(source, fileName);
            if (!File.Exists(sourceFile))
            {
                Log(Strings.aH() + fileName + Strings.ah());
                return;
            }
            var targetFile = Path.Combine(target, fileName);
            File.Copy(sourceFile, targetFile, overwrite: true);
            File.Delete(sourceFile);
            Log(Strings.aI() + fileName + Strings.ai());
        }

        /// <summary>
        /// Timed and start-up check. It returns at once while an install runs or while the
        /// disabled-mods folder exists in gameDir, so disabled mods are not reinstalled
        /// automatically. Otherwise it fetches the remote manifest, prunes unlisted folders, and
        /// picks mods whose folder is missing or whose remote version is greater than the saved
        /// one. With nothing to do, the remote JSON becomes the versions file; otherwise the
        /// buttons are disabled and DownloadModsAsync installs the list.
        /// </summary>
        private async Task CheckModUpdatesAsync()
        {
            if (isBusy)
            {
                Log(Strings.Bs());
                return;
            }

            if (Directory.Exists(Path.Combine(gameDir, Strings.ar())))
            {
                Log(Strings.BT());
                return;
            }

            try
            {
                Log(Strings.Bt());
                // Strings.BU() is the address used by all three manifest fetches; GetStringAsync
                // throws on a non-success status, which lands in the outer catch.
                var manifestJson = await httpClient.GetStringAsync(Strings.BU());
                var manifest = JsonSerializer.Deserialize<ModManifest>(manifestJson);

                if (manifest?.Mods == null)
                {
                    Log(Strings.Bu());
                    return;
                }

                // Pruning happens before any comparison, so a folder no longer listed in the
                // manifest is deleted even when nothing is downloaded afterwards.
                RemoveUnknownMods(manifest.Mods);

                ModManifest localManifest = null;
                var hasLocal = File.Exists(localVersionsFile);
                if (hasLocal)
                {
                    try
                    {
                        var localJson = await File.ReadAllTextAsync(localVersionsFile);
                        localManifest = JsonSerializer.Deserialize<ModManifest>(localJson);
                    }
                    catch (Exception ex)
                    {
                        Log(Strings.BV() + ex.Message);
                        // An unreadable or malformed versions file is treated as absent, which
                        // schedules every mod in the manifest.
                        hasLocal = false;
                    }
                }

                var modNames = new List<string>();
                if (!hasLocal || localManifest == null)
                {
                    Log(Strings.Bv());
                    foreach (var mod in manifest.Mods)
                    {
                        modNames.Add(mod.Key);
                    }
                }
                else
                {
                    foreach (var mod in manifest.Mods)
                    {
                        var modName = mod.Key;
                        // Missing versions on either side fall back to the same Strings.BW()
                        // value, so two missing versions compare equal and trigger nothing.
                        var remoteVersion = mod.Value.Version ?? Strings.BW();

                        var modExists = Directory.Exists(Path.Combine(newModsDir, modName));
                        var localVersionStr = Strings.BW();
                        if (localManifest.Mods != null && localManifest.Mods.TryGetValue(modName, out var localMod))
                        {
                            localVersionStr = localMod.Version ?? Strings.BW();
                        }

                        // A missing folder always schedules the mod; otherwise CompareVersions
                        // decides, numerically when both strings parse as ints (remote 10 against
                        // saved 9 is newer).
                        if (!modExists || CompareVersions(remoteVersion, localVersionStr) > 0)
                        {
                            modNames.Add(modName);
                        }
                    }
                }

                if (modNames.Count > 0)
                {
                    Log(Strings.Bw() + modNames.Count + Strings.BX() + string.Join(Strings.Bf(), modNames));
                    // Invoke runs the block synchronously on the UI thread; it replaces the whole
                    // log text with the pending list before disabling and restyling the buttons.
                    Invoke(new Action(() =>
                    {
                        txtStatus.Text = Strings.BG() + string.Join(Strings.Bf(), modNames) + Strings.BS();
                        btnInstall.Enabled = false;
                        btnPlay.Enabled = false;
                        btnDisableMods.Enabled = false;
                        SetButtonStyle(btnInstall, BtnDefault, BtnDefaultDisabled);
                        SetButtonStyle(btnDisableMods, BtnDestructive, BtnDefaultDisabled);
                    }));
                    Log(Strings.Bx());
                    await DownloadModsAsync(modNames, manifest);
                }
                else
                {
                    // When nothing needs installing, the remote JSON overwrites the versions file
                    // verbatim, replacing any entries written earlier by UpdateManifestEntryAsync.
                    await File.WriteAllTextAsync(localVersionsFile, manifestJson);
                    Log(Strings.BY());
                    Invoke(new Action(RequestStatusRefresh));
                }
            }
            catch (Exception ex)
            {
                // Any network, parse or file error ends this check with one log line; the next
                // tick tries again.
                Log(Strings.By() + ex.Message);
            }
        }

        /// <summary>
        /// Recomputes button states and the log text; being async void it cannot be awaited, so all
        /// exceptions are caught here. A mod is missing when its folder is absent or no usable
        /// versions file exists, and outdated when the remote version is greater. If the manifest
        /// cannot be fetched, only three fixed folder names are checked for presence.
        /// </summary>
        private async void RefreshModStatus()
        {
            try
            {
                ModManifest savedManifest = null;
                bool localExists = File.Exists(localVersionsFile);
                if (localExists)
                {
                    try
                    {
                        var savedJson = await File.ReadAllTextAsync(localVersionsFile);
                        savedManifest = JsonSerializer.Deserialize<ModManifest>(savedJson);
                    }
                    catch
                    {
                        localExists = false;
                    }
                }

                // A failed fetch or parse leaves remoteManifest null and switches to the offline
                // folder check below instead of reporting an error.
                ModManifest remoteManifest = null;
                try
                {
                    var manifestJson = await httpClient.GetStringAsync(Strings.BU());
                    remoteManifest = JsonSerializer.Deserialize<ModManifest>(manifestJson);
                }
                catch
                {
                }

                var missingMods = new List<string>();
                var outdatedMods = new List<string>();

                if (remoteManifest?.Mods != null)
                {
                    if (!localExists || savedManifest == null)
                    {
                        foreach (var modKeyValue in remoteManifest.Mods)
                        {
                            missingMods.Add(modKeyValue.Key);
                        }
                    }
                    else
                    {
                        foreach (var modKeyValue in remoteManifest.Mods)
                        {
                            var modName = modKeyValue.Key;
                            var remoteVersion = modKeyValue.Value.Version ?? Strings.BW();
                            var modExists = Directory.Exists(Path.Combine(newModsDir, modName));
                            var localVersion = Strings.BW();
                            if (savedManifest.Mods != null && savedManifest.Mods.TryGetValue(modName, out var savedMod))
                            {
                                localVersion = savedMod.Version ?? Strings.BW();
                            }

                            if (!modExists)
                            {
                                missingMods.Add(modName);
                            }
                            else if (CompareVersions(remoteVersion, localVersion) > 0)
                            {
                                outdatedMods.Add(modName);
                            }
                            else if (savedManifest.Mods == null || !savedManifest.Mods.ContainsKey(modName))
                            {
                                // Reached only when the folder exists, the remote version is not
                                // newer and the saved file lacks this mod; localVersion is then
                                // the fallback, so the mod counts as outdated unless the remote
                                // version equals that same fallback.
                                if (CompareVersions(remoteVersion, localVersion) != 0)
                                {
                                    outdatedMods.Add(modName);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Offline fallback: with no manifest, only these three fixed folders are
                    // checked, and nothing can be found outdated.
                    if (!Directory.Exists(Path.Combine(newModsDir, Strings.ad())))
                    {
                        missingMods.Add(Strings.ad());
                    }
                    if (!Directory.Exists(Path.Combine(newModsDir, Strings.BZ())))
                    {
                        missingMods.Add(Strings.BZ());
                    }
                    if (!Directory.Exists(Path.Combine(newModsDir, Strings.Bz())))
                    {
                        missingMods.Add(Strings.Bz());
                    }
                }

                var needsUpdate = missingMods.Count > 0 || outdatedMods.Count > 0;
                var hasOldMods = Directory.Exists(Path.Combine(gameDir, Strings.ar()));

                // Play is always enabled; Install only when work is pending; Disable only when
                // nothing is pending. Styles are reapplied afterwards because they depend on
                // Enabled.
                btnInstall.Enabled = needsUpdate;
                btnPlay.Enabled = true;
                btnDisableMods.Enabled = !needsUpdate && missingMods.Count == 0;

                SetButtonStyle(btnInstall, BtnDefault, BtnDefaultDisabled);
                SetButtonStyle(btnDisableMods, BtnDestructive, BtnDefaultDisabled);

                if (!needsUpdate)
                {
                    var exePath = Path.Combine(gameDir, Strings.E());
                    // Assigning Text replaces the whole log, so earlier log lines disappear on
                    // every refresh.
                    txtStatus.Text = Strings.bA() + exePath;
                }
                else
                {
                    var pendingMods = new List<string>();
                    if (missingMods.Count > 0)
                    {
                        pendingMods.AddRange(missingMods);
                    }
                    if (outdatedMods.Count > 0)
                    {
                        pendingMods.AddRange(outdatedMods);
                    }
                    txtStatus.Text = Strings.BG() + string.Join(Strings.Bf(), pendingMods) + Strings.Bg();
                }

                // The extra note is added only when a disabled-mods folder exists and work is
                // pending; the next install moves that folder back into place.
                if (hasOldMods && needsUpdate)
                {
                    txtStatus.Text += Strings.ba();
                }
            }
            catch (Exception ex)
            {
                // On failure, Install and Play are re-enabled without reapplying their styles.
                Log(Strings.bB() + ex.Message);
                btnInstall.Enabled = true;
                btnPlay.Enabled = true;
            }
        }

        /// <summary>
        /// Manual install. It disables all buttons, shows a marquee, restores a disabled-mods
        /// folder over the current one, fetches the manifest, prunes unlisted folders and builds
        /// the list the same way CheckModUpdatesAsync does. Unlike DownloadModsAsync, it downloads
        /// every archive first, extracts them afterwards, and reports errors in a dialog. isBusy
        /// stays set across the awaited downloads, so timed checks skip meanwhile.
        /// </summary>
        private async void BtnInstall_Click(object sender, EventArgs e)
        {
            isBusy = true;
            try
            {
                btnInstall.Enabled = false;
                btnPlay.Enabled = false;
                btnDisableMods.Enabled = false;
                SetButtonStyle(btnInstall, BtnDefault, BtnDefaultDisabled);
                SetButtonStyle(btnPlay, BtnPositive, BtnDefaultDisabled);
                SetButtonStyle(btnDisableMods, BtnDestructive, BtnDefaultDisabled);
                progressBar.Visible = true;
                progressBar.Style = ProgressBarStyle.Marquee;
                Log(Strings.bb());

                if (!Directory.Exists(gameDir))
                {
                    // The game folder itself must exist. Only Play is re-enabled here;
                    // AbortDownloadProgress hides the bar and refreshes the other buttons.
                    MessageBox.Show(Strings.bC() + gameDir + Strings.bc(), Strings.am(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    btnPlay.Enabled = true;
                    SetButtonStyle(btnPlay, BtnPositive, BtnDefaultDisabled);
                    AbortDownloadProgress();
                    return;
                }

                // If mods were disabled, the backup replaces newModsDir entirely; the current
                // folder is deleted first because Directory.Move fails when the target already
                // exists.
                var oldModsDir = Path.Combine(gameDir, Strings.ar());
                if (Directory.Exists(oldModsDir))
                {
                    Log(Strings.bD());
                    if (Directory.Exists(newModsDir))
                    {
                        Directory.Delete(newModsDir, recursive: true);
                    }
                    Directory.Move(oldModsDir, newModsDir);
                    Log(Strings.bd());
                }

                Log(Strings.Bt());

                var manifestJson = await httpClient.GetStringAsync(Strings.BU());
                var manifest = JsonSerializer.Deserialize<ModManifest>(manifestJson);

                if (manifest?.Mods == null)
                {
                    // A manifest without mods aborts through the catch block below, which shows
                    // the message and refreshes the status.
                    throw new Exception(Strings.Bu());
                }

                RemoveUnknownMods(manifest.Mods);

                ModManifest savedManifest = null;
                var usedSavedManifest = File.Exists(localVersionsFile);
                if (usedSavedManifest)
                {
                    try
                    {
                        var savedJson = await File.ReadAllTextAsync(localVersionsFile);
                        savedManifest = JsonSerializer.Deserialize<ModManifest>(savedJson);
                    }
                    catch
                    {
                        usedSavedManifest = false;
                    }
                }

                var modsToUpdate = new List<string>();

                if (!usedSavedManifest || savedManifest == null)
                {
                    Log(Strings.Bv());
                    foreach (var modKeyValue in manifest.Mods)
                    {
                        modsToUpdate.Add(modKeyValue.Key);
                    }
                }
                else
                {
                    foreach (var modKeyValue in manifest.Mods)
                    {
                        var modName = modKeyValue.Key;
                        var remoteVersion = modKeyValue.Value.Version ?? Strings.BW();

                        var modExists = Directory.Exists(Path.Combine(newModsDir, modName));
                        var savedVersion = Strings.BW();
                        if (savedManifest.Mods != null && savedManifest.Mods.TryGetValue(modName, out var savedMod))
                        {
                            savedVersion = savedMod.Version ?? Strings.BW();
                        }

                        if (!modExists || CompareVersions(remoteVersion, savedVersion) > 0)
                        {
                            modsToUpdate.Add(modName);
                        }
                    }
                }

                // Nothing to install: the bar is hidden, a dialog is shown and status refreshed;
                // isBusy is still cleared by the finally block.
                if (modsToUpdate.Count == 0)
                {
                    Log(Strings.BY());
                    progressBar.Visible = false;
                    MessageBox.Show(Strings.bE(), Strings.be(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    RefreshModStatus();
                    return;
                }

                Log(Strings.bF() + modsToUpdate.Count + Strings.bf() + string.Join(Strings.Bf(), modsToUpdate));

                // This loop only logs whether each mod exists, with its remote and saved versions.
                foreach (var mod in modsToUpdate)
                {
                    var modExists = Directory.Exists(Path.Combine(newModsDir, mod));
                    var remoteVersion = manifest.Mods[mod].Version ?? Strings.BW();
                    var savedVersion = Strings.BW();
                    if (savedManifest?.Mods != null && savedManifest.Mods.TryGetValue(mod, out var savedMod))
                    {
                        savedVersion = savedMod.Version ?? Strings.BW();
                    }
                    Log(Strings.bG() + mod + Strings.bg() + (modExists ? Strings.bH() : Strings.aA()) + Strings.bh() + remoteVersion + Strings.bI() + savedVersion + Strings.bi());
                }

                if (!Directory.Exists(newModsDir))
                {
                    Directory.CreateDirectory(newModsDir);
                    Log(Strings.bJ());
                }

                // The bar is split evenly with integer division: 4 mods get 25 each, while 3 mods
                // get 33 each, so the bar tops out at 99.
                var totalMods = modsToUpdate.Count;
                var completedProgress = 0;
                var percentPerMod = totalMods > 0 ? 100 / totalMods : 100;
                progressBar.Style = ProgressBarStyle.Continuous;
                progressBar.Value = 0;

                var downloadedZipPaths = new Dictionary<string, string>();
                bool packageChanged = false;

                // Package names download from the fixed Strings.bK() address into a fixed file
                // name; every other mod gets an address from r2Service for an object key built
                // from its zip name. All archives are written to the temp folder.
                foreach (var mod in modsToUpdate)
                {
                    string downloadUrl;
                    string zipName;
                    if (IsPackage(mod))
                    {
                        zipName = Strings.bj();
                        downloadUrl = Strings.bK();
                        Log(Strings.bk() + mod + Strings.bL());
                    }
                    else
                    {
                        zipName = mod + Strings.bl();
                        var objectKey = Strings.bM() + zipName;
                        Log(Strings.bm() + mod + Strings.bN());
                        // The URL request sits between two log lines, so a failure here leaves
                        // only the first one in the log.
                        downloadUrl = await r2Service.GetPresignedDownloadUrlAsync(objectKey);
                        Log(Strings.bk() + mod + Strings.bN());
                    }

                    var zipPath = Path.Combine(Path.GetTempPath(), zipName);
                    var baseProgress = completedProgress;

                    // Shown progress is the mod's base share plus pct scaled to that share: with 4
                    // mods and the second at 40 percent, 25 + 40*25/100 = 35. Each update is
                    // marshalled with Invoke and clamped to 0..100.
                    await r2Service.DownloadFileAsync(downloadUrl, zipPath, (pct) =>
                    {
                        Invoke(new Action(() =>
                        {
                            var shownProgress = baseProgress + (int)(pct * percentPerMod / 100d);
                            progressBar.Value = Math.Min(100, Math.Max(0, shownProgress));
                        }));
                    });

                    // Zip paths are remembered per mod so extraction can run after all downloads;
                    // a failed download throws before this line and skips all extraction.
                    downloadedZipPaths[mod] = zipPath;
                    completedProgress += percentPerMod;
                    if (IsPackage(mod)) packageChanged = true;
                }

                Log(Strings.bn());
                progressBar.Style = ProgressBarStyle.Marquee;

                // Extraction handles three archive layouts: a top-level folder named Strings.C()
                // whose subfolders are each installed, a single folder named after the mod, or,
                // when neither exists, every top-level folder. Each target folder is deleted
                // before copying, so files from the previous version do not remain.
                foreach (var kvp in downloadedZipPaths)
                {
                    var modToExtract = kvp.Key;
                    var zipToExtract = kvp.Value;

                    if (!File.Exists(zipToExtract))
                    {
                        Log(Strings.bO() + modToExtract + Strings.bo());
                        continue;
                    }

                    // A per-mod scratch folder in temp is cleared before use, so leftovers from an
                    // earlier run cannot mix into this extraction.
                    var tempDir = Path.Combine(Path.GetTempPath(), modToExtract + Strings.bP());
                    if (Directory.Exists(tempDir))
                        Directory.Delete(tempDir, recursive: true);

                    Directory.CreateDirectory(tempDir);
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipToExtract, tempDir, overwriteFiles: true);

                    var modsSubDir = Path.Combine(tempDir, Strings.C());
                    if (Directory.Exists(modsSubDir))
                    {
                        foreach (var modEntry in Directory.GetDirectories(modsSubDir))
                        {
                            var modName = Path.GetFileName(modEntry);
                            var targetModDir = Path.Combine(newModsDir, modName);

                            if (Directory.Exists(targetModDir))
                                Directory.Delete(targetModDir, true);

                            CopyDirectory(modEntry, targetModDir);
                            Log(Strings.bp() + modName + Strings.bQ());
                        }
                    }
                    else
                    {
                        var modFolderInZip = Path.Combine(tempDir, modToExtract);
                        if (Directory.Exists(modFolderInZip))
                        {
                            var targetModDir = Path.Combine(newModsDir, modToExtract);
                            if (Directory.Exists(targetModDir))
                                Directory.Delete(targetModDir, true);

                            CopyDirectory(modFolderInZip, targetModDir);
                            Log(Strings.bp() + modToExtract + Strings.bQ());
                        }
                        else
                        {
                            foreach (var modEntry in Directory.GetDirectories(tempDir))
                            {
                                var modName = Path.GetFileName(modEntry);
                                var targetModDir = Path.Combine(newModsDir, modName);
                                if (Directory.Exists(targetModDir))
                                    Directory.Delete(targetModDir, true);
                                CopyDirectory(modEntry, targetModDir);
                                Log(Strings.bp() + modName + Strings.bQ());
                            }
                        }
                    }

                    // Relocation runs after copying into newModsDir, because it moves files
                    // between two mod folders that must already exist there.
                    RelocateModFiles(modToExtract);

                    Directory.Delete(tempDir, true);
                    File.Delete(zipToExtract);

                    // The versions file is updated right after each extraction, so if a later mod
                    // fails, the finished ones stay recorded and are not scheduled again while
                    // their folders remain.
                    await UpdateManifestEntryAsync(modToExtract, manifest);
                    Log(Strings.bq() + modToExtract + Strings.bR());
                }

                Log(Strings.br());
                progressBar.Visible = false;

                // When the launcher update has been started the application is exiting, so the
                // completion dialog and refresh are skipped.
                if (PromptLauncherUpdate(packageChanged))
                {
                    return;
                }

                MessageBox.Show(Strings.bS(), Strings.bs(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                RefreshModStatus();
            }
            catch (Exception ex)
            {
                // Any failure hides the bar, logs and shows the message, re-enables and restyles
                // Play, then refreshes status to reset the other buttons.
                progressBar.Visible = false;
                Log(Strings.au() + ex.Message);
                MessageBox.Show(Strings.bT() + ex.Message, Strings.bt(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                btnPlay.Enabled = true;
                SetButtonStyle(btnPlay, BtnPositive, BtnDefaultDisabled);
                RefreshModStatus();
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Automatic install used by CheckModUpdatesAsync for the given names. It keeps the same
        /// folder restore and extraction rules as BtnInstall_Click, but downloads and extracts each
        /// mod before starting the next, touches controls only through Invoke, and reports errors
        /// only in the log. The caller has already disabled the buttons; FinishDownloadProgress or
        /// AbortDownloadProgress restores them through RefreshModStatus.
        /// </summary>
        private async Task DownloadModsAsync(List<string> modNames, ModManifest manifest)
        {
            isBusy = true;
            try
            {
                if (!Directory.Exists(gameDir))
                {
                    Log(Strings.bU());
                    Invoke(new Action(AbortDownloadProgress));
                    return;
                }

                // Same restore as in BtnInstall_Click: an existing backup folder replaces the
                // current mods folder wholesale.
                var oldModsDir = Path.Combine(gameDir, Strings.ar());
                if (Directory.Exists(oldModsDir))
                {
                    Log(Strings.bD());
                    if (Directory.Exists(newModsDir))
                    {
                        Directory.Delete(newModsDir, recursive: true);
                    }
                    Directory.Move(oldModsDir, newModsDir);
                    Log(Strings.bd());
                }

                Log(Strings.bF() + modNames.Count + Strings.bf() + string.Join(Strings.Bf(), modNames));

                if (!Directory.Exists(newModsDir))
                {
                    Directory.CreateDirectory(newModsDir);
                    Log(Strings.bJ());
                }

                Invoke(new Action(ShowDownloadProgress));

                // Same even split as the manual path: 2 mods get 50 each.
                var totalMods = modNames.Count;
                var completedProgress = 0;
                var percentPerMod = totalMods > 0 ? 100 / totalMods : 100;
                bool packageChanged = false;

                foreach (var mod in modNames)
                {
                    string downloadUrl;
                    string zipName;
                    if (IsPackage(mod))
                    {
                        zipName = Strings.bj();
                        downloadUrl = Strings.bK();
                        Log(Strings.bk() + mod + Strings.bL());
                    }
                    else
                    {
                        zipName = mod + Strings.bl();
                        var objectKey = Strings.bM() + zipName;
                        Log(Strings.bm() + mod + Strings.bN());
                        downloadUrl = await r2Service.GetPresignedDownloadUrlAsync(objectKey);
                        Log(Strings.bk() + mod + Strings.bN());
                    }

                    var zipPath = Path.Combine(Path.GetTempPath(), zipName);
                    var baseProgress = completedProgress;

                    await r2Service.DownloadFileAsync(downloadUrl, zipPath, (pct) =>
                    {
                        Invoke(new Action(() =>
                        {
                            var shownProgress = baseProgress + (int)(pct * percentPerMod / 100d);
                            progressBar.Value = Math.Min(100, Math.Max(0, shownProgress));
                        }));
                    });

                    // The share is credited once the download completes and before extraction, so
                    // the bar reflects downloads only.
                    completedProgress += percentPerMod;
                    if (IsPackage(mod)) packageChanged = true;
                    Log(Strings.bu() + mod + Strings.bN());

                    // Extraction follows the same three archive layouts as BtnInstall_Click; the
                    // scratch folder and the zip are deleted once this mod is done.
                    var tempDir = Path.Combine(Path.GetTempPath(), mod + Strings.bP());
                    if (Directory.Exists(tempDir))
                        Directory.Delete(tempDir, recursive: true);

                    Directory.CreateDirectory(tempDir);
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, tempDir, overwriteFiles: true);

                    var modsSubDir = Path.Combine(tempDir, Strings.C());
                    if (Directory.Exists(modsSubDir))
                    {
                        foreach (var modEntry in Directory.GetDirectories(modsSubDir))
                        {
                            var modName = Path.GetFileName(modEntry);
                            var targetModDir = Path.Combine(newModsDir, modName);
                            if (Directory.Exists(targetModDir))
                                Directory.Delete(targetModDir, true);
                            CopyDirectory(modEntry, targetModDir);
                            Log(Strings.bp() + modName + Strings.bQ());
                        }
                    }
                    else
                    {
                        var modFolderInZip = Path.Combine(tempDir, mod);
                        if (Directory.Exists(modFolderInZip))
                        {
                            var targetModDir = Path.Combine(newModsDir, mod);
                            if (Directory.Exists(targetModDir))
                                Directory.Delete(targetModDir, true);
                            CopyDirectory(modFolderInZip, targetModDir);
                            Log(Strings.bp() + mod + Strings.bQ());
                        }
                        else
                        {
                            foreach (var modEntry in Directory.GetDirectories(tempDir))
                            {
                                var modName = Path.GetFileName(modEntry);
                                var targetModDir = Path.Combine(newModsDir, modName);
                                if (Directory.Exists(targetModDir))
                                    Directory.Delete(targetModDir, true);
                                CopyDirectory(modEntry, targetModDir);
                                Log(Strings.bp() + modName + Strings.bQ());
                            }
                        }
                    }

                    RelocateModFiles(mod);
                    Directory.Delete(tempDir, true);
                    File.Delete(zipPath);

                    // Recorded per mod, as in the manual path, so a later failure keeps earlier
                    // mods listed.
                    await UpdateManifestEntryAsync(mod, manifest);
                    Log(Strings.bq() + mod + Strings.bR());
                }

                Invoke(new Action(FinishDownloadProgress));
                Log(Strings.bV());
                // The return value is ignored: FinishDownloadProgress has already refreshed the
                // status, and an accepted update exits the application.
                PromptLauncherUpdate(packageChanged);
            }
            catch (Exception ex)
            {
                Log(Strings.bv() + ex.Message);
                // Errors leave earlier mods installed and recorded; the bar is hidden and status
                // recomputed on the UI thread.
                Invoke(new Action(AbortDownloadProgress));
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Read-modify-write of the versions file for one mod. A missing or unreadable file starts
        /// an empty manifest, the mod's entry is set to the remote version and lastUpdated is
        /// copied from the remote manifest. A mod absent from the remote manifest is logged, yet
        /// the file is still rewritten. Output is indented JSON, and errors are logged rather than
        /// thrown, so a failed write does not stop the install loop.
        /// </summary>
        private async Task UpdateManifestEntryAsync(string modName, ModManifest manifest)
        {
            try
            {
                ModManifest savedManifest = null;

                if (File.Exists(localVersionsFile))
                {
                    try
                    {
                        var savedJson = await File.ReadAllTextAsync(localVersionsFile);
                        savedManifest = JsonSerializer.Deserialize<ModManifest>(savedJson);
                    }
                    catch { }
                }

                savedManifest ??= new ModManifest
                {
                    Mods = new Dictionary<string, ModEntry>()
                };

                savedManifest.Mods ??= new Dictionary<string, ModEntry>();

                if (manifest.Mods != null && manifest.Mods.TryGetValue(modName, out var remoteFileMod))
                {
                    var remoteVersion = remoteFileMod?.Version ?? Strings.BW();

                    savedManifest.Mods[modName] = new ModEntry
                    {
                        Version = remoteVersion
                    };
                    savedManifest.LastUpdated = manifest.LastUpdated;

                    Log(Strings.bW() + modName + Strings.bw() + remoteVersion + Strings.bX());
                }
                else
                {
                    Log(Strings.bx() + modName + Strings.bY());
                }

                var options = new JsonSerializerOptions { WriteIndented = true };
                var json = JsonSerializer.Serialize(savedManifest, options);
                await File.WriteAllTextAsync(localVersionsFile, json);
            }
            catch (Exception ex)
            {
                Log(Strings.by() + modName + Strings.bg() + ex.Message);
            }
        }

        /// <summary>
        /// Deletes each direct subfolder of newModsDir whose name is not a manifest key, compared
        /// without case, so Foo and foo count as the same mod. Loose files are kept, and a failed
        /// deletion is logged without stopping the loop.
        /// </summary>
        private void RemoveUnknownMods(Dictionary<string, ModEntry> mods)
        {
            if (!Directory.Exists(newModsDir)) return;

            var validMods = new HashSet<string>(mods.Keys, StringComparer.OrdinalIgnoreCase);
            foreach (var folder in Directory.GetDirectories(newModsDir))
            {
                var folderName = Path.GetFileName(folder);
                if (!string.IsNullOrWhiteSpace(folderName) && !validMods.Contains(folderName))
                {
                    try
                    {
                        Directory.Delete(folder, recursive: true);
                        Log(Strings.aV() + folderName);
                    }
                    catch (Exception ex)
                    {
                        Log(Strings.av() + folderName + Strings.aW() + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Numeric when both strings parse as int, so 2 against 10 gives -1; otherwise an ordinal
        /// comparison ignoring case, where "1.2" against "1.3" is negative. Callers test only the
        /// sign or zero.
        /// </summary>
        private int CompareVersions(string v1, string v2)
        {
            if (int.TryParse(v1, out var i1) && int.TryParse(v2, out var i2))
            {
                return i1.CompareTo(i2);
            }
            return string.Compare(v1, v2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true only after ApplyLauncherUpdate has been called; returns false when no
        /// package changed, the user declines, or no update folder is found.
        /// </summary>
        private bool PromptLauncherUpdate(bool packageChanged)
        {
            if (!packageChanged) return false;

            if (MessageBox.Show(Strings.aw(), Strings.aX(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return false;
            }

            var updateDir = FindLauncherUpdateDir();
            if (string.IsNullOrWhiteSpace(updateDir))
            {
                MessageBox.Show(Strings.ax(), Strings.aY(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            ApplyLauncherUpdate(updateDir);
            return true;
        }

        /// <summary>
        /// Writes a script into the temp folder, named with the current process id, whose text is
        /// built from the update folder, the application folder, the process id and the executable
        /// path. The script is started through Strings.Bc() without a window, and the application
        /// then exits; any error shows a dialog and the launcher keeps running.
        /// </summary>
        private void ApplyLauncherUpdate(string sourceDir)
        {
            try
            {
                var exePath = Application.ExecutablePath;
                var appDir = Path.GetDirectoryName(exePath);
                if (string.IsNullOrWhiteSpace(appDir))
                {
                    MessageBox.Show(Strings.ay(), Strings.aY(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                var processId = Process.GetCurrentProcess().Id;
                var tempDir = Path.GetTempPath();
                var scriptPath = Path.Combine(tempDir, Strings.aZ() + processId + Strings.az());
                var script = Strings.BA() + sourceDir + Strings.Ba() + appDir + Strings.BB() + processId + Strings.Bb() + exePath + Strings.BC();
                File.WriteAllText(scriptPath, script);

                Process.Start(new ProcessStartInfo
                {
                    FileName = Strings.Bc(),
                    Arguments = Strings.BD() + scriptPath + Strings.Bd(),
                    UseShellExecute = false,
                    CreateNoWindow = true
                });
                // Application.Exit closes the open forms, so the overlay cleanup in
                // MainForm_FormClosing and the disposal in OnFormClosed still run.
                Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.BE() + ex.Message, Strings.aY(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Looks in newModsDir under the two package names IsPackage recognizes, in that order;
        /// returns null when neither folder exists.
        /// </summary>
        private string FindLauncherUpdateDir()
        {
            var path = Path.Combine(newModsDir, Strings.Be());
            if (Directory.Exists(path)) return path;

            path = Path.Combine(newModsDir, Strings.BF());
            if (Directory.Exists(path)) return path;

            return null;
        }

        /// <summary>
        /// Case-insensitive match against the same two names FindLauncherUpdateDir searches for.
        /// </summary>
        private static bool IsPackage(string modName)
        {
            return string.Equals(modName, Strings.Be(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(modName, Strings.BF(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Invoke target used by CheckModUpdatesAsync when nothing needs installing.
        /// </summary>
        private void RequestStatusRefresh()
        {
            RefreshModStatus();
        }

        /// <summary>
        /// Resets the bar to an empty continuous display; DownloadModsAsync calls it through Invoke
        /// before its downloads start.
        /// </summary>
        private void ShowDownloadProgress()
        {
            progressBar.Visible = true;
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.Value = 0;
        }

        /// <summary>
        /// Both this and AbortDownloadProgress hide the bar and refresh status; they differ only in
        /// which outcome of DownloadModsAsync calls them.
        /// </summary>
        private void FinishDownloadProgress()
        {
            progressBar.Visible = false;
            RefreshModStatus();
        }

        private void AbortDownloadProgress()
        {
            progressBar.Visible = false;
            RefreshModStatus();
        }

        /// <summary>
        /// Overlay positions use the form's screen bounds, which are settled once Shown fires. The
        /// status frame image must load before its overlay is placed, and the picture box that also
        /// received it is hidden at the end.
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            LoadOverlayImages();
            CenterPlayButton();
            CenterLogPanel();
            LoadStatusFrameImage();
            UpdateStatusFrameOverlayPosition();
            LoadLogoImage();
            pictureBoxEmberlight.Visible = false;
        }

        /// <summary>
        /// Loads three images and creates and places their overlays; any exception is swallowed, so
        /// the form works without these images.
        /// </summary>
        private void LoadOverlayImages()
        {
            try
            {
                chatImage = LoadImage(Strings.aJ());
                groupMeImage = LoadImage(Strings.aj());
                groupDiscordImage = LoadImage(Strings.aK());

                InitializeChatOverlay();
                InitializeGroupMeOverlay();
                InitializeGroupDiscordOverlay();
                UpdateChatOverlayPosition();
                UpdateGroupMeOverlayPosition();
                UpdateGroupDiscordOverlayPosition();
            }
            catch
            {
            }
        }

        private void LoadStatusFrameImage()
        {
            try
            {
                // Image files live in a subfolder of the application directory named by
                // Strings.ak(), the same folder LoadLogoImage and LoadImage read from.
                var path = Path.Combine(AppContext.BaseDirectory, Strings.ak(), Strings.aL());
                if (!File.Exists(path)) return;
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var image = System.Drawing.Image.FromStream(fs);
                // Copied into a new Bitmap so the file stream can be closed; a GDI+ image built
                // from a stream needs that stream for its whole lifetime.
                statusFrameImage = new Bitmap(image);
                pictureBoxEmberlight.Image = statusFrameImage;
                pictureBoxEmberlight.Size = statusFrameImage.Size;
                InitializeStatusFrameOverlay();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Created once, and an existing undisposed overlay is reused; as an owned window it stays
        /// above the form and is minimized with it.
        /// </summary>
        private void InitializeStatusFrameOverlay()
        {
            if (statusFrameOverlayForm != null && !statusFrameOverlayForm.IsDisposed) return;
            statusFrameOverlayForm = new ImageOverlayForm
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                TopMost = false,
                Owner = this
            };
        }

        private void LoadLogoImage()
        {
            try
            {
                var path = Path.Combine(AppContext.BaseDirectory, Strings.ak(), Strings.al());
                if (!File.Exists(path)) return;
                using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                using var image = System.Drawing.Image.FromStream(fs);
                logoImage = new Bitmap(image);
                pictureBoxLogo.Image = logoImage;
                // Sent to the back so the docked logo, which fills the client area, does not cover
                // the other controls.
                pictureBoxLogo.SendToBack();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null when the file is absent, and the matching Update...Position method then
        /// leaves that overlay hidden; read errors propagate to LoadOverlayImages.
        /// </summary>
        private Image LoadImage(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, Strings.ak(), fileName);
            if (!File.Exists(path))
            {
                return null;
            }

            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var source = System.Drawing.Image.FromStream(stream);
            return new Bitmap(source);
        }

        /// <summary>
        /// Same create-once pattern as InitializeStatusFrameOverlay.
        /// </summary>
        private void InitializeChatOverlay()
        {
            if (chatOverlayForm != null && !chatOverlayForm.IsDisposed) return;
            chatOverlayForm = new ImageOverlayForm
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                TopMost = false,
                Owner = this
            };
        }

        private void InitializeGroupMeOverlay()
        {
            if (groupMeOverlayForm != null && !groupMeOverlayForm.IsDisposed) return;
            groupMeOverlayForm = new ImageOverlayForm
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                TopMost = false,
                Owner = this
            };
        }

        private void InitializeGroupDiscordOverlay()
        {
            if (groupDiscordOverlayForm != null && !groupDiscordOverlayForm.IsDisposed) return;
            groupDiscordOverlayForm = new ImageOverlayForm
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                TopMost = false,
                Owner = this
            };
        }

        /// <summary>
        /// Lets 145 pixels of the overlay overlap the form's left edge, with its bottom 50 pixels
        /// above the form's bottom; with Left 100 and a 300-wide image, x is -55.
        /// </summary>
        private void UpdateChatOverlayPosition()
        {
            if (chatOverlayForm == null || chatOverlayForm.IsDisposed || chatImage == null) return;
            if (WindowState == FormWindowState.Minimized)
            {
                chatOverlayForm.Hide();
                return;
            }
            var chatSize = ChatSize(chatImage);
            chatOverlayForm.UpdateImage(chatImage, chatSize);
            var targetTop = this.Top + (this.Height - chatSize.Height) + -50;
            chatOverlayForm.Location = new Point(this.Left - chatSize.Width + 145, targetTop);
            chatOverlayForm.Show();
        }

        /// <summary>
        /// Puts the overlay's left edge 200 pixels inside the form's right edge, with its bottom 45
        /// pixels above the form's bottom.
        /// </summary>
        private void UpdateGroupMeOverlayPosition()
        {
            if (groupMeOverlayForm == null || groupMeOverlayForm.IsDisposed || groupMeImage == null) return;
            if (WindowState == FormWindowState.Minimized)
            {
                groupMeOverlayForm.Hide();
                return;
            }
            var groupMeSize = ChatSize(groupMeImage);
            groupMeOverlayForm.UpdateImage(groupMeImage, groupMeSize);
            var targetTop = this.Top + (this.Height - groupMeSize.Height) + -50 + 5;
            groupMeOverlayForm.Location = new Point(this.Right - 145 - 55, targetTop);
            groupMeOverlayForm.Show();
        }

        /// <summary>
        /// Centered horizontally on the form at the image's own size, with its bottom edge at Top +
        /// 340; a form narrower than the image clamps the offset to 0.
        /// </summary>
        private void UpdateGroupDiscordOverlayPosition()
        {
            if (groupDiscordOverlayForm == null || groupDiscordOverlayForm.IsDisposed || groupDiscordImage == null) return;
            if (WindowState == FormWindowState.Minimized)
            {
                groupDiscordOverlayForm.Hide();
                return;
            }
            var gSize = groupDiscordImage.Size;
            groupDiscordOverlayForm.UpdateImage(groupDiscordImage, gSize);
            var targetLeft = this.Left + Math.Max(0, (this.Width - gSize.Width) / 2);
            groupDiscordOverlayForm.Location = new Point(targetLeft, this.Top - gSize.Height + 340);
            groupDiscordOverlayForm.Show();
        }

        /// <summary>
        /// Size at which the two bottom overlays are drawn, rounded and never smaller than 1x1.
        /// </summary>
        private Size ChatSize(Image image)
        {
            var targetMaxWidth = Math.Max(Width / 3, image.Width);
            var scale = 1.0;
            if (image.Width > targetMaxWidth)
            {
                scale = (double)targetMaxWidth / image.Width;
            }

            var width = (int)Math.Round(image.Width * scale);
            var height = (int)Math.Round(image.Height * scale);
            return new Size(Math.Max(1, width), Math.Max(1, height));
        }

        /// <summary>
        /// Starts the file in gameDir with fixed arguments and gameDir as working directory; it
        /// does not wait for the process or change any button.
        /// </summary>
        private void BtnPlay_Click(object sender, EventArgs e)
        {
            try
            {
                var exePath = Path.Combine(gameDir, Strings.E());
                if (!File.Exists(exePath))
                {
                    MessageBox.Show(Strings.aM() + exePath, Strings.am(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                Log(Strings.aN());
                var processInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = Strings.an(),
                    WorkingDirectory = gameDir,
                    UseShellExecute = false
                };

                Process.Start(processInfo);
                Log(Strings.aO());
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.ao() + ex.Message, Strings.aP(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log(Strings.ap() + ex.Message);
            }
        }

        /// <summary>
        /// After confirmation, moves newModsDir, versions file included, to a backup folder in
        /// gameDir, replacing any earlier backup. The next install moves it back, and while it
        /// exists the timed checks do nothing.
        /// </summary>
        private void BtnDisableMods_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Directory.Exists(newModsDir))
                {
                    MessageBox.Show(Strings.aQ(), Strings.aC(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                if (MessageBox.Show(Strings.aq(), Strings.aR(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

                var backupPath = Path.Combine(gameDir, Strings.ar());
                if (Directory.Exists(backupPath))
                {
                    Directory.Delete(backupPath, recursive: true);
                }

                Directory.Move(newModsDir, backupPath);
                Log(Strings.aS());

                MessageBox.Show(Strings.@as(), Strings.aT(), MessageBoxButtons.OK, MessageBoxIcon.Information);

                RefreshModStatus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Strings.at() + ex.Message, Strings.aU(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                Log(Strings.au() + ex.Message);
            }
        }

        /// <summary>
        /// Acts only on a real change of state. Minimizing hides all four overlays; any other state
        /// defers ApplyWindowState through BeginInvoke, so it runs after the current resize
        /// handling.
        /// </summary>
        private void HandleWindowStateChange()
        {
            if (lastWindowState == WindowState) return;
            lastWindowState = WindowState;

            if (WindowState == FormWindowState.Minimized)
            {
                chatOverlayForm?.Hide();
                groupMeOverlayForm?.Hide();
                groupDiscordOverlayForm?.Hide();
                statusFrameOverlayForm?.Hide();
            }
            else
            {
                BeginInvoke(new Action(ApplyWindowState));
            }
        }

        /// <summary>
        /// Repositions all four overlays; skipped while minimized so hidden overlays are not shown
        /// again.
        /// </summary>
        private void ApplyWindowState()
        {
            if (WindowState == FormWindowState.Minimized) return;
            UpdateChatOverlayPosition();
            UpdateGroupMeOverlayPosition();
            UpdateGroupDiscordOverlayPosition();
            UpdateStatusFrameOverlayPosition();
        }

        /// <summary>
        /// Closes and disposes each overlay that still exists before the main form goes away.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (chatOverlayForm != null && !chatOverlayForm.IsDisposed)
            {
                chatOverlayForm.Close();
                chatOverlayForm.Dispose();
            }

            if (groupMeOverlayForm != null && !groupMeOverlayForm.IsDisposed)
            {
                groupMeOverlayForm.Close();
                groupMeOverlayForm.Dispose();
            }

            if (groupDiscordOverlayForm != null && !groupDiscordOverlayForm.IsDisposed)
            {
                groupDiscordOverlayForm.Close();
                groupDiscordOverlayForm.Dispose();
            }

            if (statusFrameOverlayForm != null && !statusFrameOverlayForm.IsDisposed)
            {
                statusFrameOverlayForm.Close();
                statusFrameOverlayForm.Dispose();
            }
        }

        /// <summary>
        /// Appends a colored timestamp, then the message. From another thread it re-enters itself
        /// through Invoke, which blocks the caller until the text is appended. Each call scrolls to
        /// the end and resyncs the custom scrollbar.
        /// </summary>
        private void Log(string message)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => Log(message)));
            }
            else
            {
                txtStatus.SelectionStart = txtStatus.TextLength;
                // With the caret at the end and no selection, SelectionColor applies to the text
                // appended next, giving the timestamp and the message different colors.
                var timestampColor = Color.FromArgb(236, 197, 90);
                txtStatus.SelectionColor = timestampColor;
                txtStatus.AppendText(Strings.BH() + DateTime.Now.ToString(Strings.Bh()) + Strings.BI());
                txtStatus.SelectionColor = ChromeMutedColor;
                txtStatus.AppendText(message);
                txtStatus.SelectionStart = txtStatus.TextLength;
                txtStatus.ScrollToCaret();
                UpdateLogScrollBar();
            }
        }

        /// <summary>
        /// Recursive copy that creates target folders as needed and overwrites existing files;
        /// files already in the target but not in the source are kept, which is why callers delete
        /// the target first.
        /// </summary>
        private void CopyDirectory(string source, string target)
        {
            DirectoryInfo dir = new DirectoryInfo(source);
            DirectoryInfo[] dirs = dir.GetDirectories();

            Directory.CreateDirectory(target);

            foreach (FileInfo file in dir.GetFiles())
            {
                string targetFilePath = Path.Combine(target, file.Name);
                file.CopyTo(targetFilePath, overwrite: true);
            }

            foreach (DirectoryInfo subDir in dirs)
            {
                string newDestinationDir = Path.Combine(target, subDir.Name);
                CopyDirectory(subDir.FullName, newDestinationDir);
            }
        }

        /// <summary>
        /// Shape of both the remote manifest and the local versions file: a lastUpdated string and
        /// a mods object keyed by mod name. The explicit JSON names matter because System.Text.Json
        /// matches property names case-sensitively by default.
        /// </summary>
        private class ModManifest
        {
            [JsonPropertyName("lastUpdated")]
            public string LastUpdated { get; set; }
            [JsonPropertyName("mods")]
            public Dictionary<string, ModEntry> Mods { get; set; }
        }

        /// <summary>
        /// One mod's version string, which may be null; callers substitute Strings.BW() when it is.
        /// </summary>
        private class ModEntry
        {
            [JsonPropertyName("version")]
            public string Version { get; set; }
        }
    }
}
