using System.Configuration;

namespace ca
{
    // The launcher's texts, names and settings. The game is called Emberfall here: for a real game,
    // set the exe E(), the folder p() and the paths G(), j(), K(), k(), L(), and the mod names
    // ad(), aD(), BZ(), Bz() with the files af(), aG() and the folder aE().
    public static class Strings
    {
        // Window and controls
        public static string A() => "SolraVan Launcher";
        public static string a() => "v";
        public static string B() => " ";
        public static string b() => "SolraVan.ico";
        /// <summary>
        /// Control names: the tests find controls by these, and each must be unique on the form,
        /// since the lookup takes exactly one match.
        /// </summary>
        public static string Q() => "titleBarPanel";
        public static string U() => "Segoe UI";
        public static string u() => "lblTitle";
        public static string q() => "Segoe UI";
        public static string r() => "X";
        public static string R() => "btnClose";
        public static string s() => "_";
        public static string S() => "btnMinimize";
        public static string t() => "";
        public static string T() => "lblVersion";
        public static string V() => "lblStatus";
        public static string v() => "pictureBoxEmberlight";
        public static string W() => "pictureBoxLogo";
        public static string w() => "logPanel";
        public static string X() => "logScrollBar";
        public static string x() => "Consolas";
        public static string Y() => "txtStatus";
        public static string y() => "Checking the game and its mods...";
        public static string Z() => "progressBar";
        public static string z() => "btnInstall";
        public static string aA() => "Install";
        public static string aa() => "btnPlay";
        public static string aB() => "Play";
        public static string ab() => "btnDisableMods";
        public static string aC() => "Disable mods";
        public static string ac() => "MainForm";

        // Art in the assets folder beside the exe
        public static string ak() => "assets";
        public static string aJ() => "chat.png";
        public static string aj() => "group-me.png";
        public static string aK() => "group-discord.png";
        public static string aL() => "status-frame.png";
        public static string al() => "logo.png";

        // The game and where Steam keeps it
        public static string E() => "Emberfall.exe";
        /// <summary>
        /// Launch arguments; the tests expect the game to receive exactly this string.
        /// </summary>
        public static string an() => "-windowed -nointro";
        public static string G() => @"C:\Program Files (x86)\Steam\steamapps\common\Emberfall";
        /// <summary>
        /// Drive letters. Each one followed by l() makes a root such as "D:\", and that root
        /// followed by j() gives "D:\SteamLibrary\steamapps\common\Emberfall".
        /// </summary>
        public static string g() => "C";
        public static string H() => "D";
        public static string h() => "E";
        public static string I() => "F";
        public static string i() => "G";
        public static string J() => "H";
        public static string l() => @":\";
        public static string j() => @"SteamLibrary\steamapps\common\Emberfall";
        public static string K() => @"Steam\steamapps\common\Emberfall";
        public static string k() => @"Program Files (x86)\Steam\steamapps\common\Emberfall";
        public static string L() => @"Program Files\Steam\steamapps\common\Emberfall";
        public static string M() => "Steam";
        public static string m() => "steamapps";
        /// <summary>
        /// The tests write this file at Steam\steamapps under the working folder, with one library
        /// entry.
        /// </summary>
        public static string N() => "libraryfolders.vdf";
        /// <summary>
        /// This is the key with its quotes, as it stands in the VDF; its value is a library root.
        /// </summary>
        public static string n() => "\"path\"";
        /// <summary>
        /// A VDF value writes each backslash doubled. O() is that form and o() the single one, so
        /// "D:\\Games" reads back as "D:\Games".
        /// </summary>
        public static string O() => @"\\";
        public static string o() => @"\";
        /// <summary>
        /// A library root joined with m(), P() and p() gives the game folder, for example
        /// "D:\Games\steamapps\common\Emberfall".
        /// </summary>
        public static string P() => "common";
        public static string p() => "Emberfall";

