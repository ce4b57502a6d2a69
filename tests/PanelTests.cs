/*
 * xUnit tests that point Launch.PanelUrl at a local Panel and check which paths and form bodies
 * the launcher sends and how it reads the answers. They cover the version check and updater
 * download, the three Discord log calls, two IP lookups that read an ip field from JSON, and the
 * connection report.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Launch.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// The updater is requested from this path and is expected to be saved as Launcher Auto
        /// Update.exe beside the assembly.
        /// </summary>
        public const string Updater = "/Launcher/update/Launcher Auto Update.exe";

        [Fact]
        public void CheckLauncherVersionDownloadsTheUpdaterForAnotherVersion()
        {
            // Deleting any earlier copy first means only this run can produce the content checked
            // later.
            string file = Path.Combine( Path.GetDirectoryName( typeof( Launch ).Assembly.Location ), "Launcher Auto Update.exe" );
            File.Delete( file );
            using ( Panel panel = new Panel() )
            {
                // Answering 232, unlike the 231 in the next test, is the case where the updater
                // must be fetched.
                panel.Answers[ "/Launcher/update.php" ] = "232";
                panel.Answers[ Updater ] = "updater";
                try
                {
                    new Launch { PanelUrl = panel.Url }.CheckLauncherVersion();

                    Assert.True( panel.WaitFor( Updater ) );
                    string downloaded = null;
                    // The download can finish after CheckLauncherVersion returns, so reads are
                    // retried for about ten seconds; errors from a missing or half-written file
                    // are ignored.
                    for ( int i = 0; i < 100 && downloaded != "updater"; i++ )
                    {
                        Thread.Sleep( 100 );
                        try
                        {
                            downloaded = File.ReadAllText( file );
                        }
                        catch ( Exception )
                        {
                        }
                    }
                    Assert.Equal( "updater", downloaded );
                }
                finally
                {
                    File.Delete( file );
                }
            }
        }

        [Fact]
        public async Task CheckLauncherVersionDownloadsNothingForThisVersion()
        {
            using ( Panel panel = new Panel() )
            {
                panel.Answers[ "/Launcher/update.php" ] = "231";
                panel.Answers[ Updater ] = "updater";
                Launch launch = new Launch { PanelUrl = panel.Url };

                launch.CheckLauncherVersion();

                Assert.True( panel.WaitFor( "/Launcher/update.php" ) );
                // There is no request to wait for in this case, so a fixed one-second pause gives
                // any updater request time to appear before asserting that none was made.
                Thread.Sleep( 1000 );
                Assert.DoesNotContain( Updater, panel.Requests );

                // A non-numeric answer makes GetOnlineLauncherVersion return -1, and the next
                // check must skip the download as well.
                panel.Answers[ "/Launcher/update.php" ] = "no version";
                Assert.Equal( -1, await launch.GetOnlineLauncherVersion() );

                launch.CheckLauncherVersion();
                Thread.Sleep( 1000 );
                Assert.DoesNotContain( Updater, panel.Requests );
            }
        }

        [Fact]
        public async Task DiscordLogsPostTheMessageToDisPhp()
        {
            using ( Panel panel = new Panel() )
            {
                Launch launch = new Launch { PanelUrl = panel.Url };
                panel.Answers[ "/Launcher/Dis.php" ] = "sent";
                // All three log methods share one signature and one endpoint, so the same checks
                // run over each.
                foreach ( Func<string, Task<string>> log in new Func<string, Task<string>>[] { launch.BanDiscordLog, launch.ConnectDiscordLog, launch.VPNDiscordLog } )
                {
                    panel.Status = 200;
                    Assert.Equal( "sent", await log( "hello" ) );
                    // Each posts the text as the message form field, followed by the fixed Oboor
                    // field shown in the expected body.
                    Assert.Contains( "/Launcher/Dis.php message=hello&Oboor=2024", panel.Requests );

                    panel.Status = 500;
                    // A 500 status makes each method return a string beginning with "Error: "
                    // instead of throwing.
                    Assert.StartsWith( "Error: ", await log( "hello" ) );
                }
            }
        }

        [Fact]
        public async Task IpLookupsReadTheIpOfThePanelsJson()
        {
            using ( Panel panel = new Panel() )
            {
                Launch launch = new Launch { PanelUrl = panel.Url };
                panel.Answers[ "/Launcher/users/user.php" ] = "{\"ip\":\"198.51.100.7\"}";
                panel.Answers[ "/Launcher/users/user2.php" ] = "{\"ip\":\"198.51.100.8\"}";

                // GetIpAsync reads user.php and GetPublicIpAsync reads user2.php, and each returns
                // that answer's ip field.
                Assert.Equal( "198.51.100.7", await launch.GetIpAsync() );
                Assert.Equal( "198.51.100.8", await launch.GetPublicIpAsync() );

                panel.Answers[ "/Launcher/users/user.php" ] = "no json";
                // An answer that is not JSON makes GetIpAsync return null.
                Assert.Null( await launch.GetIpAsync() );
            }
        }

        [Fact]
        public async Task SendDataToDatabasePostsTheConnectionReport()
        {
            using ( Panel panel = new Panel() )
            {
                panel.Answers[ "/Launcher/connect.php" ] = "ok";

                await new Launch { PanelUrl = panel.Url }.SendDataToDatabase( "SERIAL", "198.51.100.7", "198.51.100.8", "IR" );

                // The arguments map, in order, to the form fields SerialcKarbar, ShEnAsEkArBaR,
                // ShEnAsEkArBaR2 and country.
                Assert.Contains( "/Launcher/connect.php SerialcKarbar=SERIAL&ShEnAsEkArBaR=198.51.100.7&ShEnAsEkArBaR2=198.51.100.8&country=IR", panel.Requests );
            }
        }
    }
}
