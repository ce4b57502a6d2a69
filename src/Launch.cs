using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Net;
using Microsoft.Win32;
using System.IO;
using System.Reflection;
using System.Management;
using Newtonsoft.Json;
using System.Text;
using System.Configuration;

namespace Launch
{
    /// <summary>
    /// Holds the panel base URL and the path-tracking state (isMessageBoxShown, file names, key)
    /// shared by all members. Most network helpers create their own client per call and turn
    /// failures into null, -1 or an error string instead of throwing.
    /// </summary>
    public class Launch
    {
        /// <summary>
        /// Read once at construction; every endpoint below is this value plus a fixed path, so a
        /// missing key makes each URL start at the path alone.
        /// </summary>
        public string PanelUrl = ConfigurationManager.AppSettings[ "PanelUrl" ];
        public string LauncherUpdateUrl => PanelUrl + "/Launcher/update.php";
        public const int ExpectedLauncherVersion = 231;
        /// <summary>
        /// Any version other than -1 that differs from ExpectedLauncherVersion starts the updater,
        /// so a lower online number triggers it too. For example, 231 does nothing and 232 or 230
        /// updates. Because the method is async void, callers cannot await it, and errors stop
        /// here.
        /// </summary>
        public async void CheckLauncherVersion()
        {
            try
            {
                int version = await GetOnlineLauncherVersion();
                if ( version != -1 && version != ExpectedLauncherVersion )
                {
                    StartUpdate();
                }
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// The whole response body must parse as an int. Integer parsing allows surrounding white
        /// space, so "231\n" gives 231, while text such as "v231" or any request failure gives -1,
        /// which CheckLauncherVersion treats as no answer.
        /// </summary>
        public async Task<int> GetOnlineLauncherVersion()
        {
            try
            {
                using ( HttpClient client = new HttpClient() )
                {
                    string json = await client.GetStringAsync( LauncherUpdateUrl ) ;
    
                    if ( int.TryParse( json, out int version ) )
                    {
                        return version;
                    }
                }
            }
            catch ( Exception )
            {
            }
    
            return -1;
        }
    
        public void StartUpdate()
        {
            try
            {
                // The updater is looked for beside the running assembly, not in the working
                // directory, so it is found however the launcher was started.
                string currentDirectory = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
                string filePath = Path.Combine( currentDirectory, "Launcher Auto Update.exe" );
    
                // A download happens only when the file is absent, so an updater already on disk
                // is reused as it is.
                if ( !File.Exists( filePath ) )
                {
                    using ( WebClient client = new WebClient() )
                    {
                        client.DownloadFile( PanelUrl + "/Launcher/update/Launcher Auto Update.exe", filePath );
                    }
                }
    
                Process.Start( filePath );
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// Posts one form field holding the URL-encoded message to Dis.php and returns the response
        /// body. A non-success status gives an "Error: status - reason" string and an exception
        /// gives "Exception: message", so the task never faults. The callers shown await it but
        /// discard the string.
        /// </summary>
        public async Task<string> BanDiscordLog( string message )
        {
            try
            {
                string serverUrl = PanelUrl + "/Launcher/Dis.php";
    
                using ( HttpClient client = new HttpClient() )
                {
                    StringContent content = new StringContent( $"message={WebUtility.UrlEncode( message )}&Oboor=2024", Encoding.UTF8, "application/x-www-form-urlencoded" );
                    HttpResponseMessage response = await client.PostAsync( serverUrl, content );
    
                    if ( response.IsSuccessStatusCode )
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        return $"Error: {response.StatusCode} - {response.ReasonPhrase}";
                    }
                }
            }
            catch ( Exception ex )
            {
                return $"Exception: {ex.Message}";
            }
        }
    
        /// <summary>
        /// Same request and return rules as BanDiscordLog against the same endpoint; only the call
        /// sites differ.
        /// </summary>
        public async Task<string> ConnectDiscordLog( string message )
        {
            try
            {
                string serverUrl = PanelUrl + "/Launcher/Dis.php";
    
                using ( HttpClient client = new HttpClient() )
                {
                    StringContent content = new StringContent( $"message={WebUtility.UrlEncode( message )}&Oboor=2024", Encoding.UTF8, "application/x-www-form-urlencoded" );
                    HttpResponseMessage response = await client.PostAsync( serverUrl, content );
    
                    if ( response.IsSuccessStatusCode )
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        return $"Error: {response.StatusCode} - {response.ReasonPhrase}";
                    }
                }
            }
            catch ( Exception ex )
            {
                return $"Exception: {ex.Message}";
            }
        }
    
        /// <summary>
        /// Same request and return rules as the two log methods above; used when the country check
        /// finds a non-IR address.
        /// </summary>
        public async Task<string> VPNDiscordLog( string message )
        {
            try
            {
                string serverUrl = PanelUrl + "/Launcher/Dis.php";
    
                using ( HttpClient client = new HttpClient() )
                {
                    StringContent content = new StringContent( $"message={WebUtility.UrlEncode( message )}&Oboor=2024", Encoding.UTF8, "application/x-www-form-urlencoded" );
                    HttpResponseMessage response = await client.PostAsync( serverUrl, content );
    
                    if ( response.IsSuccessStatusCode )
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        return $"Error: {response.StatusCode} - {response.ReasonPhrase}";
                    }
                }
            }
            catch ( Exception ex )
            {
                return $"Exception: {ex.Message}";
            }
        }
    
        /// <summary>
        /// Uses ipinfo.io's country endpoint, which answers with a two-letter code, and trims the
        /// trailing line break. Any failure returns null, which ConnectToServer treats as "no
        /// warning". A null ip is formatted as an empty string, so the URL then holds "//".
        /// </summary>
        public string GetCountryFromIp( string ip )
        {
            try
            {
                using ( WebClient webClient = new WebClient() )
                {
                    return webClient.DownloadString( $"https://ipinfo.io/{ip}/country" ).Trim();
                }
            }
            catch ( Exception )
            {
                return null;
            }
        }
    
        /// <summary>
        /// Expects a JSON body with an "ip" property, read through dynamic access. A network or
        /// parse error returns null rather than throwing.
        /// </summary>
        public async Task<string> GetPublicIpAsync()
        {
            try
            {
                using ( HttpClient httpClient = new HttpClient() )
                {
                    string jsonResult = await httpClient.GetStringAsync( PanelUrl + "/Launcher/users/user2.php" );
    
                    dynamic jsonObject = JsonConvert.DeserializeObject( jsonResult );
                    return jsonObject.ip;
                }
            }
            catch ( Exception )
            {
                return null;
            }
        }
    
        /// <summary>
        /// Same as GetPublicIpAsync but against user.php. Its result is the one passed to the
        /// country lookup and shown to the player.
        /// </summary>
        public async Task<string> GetIpAsync()
        {
            try
            {
                using ( HttpClient httpClient = new HttpClient() )
                {
                    string jsonResult = await httpClient.GetStringAsync( PanelUrl + "/Launcher/users/user.php" );
    
                    dynamic jsonObject = JsonConvert.DeserializeObject( jsonResult );
                    return jsonObject.ip;
                }
            }
            catch ( Exception )
            {
                return null;
            }
        }
    
        /// <summary>
        /// Gathers the serial, both addresses and the country, then posts them through
        /// SendDataToDatabase. It is async void, so ConnectToServer's call runs it without waiting,
        /// and it stops at its first await.
        /// </summary>
        public async void Etesal()
        {
            try
            {
                string Serial = GetSerial();
                string publicIp = await GetPublicIpAsync();
                string ip = await GetIpAsync();
                string country = GetCountryFromIp( ip );
                // A null address or country is formatted as an empty value in the form body.
                await SendDataToDatabase( Serial, ip, publicIp, country );
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// The four values are interpolated straight into an urlencoded form body. The response is
        /// read but not used, and every error is swallowed.
        /// </summary>
        public async Task SendDataToDatabase( string Serial, string ip, string publicIp, string country )
        {
            try
            {
                string serverUrl = PanelUrl + "/Launcher/connect.php";
                string postData = $"SerialcKarbar={Serial}&ShEnAsEkArBaR={ip}&ShEnAsEkArBaR2={publicIp}&country={country}";
    
                using ( HttpClient client = new HttpClient() )
                {
                    StringContent content = new StringContent( postData, Encoding.UTF8, "application/x-www-form-urlencoded" );
                    HttpResponseMessage response = await client.PostAsync( serverUrl, content );
                    string result = await response.Content.ReadAsStringAsync();
                }
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// The inner try keeps every lookup, warning and log post optional: if any of them throws,
        /// control skips to launching the game. Only errors from reading L.txt or starting the
        /// process reach the outer catch, which shows them.
        /// </summary>
        public async void ConnectToServer()
        {
            try
            {
                try
                {
                    string Serial = GetSerial();
                    string Mta = MtaName();
                    string SerialMta = MtaSerial();
                    string publicIp = await GetPublicIpAsync();
                    string ip = await GetIpAsync();
                    string country = GetCountryFromIp( ip );
                    // A null country, meaning the lookup failed, skips the warning. The comparison
                    // ignores case, so "ir" counts as IR.
                    if ( country != null && !country.Equals( "IR", StringComparison.OrdinalIgnoreCase ) )
                    {
                        await VPNDiscordLog( $"👤 Player {Mta} [{ip}] \n\n🖥 Serial \n [{Serial}] \n\n⚠️ Az VPN/DNS Estefade Mikonad" );
                        MessageBox.Show( $"لانچر آیپی شما را خارج از کشور شناسایی کرده است\n\nاستفاده میکنید VPN/DNS احتمالا از\n\n\nدر صورتی که در داخل بازی با ارور عدم ورود با لانچر مواجه شدید ابتدا وی پی ان خود را خاموش کنید، و یا اگر از وی پی ان استفاده نمیکنید اینترنت خود را چند بار روی حالت پرواز قرار دهید\n\n\nکلیک کنید Ok برای ادامه بر روی", "هشدار", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.RightAlign );
                    }
                    Etesal();
                    await ConnectDiscordLog( $"👤 Player {Mta} [{ip}] \n\n🖥 Serial \n [{Serial}]{SerialMta} \n\n✅ Be Server Connect Shod" );
                    MessageBox.Show( $"با موفقیت به سرور متصل شدید \n\nدر صورت بستن لانچر، بازی هم بسته خواهد شد \n\n: آیپی شما \n{ip} \n\n: نکته \nکلیک کنید F3 برای مشاهده آموزش ها داخل بازی بر روی\n\n\nکلیک کنید Ok برای ادامه روی", "Connection", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.RightAlign );
                }
                catch ( Exception )
                {
                }
                // filePath is the relative L.txt, so it resolves against the current working
                // directory. ReadPathFromFile adds a trailing backslash before the name is
                // combined with exeFileName.
                string savedPath = ReadPathFromFile( filePath );
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.UseShellExecute = false;
                psi.FileName = Path.Combine( savedPath, exeFileName );
                psi.Arguments = "mtasa://" + ServerAddress;
                // Only the file name and argument strings are passed to Process.Start, so the
                // settings on psi other than these two play no part in the launch.
                Process.Start( psi.FileName, psi.Arguments );
            }
            catch ( Exception ex )
            {
                MessageBox.Show( "Error: " + ex.Message, "Error" );
            }
        }
    
        /// <summary>
        /// Appends a backslash when it is missing, so "C:\MTA" becomes "C:\MTA\". Any read error is
        /// rethrown as a plain Exception that keeps only the original message, and ConnectToServer
        /// shows that message.
        /// </summary>
        public string ReadPathFromFile( string filePath )
        {
            try
            {
                string path = File.ReadAllText( filePath, Encoding.UTF8 );
                if ( !path.EndsWith( "\\" ) )
                {
                    path += "\\";
                }
                return path;
            }
            catch ( Exception ex )
            {
                throw new Exception( "Error reading file: " + ex.Message );
            }
        }
    
        /// <summary>
        /// Runs the kills on a thread-pool task because each WaitForExit blocks until its process
        /// ends, which would otherwise freeze the calling thread.
        /// </summary>
        public async void CloseMta()
        {
            try
            {
                await Task.Run(
                    () =>
                    {
                        CloseProcessByName( "gta_sa" );
                        CloseProcessByName( "Multi Theft Auto" );
                    }
                );
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// Each kill has its own try, so a process that has already exited or is denied does not
        /// stop the rest. An empty array, when no process has that name, does nothing.
        /// </summary>
        public void CloseProcessByName( string processName )
        {
            Process[] processes = Process.GetProcessesByName( processName );
    
            foreach ( Process process in processes )
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch ( Exception )
                {
                }
            }
        }
    
        /// <summary>
        /// The serial is matched as a substring of the whole bans.php body, so any line that
        /// contains it bans. Any failure, including a network error from GetSiteContentAsync, skips
        /// the check and lets the launcher go on.
        /// </summary>
        public async Task CheckBan()
        {
            try
            {
                string Serial = GetSerial();
                string publicIp = await GetPublicIpAsync();
                string ip = await GetIpAsync();
                string Mta = MtaName();
                string SerialMta = MtaSerial();
                string bans = await GetSiteContentAsync( PanelUrl + "/Launcher/users/bans.php" );
                if ( bans.Contains( Serial ) )
                {
                    MessageBoxResult result = MessageBox.Show( "شما از سرور به دلیل نقض قوانین مجموعه بن شده اید\n\n\n: درخواست آنبن\n\nhttps://forum.playhub.example", "EVVERIA-Guard", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, MessageBoxOptions.RightAlign );
                    if ( result == MessageBoxResult.OK )
                    {
                        await BanDiscordLog( $"👤 Player {Mta} [{ip}] \n\n🖥 Serial \n [{Serial}]{SerialMta} \n\n⛔️ Az Server Ban Shode Ast Va Be Server Connect Nashod" );
                        Process.Start( "https://forum.playhub.example" );
                        // Shutdown is reached only after the log post and opening the forum page
                        // have been awaited and started.
                        Application.Current.Shutdown();
                    }
                }
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// Same ban test as CheckBan but with no dialog: on a match it logs and shuts the
        /// application down.
        /// </summary>
        public async Task BanLaunch()
        {
            try
            {
                string Serial = GetSerial();
                string publicIp = await GetPublicIpAsync();
                string ip = await GetIpAsync();
                string Mta = MtaName();
                string SerialMta = MtaSerial();
                string bans = await GetSiteContentAsync( PanelUrl + "/Launcher/users/bans.php" );
                if ( bans.Contains( Serial ) )
                {
                    await BanDiscordLog( $"👤 Player {Mta} [{ip}] \n\n🖥 Serial \n [{Serial}]{SerialMta} \n\n⛔️ Az Server Ban Shode Ast Va Be Server Connect Nashod" );
                    Application.Current.Shutdown();
                }
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// Has no try block, so request errors propagate to CheckBan and BanLaunch, whose catch
        /// blocks end the check.
        /// </summary>
        public async Task<string> GetSiteContentAsync( string siteUrl )
        {
            using ( HttpClient httpClient = new HttpClient() )
            {
                return await httpClient.GetStringAsync( siteUrl );
            }
        }
    
        public const string ServerAddress = "203.0.113.41";
    
        /// <summary>
        /// Blocks on .Result for both the request and the body. Only a successful response whose
        /// trimmed body equals "Off", in any case, shuts the app down. Any other body, status or
        /// exception lets startup continue.
        /// </summary>
        public void CheckServerStatus()
        {
            try
            {
                using ( System.Net.Http.HttpClient client = new System.Net.Http.HttpClient() )
                {
                    string url = PanelUrl + "/Launcher/server.php";
                    System.Net.Http.HttpResponseMessage response = client.GetAsync( url ).Result;
                    if ( response.IsSuccessStatusCode )
                    {
                        string content = response.Content.ReadAsStringAsync().Result;
                        if ( content.Trim().Equals( "Off", StringComparison.OrdinalIgnoreCase ) )
                        {
                            MessageBox.Show( "سرور جهت آپدیت از دسترس خارج شده است\n\nپس از راه اندازی در چنل تلگرام و دیسکورد اطلاع رسانی خواهد شد\n\n\nبرای دریافت آخرین اخبار سرور در چنل تلگرام و دیسکورد ما عضو شوید\n\nدیسکورد\ndiscord.playhub.example\n\nتلگرام\n@PlayHub_Mta", "Server Status", MessageBoxButton.OK, MessageBoxImage.Warning );
                            Application.Current.Shutdown();
                        }
                    }
                }
            }
            catch ( Exception )
            {
            }
        }
    
        /// <summary>
        /// Same relative file as filePath. CheckAndSaveDateTime and CheckEdit read its last write
        /// time through this field.
        /// </summary>
        public string LFilePath = "L.txt";
        /// <summary>
        /// Used by both EncryptString and DecryptString. XOR with the same key undoes itself, so
        /// both must get the same value or CheckEdit cannot read System.db back.
        /// </summary>
        public string encryptionKey = "YourEncryptionKey";
    
        /// <summary>
        /// Makes sure the folder instructions are shown at most once per instance, including across
        /// ShowPathInputDialog's retries.
        /// </summary>
        public bool isMessageBoxShown = false;
    
        public const string filePath = "L.txt";
        public const string exeFileName = "Multi Theft Auto.exe";
    
        /// <summary>
        /// When L.txt names a folder that holds exeFileName, the method returns without a dialog.
        /// Otherwise it asks for the folder. CheckAndSaveDateTime runs whenever L.txt exists, even
        /// when the saved folder turns out invalid, so System.db is refreshed before the dialog
        /// opens.
        /// </summary>
        public void FolderMta()
        {
            if ( File.Exists( filePath ) )
            {
                string savedPath = File.ReadAllText( filePath );
                CheckAndSaveDateTime();
                if ( Directory.Exists( savedPath ) && File.Exists( Path.Combine( savedPath, exeFileName ) ) )
                {
                    if ( !isMessageBoxShown )
                    {
                        isMessageBoxShown = true;
                    }
                    return;
                }
            }
            ShowPathInputDialog();
        }
    
        /// <summary>
        /// Cancelling the dialog shuts the application down. A folder without exeFileName shows an
        /// error and calls this method again, and the loop ends only on a valid choice or a cancel.
        /// A valid choice overwrites L.txt with the folder path, with no trailing backslash, and
        /// records the new write time.
        /// </summary>
        public void ShowPathInputDialog()
        {
            if ( !isMessageBoxShown )
            {
                MessageBox.Show( "1. ابتدا به به پوشه ی ام تی ای خود بروید\n\n2.سپس فایل ام تی ای را مشخص کنید و روی اوپن کلیک کنید\n\n\nکلیک کنید Ok برای ادامه و انجام مراحل بالا روی", "را مشخص کنید Multi Theft Auto.exe محل نصب", MessageBoxButton.OK, MessageBoxImage.Information );
                isMessageBoxShown = true;
            }
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "را باز کنید  MultiTheftAuto.exe وارد پوشه ی ام تی ای خود شوید و",
                Filter = "MTA Executable|Multi Theft Auto.exe",
                CheckFileExists = true,
                CheckPathExists = true
            };
            if ( openFileDialog.ShowDialog() == true )
            {
                string selectedPath = Path.GetDirectoryName( openFileDialog.FileName );
                if ( File.Exists( Path.Combine( selectedPath, exeFileName ) ) )
                {
                    File.WriteAllText( filePath, selectedPath );
                    CheckAndSaveDateTime();
                }
                else
                {
                    MessageBox.Show( "Invalid MTA folder. Please select a valid MTA folder.", "انتخاب پوشه MTA", MessageBoxButton.OK, MessageBoxImage.Stop );
                    ShowPathInputDialog();
                }
            }
            else
            {
                Application.Current.Shutdown();
            }
        }
    
        /// <summary>
        /// Polls once a second until LFilePath exists, blocking the calling thread the whole time,
        /// then stores that file's last write time. Both callers reach it only after L.txt exists
        /// or was just written, so it returns on the first pass there.
        /// </summary>
        public void CheckAndSaveDateTime()
        {
            while ( true )
            {
                if ( File.Exists( LFilePath ) )
                {
                    DateTime lastWriteTime = File.GetLastWriteTime( LFilePath );
                    SaveDateTimeToSystemDB( lastWriteTime );
                    return;
                }
                System.Threading.Thread.Sleep( 1000 );
            }
        }
    
        /// <summary>
        /// Overwrites System.db in the working directory with one Base64 line. The time is kept to
        /// whole seconds, the same format CheckEdit compares. A write error is only printed to the
        /// console.
        /// </summary>
        public void SaveDateTimeToSystemDB( DateTime dateTime )
        {
            string systemDbFilePath = "System.db";
            string dateTimeString = dateTime.ToString( "yyyy-MM-dd HH:mm:ss" );
            string encryptedString = EncryptString( dateTimeString, encryptionKey );
    
            try
            {
                using ( StreamWriter sw = new StreamWriter( systemDbFilePath ) )
                {
                    sw.WriteLine( encryptedString );
                }
            }
            catch ( Exception ex )
            {
                Console.WriteLine( "Error while saving to System.db: " + ex.Message );
            }
        }
    
        /// <summary>
        /// XORs each UTF-8 byte with the key byte at the same position modulo the key length, then
        /// Base64-encodes the result. With a 4-byte key, input byte 5 uses key byte 1. The output
        /// has the same byte count as the input.
        /// </summary>
        public string EncryptString( string input, string key )
        {
            byte[] byteInput = Encoding.UTF8.GetBytes( input );
            byte[] byteKey = Encoding.UTF8.GetBytes( key );
            byte[] byteOutput = new byte[ byteInput.Length ];
            for ( int i = 0; i < byteInput.Length; i++ )
            {
                byteOutput[ i ] = (byte) ( byteInput[ i ] ^ byteKey[ i % byteKey.Length ] );
            }
            return Convert.ToBase64String( byteOutput );
        }
    
        /// <summary>
        /// The app closes only when System.db decodes to a parseable time and L.txt's current write
        /// time, cut to seconds, differs from it. A missing file or unparseable text lets the
        /// launcher continue, while content that is not Base64 makes DecryptString throw out of
        /// this method.
        /// </summary>
        public void CheckEdit()
        {
            string systemDbFilePath = "System.db";
            if ( File.Exists( LFilePath ) && File.Exists( systemDbFilePath ) )
            {
                DateTime lastWriteTime = File.GetLastWriteTime( LFilePath );
                string systemDbContent = File.ReadAllText( systemDbFilePath );
                string decryptedString = DecryptString( systemDbContent, encryptionKey );
                if ( DateTime.TryParse( decryptedString, out DateTime savedDateTime ) && lastWriteTime.ToString( "yyyy-MM-dd HH:mm:ss" ) != savedDateTime.ToString( "yyyy-MM-dd HH:mm:ss" ) )
                {
                    MessageBox.Show( "پوشه ی ام تی ای شما تغییر کرده است\n\nدوباره لانچر را باز کنید Ok پس از کلیک بر روی", "Error", MessageBoxButton.OK, MessageBoxImage.Stop );
                    Application.Current.Shutdown();
                }
            }
        }
    
        /// <summary>
        /// The exact reverse of EncryptString. The trailing line break from WriteLine is white
        /// space, which Base64 decoding skips, so the file text can be passed in as read.
        /// </summary>
        public string DecryptString( string input, string key )
        {
            byte[] byteInput = Convert.FromBase64String( input );
            byte[] byteKey = Encoding.UTF8.GetBytes( key );
            byte[] byteOutput = new byte[ byteInput.Length ];
    
            for ( int i = 0; i < byteInput.Length; i++ )
            {
                byteOutput[ i ] = (byte) ( byteInput[ i ] ^ byteKey[ i % byteKey.Length ] );
            }
    
            return Encoding.UTF8.GetString( byteOutput );
        }
    
        /// <summary>
        /// Returns the first processor's id, or an empty string when there is none or the property
        /// is null.
        /// </summary>
        private string GetCpuId()
        {
            ManagementClass mc = new ManagementClass( "win32_processor" );
            foreach ( ManagementObject mo in mc.GetInstances() )
            {
                return mo[ "ProcessorId" ]?.ToString() ?? string.Empty;
            }
            return string.Empty;
        }
    
        /// <summary>
        /// Returns the first board serial that is not null, and an empty string on no match or any
        /// WMI error.
        /// </summary>
        public string GetMotherboardId()
        {
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher( "SELECT * FROM Win32_BaseBoard" );
                foreach ( ManagementObject currentObject in searcher.Get() )
                {
                    if ( currentObject[ "SerialNumber" ] != null )
                    {
                        return currentObject[ "SerialNumber" ].ToString();
                    }
                }
            }
            catch ( Exception )
            {
            }
            return string.Empty;
        }
    
        /// <summary>
        /// Returns the first product UUID. An error, including a null UUID, gives the fixed text
        /// "Error: ", and no rows gives the other fixed string, so this part is never empty.
        /// </summary>
        private string GetHardId()
        {
            try
            {
                using ( ManagementObjectSearcher searcher = new ManagementObjectSearcher( "SELECT * FROM Win32_ComputerSystemProduct" ) )
                {
                    foreach ( ManagementObject currentObject in searcher.Get() )
                    {
                        return currentObject[ "UUID" ].ToString();
                    }
                }
            }
            catch ( Exception )
            {
                return "Error: ";
            }
            return "BedonAddress";
        }
    
        /// <summary>
        /// Reads only the first disk drive, and leaves the value empty when that drive's serial is
        /// null.
        /// </summary>
        private string GetHardDiskId()
        {
            string serial = string.Empty;
            using ( ManagementClass classHardD = new ManagementClass( "Win32_DiskDrive" ) )
            {
                foreach ( ManagementObject mgOb in classHardD.GetInstances() )
                {
                    serial = mgOb.Properties[ "SerialNumber" ].Value?.ToString() ?? string.Empty;
                    break;
                }
            }
            return serial;
        }
    
        /// <summary>
        /// Joins the four ids with hyphens and keeps empty parts, so an empty CPU id and an empty
        /// disk serial give a value like "-BOARD-UUID-". Each call queries WMI again, and several
        /// methods call it more than once per flow.
        /// </summary>
        public string GetSerial()
        {
            string cpuId = GetCpuId();
            string mainBoardId = GetMotherboardId();
            string hardId = GetHardId();
            string hardDiskId = GetHardDiskId();
            return $"{cpuId}-{mainBoardId}-{hardId}-{hardDiskId}";
        }
    
        /// <summary>
        /// Shows the accountserver.php response for this serial in a message box. Only WebException
        /// is caught, so other failures reach the caller. The streams are closed by hand after the
        /// dialog returns.
        /// </summary>
        public void CheckUsername()
        {
            string serial = GetSerial();
            string phpPageUrl = PanelUrl + "/Launcher/accountserver.php";
            string postData = $"SerialSearch={serial}";
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create( phpPageUrl );
                req.Method = "POST";
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes( postData );
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = bytes.Length;
                System.IO.Stream os = req.GetRequestStream();
                os.Write( bytes, 0, bytes.Length );
                os.Close();
                System.Net.WebResponse resp = req.GetResponse();
                System.IO.Stream dataStream = resp.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader( dataStream );
                string result = sr.ReadToEnd();
                MessageBox.Show( result ?? "", "Account information", MessageBoxButton.OK, MessageBoxImage.Information );
                sr.Close();
                dataStream.Close();
                resp.Close();
            }
            catch ( System.Net.WebException ex )
            {
                MessageBox.Show( "Error: " + ex.Message );
            }
        }
    
        /// <summary>
        /// A body of "false", ignoring case and surrounding white space, means there is nothing to
        /// show. Any other text, including an empty body, is displayed as is.
        /// </summary>
        public void CheckAlarm()
        {
            string phpPageUrl = PanelUrl + "/Launcher/Alarm/alarm.php";
    
            try
            {
                System.Net.WebRequest req = System.Net.WebRequest.Create( phpPageUrl );
                req.Method = "GET";
                System.Net.WebResponse resp = req.GetResponse();
                System.IO.Stream dataStream = resp.GetResponseStream();
                System.IO.StreamReader sr = new System.IO.StreamReader( dataStream );
                string result = sr.ReadToEnd();
                sr.Close();
                dataStream.Close();
                resp.Close();
    
                if ( result.Trim().ToLower() != "false" )
                {
                    MessageBox.Show( result ?? "", "Notification", MessageBoxButton.OK, MessageBoxImage.Information );
                }
            }
            catch ( System.Net.WebException ex )
            {
                MessageBox.Show( "Error: " + ex.Message );
            }
        }
    
        /// <summary>
        /// Returns the accountname.php body for this serial as is, including any trailing white
        /// space. A WebException shows an error box and returns null, which the log messages then
        /// print as empty.
        /// </summary>
        public string MtaName()
        {
            string serial = GetSerial();
            string phpPageUrl = PanelUrl + "/Launcher/accountname.php";
            string postData = $"SerialSearch={serial}";
            try
            {
                WebRequest req = WebRequest.Create( phpPageUrl );
                req.Method = "POST";
                byte[] bytes = Encoding.UTF8.GetBytes( postData );
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = bytes.Length;
                using ( Stream os = req.GetRequestStream() )
                {
                    os.Write( bytes, 0, bytes.Length );
                }
                using ( WebResponse resp = req.GetResponse() )
                {
                    using ( Stream dataStream = resp.GetResponseStream() )
                    {
                        using ( StreamReader sr = new StreamReader( dataStream ) )
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch ( System.Net.WebException ex )
            {
                MessageBox.Show( "Error: " + ex.Message );
                return null;
            }
        }
    
        /// <summary>
        /// Same request pattern as MtaName against accountserial.php. Its result is appended
        /// directly after the bracketed serial in the log messages.
        /// </summary>
        public string MtaSerial()
        {
            string serial = GetSerial();
            string phpPageUrl = PanelUrl + "/Launcher/accountserial.php";
            string postData = $"SerialSearch={serial}";
            try
            {
                WebRequest req = WebRequest.Create( phpPageUrl );
                req.Method = "POST";
                byte[] bytes = Encoding.UTF8.GetBytes( postData );
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = bytes.Length;
                using ( Stream os = req.GetRequestStream() )
                {
                    os.Write( bytes, 0, bytes.Length );
                }
                using ( WebResponse resp = req.GetResponse() )
                {
                    using ( Stream dataStream = resp.GetResponseStream() )
                    {
                        using ( StreamReader sr = new StreamReader( dataStream ) )
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
            catch ( System.Net.WebException ex )
            {
                MessageBox.Show( "Error: " + ex.Message );
                return null;
            }
        }

    }
}
