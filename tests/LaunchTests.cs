/*
 * xUnit tests for Launch's file and process handling. Parallel runs are disabled because one test
 * changes the process-wide current directory and another expects CloseMta to end a process named
 * gta_sa.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace Launch.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void FolderMtaRecordsLTxtTimeInSystemDb()
        {
            string previous = Directory.GetCurrentDirectory();
            // A random folder under the temp directory keeps this test's L.txt and System.db apart
            // from other runs.
            string work = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
            string mta = Path.Combine( work, "MTA San Andreas" );
            Directory.CreateDirectory( mta );
            File.WriteAllText( Path.Combine( mta, "Multi Theft Auto.exe" ), "" );
            try
            {
                Directory.SetCurrentDirectory( work );
                // L.txt is resolved against the current directory set just above, and it holds the
                // folder that contains the empty fake Multi Theft Auto.exe.
                File.WriteAllText( "L.txt", mta );
                Launch launch = new Launch();

                launch.FolderMta();

                // System.db is read back through the instance's own DecryptString and
                // encryptionKey, so the test checks the stored value without depending on the
                // cipher.
                string saved = launch.DecryptString( File.ReadAllText( "System.db" ), launch.encryptionKey );
                // The expected text is L.txt's last write time, formatted in 24-hour form to whole
                // seconds.
                Assert.Equal( File.GetLastWriteTime( "L.txt" ).ToString( "yyyy-MM-dd HH:mm:ss" ), saved );
            }
            finally
            {
                Directory.SetCurrentDirectory( previous );
                Directory.Delete( work, true );
            }
        }

        [Fact]
        public void CloseMtaEndsGtaSa()
        {
            string work = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
            Directory.CreateDirectory( work );
            string game = Path.Combine( work, "gta_sa" );
            // Copying /bin/sleep under the name gta_sa gives a running process with that name, so
            // this test needs a system that has /bin/sleep.
            File.Copy( "/bin/sleep", game );
            Process process = Process.Start( new ProcessStartInfo( game, "60" ) { UseShellExecute = false } );
            try
            {
                new Launch().CloseMta();

                // The sleep would last 60 seconds, so an exit within 10 seconds shows that
                // CloseMta ended it.
                Assert.True( process.WaitForExit( 10000 ) );
            }
            finally
            {
                // If the assertion fails, the leftover process is killed here so the temp folder
                // can be deleted.
                if ( !process.HasExited )
                {
                    process.Kill();
                }
                Directory.Delete( work, true );
            }
        }

        [Fact]
        public void ReadPathFromFileEndsWithBackslashOrFails()
        {
            string file = Path.GetTempFileName();
            Launch launch = new Launch();
            try
            {
                File.WriteAllText( file, "C:\\Games\\MTA San Andreas" );
                // A path without a trailing backslash comes back with one appended.
                Assert.Equal( "C:\\Games\\MTA San Andreas\\", launch.ReadPathFromFile( file ) );
            }
            finally
            {
                File.Delete( file );
            }

            // Once the file is deleted, the same call must throw a plain Exception whose message
            // starts with the prefix checked next.
            Exception ex = Assert.Throws<Exception>( () => launch.ReadPathFromFile( file ) );
            Assert.StartsWith( "Error reading file: ", ex.Message );
        }
    }
}
