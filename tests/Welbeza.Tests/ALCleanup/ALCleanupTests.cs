/*
 * Each run builds its own folder tree, writes a config file and an ALCleanUp.xml into it, runs
 * ALCleanup.exe twice in a separate AppDomain, and then checks which files and subfolders are
 * left. The only state shared across these steps is m_Folder, which is removed in Dispose.
 */
using System;
using System.IO;
using Xunit;

namespace Welbeza.Tests
{
    /// <summary>
    /// 015 ALCleanup.exe run (its Main, in a domain of its own) on a temp folder named by an ALCleanUp.xml under the
    /// SHAREDDRIVEROOT its config file gives. Run with MONO_IOMAP=all: the paths use '\'.
    /// </summary>
    // ALCleanup asks SASMOMDirectory whether a folder may go, which asks ALInfrastructureWS for the mount points on this machine
    [Collection("ALServices")]
    public class ALCleanupTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID name for each instance, so tests never see each other's files.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "cln" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(m_Folder, true);
        }

        private string MakeFile(string RelativePath, int DaysOld)
        {
            string strPath = Path.Combine(m_Folder, RelativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.WriteAllText(strPath, RelativePath);
            // A file's age is carried only by its last-access time. Against DeleteOlderThan='7', a
            // file at 0 days counts as new and one at 30 days as old.
            File.SetLastAccessTime(strPath, DateTime.Now.AddDays(-DaysOld));
            return strPath;
        }

        private void RunALCleanup()
        {
            string strBin = Path.GetDirectoryName(new Uri(typeof(ALCleanupTests).Assembly.CodeBase).LocalPath);
            AppDomainSetup objSetup = new AppDomainSetup();
            objSetup.ApplicationBase = strBin;
            // Points the domain's configuration at the file the test writes, so SHAREDDRIVEROOT
            // resolves to m_Folder.
            objSetup.ConfigurationFile = Path.Combine(m_Folder, "ALCleanup.exe.config");
            AppDomain objDomain = AppDomain.CreateDomain("ALCleanup", null, objSetup);
            try
            {
                objDomain.ExecuteAssembly(Path.Combine(strBin, "ALCleanup.exe"), new string[0]);
            }
            finally
            {
                // Unloading in finally frees the domain even when Main throws.
                AppDomain.Unload(objDomain);
            }
        }

        [Fact]
        public void TwoRunsDeleteOnlyTheOldMatchingFilesOutsideTheAvoidListAndTheFoldersTheyLeaveEmpty()
        {
            string strTemp = Path.Combine(m_Folder, "temp");
            string strNew = MakeFile("temp/new.tmp", 0);
            string strOther = MakeFile("temp/old.log", 30);
            string strAvoided = MakeFile("temp/keep/old.tmp", 30);
            MakeFile("temp/old.tmp", 30);
            MakeFile("temp/sub/deeper/old.tmp", 30);
            File.WriteAllText(Path.Combine(m_Folder, "ALCleanup.exe.config"), "<configuration><appSettings><add key='SHAREDDRIVEROOT' value='" + m_Folder + "'/></appSettings></configuration>");
            Directory.CreateDirectory(Path.Combine(m_Folder, "Configuration", "XML"));
            File.WriteAllText(Path.Combine(m_Folder, "Configuration", "XML", "ALCleanUp.xml"), "<ALCleanUp><WelbeZaFolders><TempFolder Location='" + strTemp +
                "' DeleteOlderThan='7' FileExtList='*.tmp' Comments='test'><AVIODFOLDERLIST><AVOIDFOLDER>" + Path.Combine(strTemp, "keep") +
                "</AVOIDFOLDER></AVIODFOLDERLIST></TempFolder></WelbeZaFolders></ALCleanUp>");

            RunALCleanup();
            // The expected state is asserted only after both runs; nothing is checked in between.
            RunALCleanup();

            string[] strLeft = Directory.GetFiles(strTemp, "*", SearchOption.AllDirectories);
            // The sort is ordinal, so the order is keep/old.tmp, new.tmp, old.log, since 'k' < 'n'
            // < 'o' after the shared temp prefix.
            Array.Sort(strLeft, StringComparer.Ordinal);
            // Three files survive. new.tmp is younger than 7 days, old.log does not match *.tmp,
            // and keep/old.tmp lies in the avoided folder. Both other old .tmp files are gone.
            Assert.Equal(new string[] { strAvoided, strNew, strOther }, strLeft);
            // Only keep remains, so sub and sub/deeper must have been removed once emptied.
            Assert.Equal(new string[] { Path.Combine(strTemp, "keep") }, Directory.GetDirectories(strTemp));
        }
    }
}