        // Mods folder, versions file and the known mods
        public static string C() => "Mods";
        /// <summary>
        /// This file lies inside the Mods folder. Under a top-level "mods" object it maps each mod
        /// name to an object holding "version".
        /// </summary>
        public static string c() => "mod-versions.json";
        /// <summary>
        /// This folder lies beside Mods in the game folder; disabling moves the whole Mods folder
        /// to this name.
        /// </summary>
        public static string ar() => "Mods_disabled";
        public static string ad() => "EmberCore";
        public static string BZ() => "EmberHUD";
        public static string Bz() => "QuestTracker";
        /// <summary>
        /// The plugin files af() and aG() go into EmberCore's aE() folder. When that folder is
        /// missing they stay where they were unpacked.
        /// </summary>
        public static string aD() => "EmberCorePlugins";
        public static string aE() => "plugins";
        public static string af() => "LootFilter.dll";
        public static string aG() => "LootFilter.json";
        public static string Be() => "SolraVan";
        public static string BF() => "SolraVanLauncher";
        public static string BW() => "0";

        // Manifest and bucket
        public static string BU() => ConfigurationManager.AppSettings["ManifestUrl"];
        public static string bK() => ConfigurationManager.AppSettings["LauncherPackageUrl"];
        /// <summary>
        /// This is the key prefix of the mods in the bucket; the tests place each mod's files under
        /// it, in a folder named after the mod.
        /// </summary>
        public static string bM() => "mods/";
        public static string bl() => ".zip";
        public static string bj() => "SolraVan.zip";
        public static string bP() => "_unpack";

        // Log
        public static string BH() => "\n[";
        /// <summary>
        /// BH(), a time in Bh()'s 24-hour format and BI() start each log line, as in "\n[14:05:09]
        /// Game started.". The tests match this shape.
        /// </summary>
        public static string Bh() => "HH:mm:ss";
        public static string BI() => "] ";
        public static string Bf() => ", ";
        public static string D() => "Moved the versions file into the Mods folder.";
        public static string d() => "Could not move the versions file: ";
        public static string e() => "Game found: ";
        public static string F() => "Game not found at: ";
        public static string f() => "Install the game through Steam, then restart the launcher.";
        public static string ae() => "The plugin mod was not unpacked; nothing to move.";
        public static string aF() => "The plugins folder of EmberCore is missing; the plugin files stay where they are.";
        public static string ag() => "Could not move the plugin files: ";
        public static string aH() => "Plugin file ";
        public static string ah() => " not found, skipped.";
        public static string aI() => "Moved ";
        public static string ai() => " into the plugins folder.";
        public static string aN() => "Starting the game...";
        public static string aO() => "Game started.";
        public static string ap() => "Launch failed: ";
        public static string aS() => "Mods disabled: the Mods folder was moved aside.";
        public static string au() => "Error: ";
        public static string aV() => "Removed a mod the manifest does not list: ";
        public static string av() => "Could not remove ";
        public static string aW() => ": ";
        public static string Bs() => "An update is already running; check skipped.";
        public static string BT() => "Mods are disabled; the automatic update is paused.";
        public static string Bt() => "Reading the mod manifest...";
        public static string Bu() => "The manifest lists no mods.";
        public static string BV() => "Could not read the versions file: ";
        public static string Bv() => "No versions file yet: every mod will be installed.";
        public static string Bw() => "Found ";
        public static string BX() => " mod update(s): ";
        public static string Bx() => "Downloading the updates...";
        public static string BY() => "All mods are up to date.";
        public static string By() => "Update check failed: ";
        public static string bB() => "Could not read the mod status: ";
        public static string bb() => "Installing mods...";
        public static string bD() => "Restoring the disabled mods...";
        public static string bd() => "Disabled mods restored.";
        public static string bF() => "Downloading ";
        public static string bf() => " mod(s): ";
        public static string bG() => "Mod ";
        public static string bg() => ": ";
        public static string bH() => "Update";
        public static string bh() => " (version ";
        public static string bI() => ", installed ";
        public static string bi() => ")";
        public static string bJ() => "Created the Mods folder.";
        public static string bk() => "Downloading ";
        public static string bL() => " (launcher package)...";
        public static string bm() => "Signing the download of ";
        public static string bN() => "...";
        public static string bu() => "Unpacking ";
        public static string bn() => "Unpacking the mods...";
        public static string bO() => "The download of ";
        public static string bo() => " is missing; skipped.";
        public static string bp() => "Installed ";
        public static string bQ() => " into the Mods folder.";
        public static string bq() => "Done: ";
        public static string bR() => " is up to date.";
        public static string br() => "All downloads are installed.";
        public static string bU() => "The game folder was not found; the update is skipped.";
        public static string bV() => "Automatic update finished.";
        public static string bv() => "Automatic update failed: ";
        public static string bW() => "Recorded ";
        public static string bw() => " version ";
        public static string bX() => ".";
        public static string bx() => "The manifest has no entry for ";
        public static string bY() => "; no version recorded.";
        public static string by() => "Could not record the version of ";

        // Status box
        public static string bA() => "Mods are up to date. Ready to play: ";
        public static string BG() => "Mods to install or update: ";
        /// <summary>
        /// These start with a newline so they go below the status line.
        /// </summary>
        public static string BS() => "\nDownloading...";
        public static string Bg() => "\nPress Install to download them.";
        public static string ba() => "\nThe mods are disabled: Install brings them back.";

        // Dialogs
        public static string am() => "Game not found";
        public static string aM() => "The game's executable was not found: ";
        public static string ao() => "Could not start the game: ";
        public static string aP() => "Launch failed";
        public static string aQ() => "There is no Mods folder to disable.";
        public static string aq() => "Disable all mods? The Mods folder is moved aside until you press Install.";
        public static string aR() => "Disable mods?";
        public static string @as() => "The mods are disabled. Press Install to bring them back.";
        public static string aT() => "Mods disabled";
        public static string at() => "Could not disable the mods: ";
        public static string aU() => "Error";
        public static string bC() => "The game folder was not found: ";
        public static string bc() => "\nInstall the game through Steam first.";
        public static string bE() => "All mods are already up to date.";
        public static string be() => "Up to date";
        public static string bS() => "The mods are installed and up to date.";
        public static string bs() => "Install complete";
        public static string bT() => "The install failed: ";
        public static string bt() => "Install failed";

        // Launcher self-update: a Windows PowerShell script that waits for the launcher to end,
        // copies the update folder over the launcher's folder and starts the launcher again
        public static string aw() => "A new version of the launcher was downloaded. Install it and restart now?";
        public static string aX() => "Launcher update";
        public static string ax() => "The launcher update was not found in the Mods folder.";
        public static string aY() => "Launcher update";
        public static string ay() => "The launcher's folder could not be found.";
        public static string BE() => "Could not start the launcher update: ";
        public static string aZ() => "solravan-update-";
        public static string az() => ".ps1";
        /// <summary>
        /// Joined with the values, these give one assignment per line for $source, $target,
        /// $launcherPid and $exe, followed by the script body. Paths sit between single quotes,
        /// where PowerShell takes everything literally; a single quote inside a path must be
        /// doubled.
        /// </summary>
        public static string BA() => "$source = '";
        public static string Ba() => "'\r\n$target = '";
        /// <summary>
        /// The process id goes in unquoted, as a number.
        /// </summary>
        public static string BB() => "'\r\n$launcherPid = ";
        public static string Bb() => "\r\n$exe = '";
        /// <summary>
        /// The script polls every 500 ms until the launcher's process is gone, since its files
        /// cannot be overwritten while it runs. It then copies the contents of $source, not the
        /// folder itself, over $target and starts the exe.
        /// </summary>
        public static string BC() => "'\r\nwhile (Get-Process -Id $launcherPid -ErrorAction SilentlyContinue) { Start-Sleep -Milliseconds 500 }\r\n"
            + "Copy-Item -Path (Join-Path $source '*') -Destination $target -Recurse -Force\r\nStart-Process -FilePath $exe\r\n";
        public static string Bc() => "powershell";
        /// <summary>
        /// -NoProfile skips the user's profile scripts, and -ExecutionPolicy Bypass lets the
        /// unsigned script run. Bd() closes the quotes around the script path, which may hold
        /// spaces.
        /// </summary>
        public static string BD() => "-NoProfile -ExecutionPolicy Bypass -File \"";
        public static string Bd() => "\"";
    }
}
