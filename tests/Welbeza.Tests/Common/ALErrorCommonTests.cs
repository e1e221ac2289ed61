using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using Npgsql;
using Welbeza.Tests.Engines;
using Xunit;

namespace Welbeza.Tests
{
    public class ALErrorCommonTests
    {
        /// <summary>
        /// The sample tenant's EXCEPTIONLOG row whose message is Message: its error code, method name and log time.
        /// </summary>
        internal static object[] ExceptionLogRow(string Message)
        {
            using (NpgsqlConnection objConnection = TenantConnection())
            using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT errorcode, methodname, logdatetime FROM exceptionlog WHERE message = @message", objConnection))
            {
                objCommand.Parameters.AddWithValue("@message", Message);
                using (NpgsqlDataReader objReader = objCommand.ExecuteReader())
                {
                    Assert.True(objReader.Read());
                    return new object[] { objReader[0], objReader[1], objReader[2] };
                }
            }
        }

        /// <summary>
        /// An open connection to the sample tenant's database.
        /// </summary>
        private static NpgsqlConnection TenantConnection()
        {
            NpgsqlConnection objConnection = new NpgsqlConnection(ALCommon.Decrypt(TenantSetting("CONFIGURATION/DATABASE/CONNECTIONSTRING")));
            objConnection.Open();
            return objConnection;
        }

        private static string TenantSetting(string Path)
        {
            XmlDocument objTenantDoc = new XmlDocument();
            objTenantDoc.Load(ALCommon.GetTenantXMLPath(EngineData.Tenant));
            return objTenantDoc.SelectSingleNode(Path).InnerText;
        }

        private static object Scalar(string Sql)
        {
            using (NpgsqlConnection objConnection = TenantConnection())
            using (NpgsqlCommand objCommand = new NpgsqlCommand(Sql, objConnection))
            {
                return objCommand.ExecuteScalar();
            }
        }

        private const string RefusedPrefix = "ALErrorCommonTests refused ";

        /// <summary>
        /// Runs Body while the sample tenant's EXCEPTIONLOG refuses the rows whose message starts with RefusedPrefix (a
        /// check constraint the test adds and then drops), so that LogError's insert fails as it does when the table is
        /// missing. Other rows are stored as before.
        /// </summary>
        private static void WhileTheExceptionLogRefusesTheTestsRows(Action Body)
        {
            // The object manager makes the tenant's tables, EXCEPTIONLOG among them, on its first call
            EngineData.Find("USER", "LOGINNAME", "Admin");
            // The constraint waits at most 10 s for the table, so a busy table fails the test instead of hanging it
            const string strDrop = "SET lock_timeout = '10s'; ALTER TABLE exceptionlog DROP CONSTRAINT IF EXISTS alerrorcommontests_refused";
            Scalar(strDrop + "; ALTER TABLE exceptionlog ADD CONSTRAINT alerrorcommontests_refused CHECK (message IS NULL OR message NOT LIKE '" +
                RefusedPrefix + "%') NOT VALID");
            try
            {
                Body();
            }
            finally
            {
                Scalar(strDrop);
            }
        }

        /// <summary>
        /// Runs Body with the thread's culture set to Culture, then puts the culture back.
        /// </summary>
        private static void InCulture(string Culture, Action Body)
        {
            CultureInfo objCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(Culture);
            try
            {
                Body();
            }
            finally
            {
                CultureInfo.CurrentCulture = objCulture;
            }
        }

        [Fact]
        public void AnErrorsLogTimeIsReadWhateverTheCultureTakesFirst()
        {
            string strTime = "<LOGDATETIME><DAY>13</DAY><MONTH>3</MONTH><YEAR>2024</YEAR><HOUR>14</HOUR><MINUTE>7</MINUTE><SECOND>9</SECOND>";
            string strMessage = "dated " + Guid.NewGuid().ToString("N");
            EngineData.Find("USER", "LOGINNAME", "Admin");

            // The error's reader under a month-first culture, the log's writer under a day-first one
            InCulture("en-US", () => Assert.Equal(new DateTime(2024, 3, 13, 14, 7, 9), new ALErrorCommon("<ERRORCOLLECTION><ERROR><ERRORCODE>E1</ERRORCODE>" +
                strTime + "</LOGDATETIME></ERROR></ERRORCOLLECTION>", "<MESSAGES><PROCESS><ERRORNODE ERRORCODE=\"E1\"/></PROCESS></MESSAGES>", "Process").LogDateTime));
            InCulture("en-GB", () => Assert.True(new ALErrorCommon().LogError(EngineData.Tenant, strTime + "<MESSAGE>" + strMessage + "</MESSAGE></LOGDATETIME>")));

            Assert.Equal(new DateTime(2024, 3, 13, 14, 7, 9), ExceptionLogRow(strMessage)[2]);
        }

        [Fact]
        public void AnErrorTheDatabaseRefusesIsWrittenToTheTenantsDayFile()
        {
            // The day file takes an error whose root is LOGDATETIME; 29 February 1904 is a day no other test logs on
            string strDayFile = TenantSetting("CONFIGURATION/FILESYSTEM/MOUNTPOINT") + "/" + EngineData.Tenant + "/2_29_1904.xml";
            string strFirst = RefusedPrefix + Guid.NewGuid().ToString("N");
            string strSecond = RefusedPrefix + Guid.NewGuid().ToString("N");
            ALErrorCommon objError = new ALErrorCommon();
            File.Delete(strDayFile);
            try
            {
                WhileTheExceptionLogRefusesTheTestsRows(() =>
                {
                    foreach (string strMessage in new string[] { strFirst, strSecond })
                    {
                        Assert.True(objError.LogError(EngineData.Tenant, "<LOGDATETIME><DAY>29</DAY><MONTH>2</MONTH><YEAR>1904</YEAR>" +
                            "<HOUR>10</HOUR><MINUTE>5</MINUTE><SECOND>0</SECOND><MESSAGE>" + strMessage + "</MESSAGE></LOGDATETIME>"));
                        // The refused insert's connection is closed, not left open in its failed transaction
                        Assert.True(objError.ConnectionObj == null || objError.ConnectionObj.State == ConnectionState.Closed);
                    }
                });

                Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT count(*) FROM exceptionlog WHERE message LIKE '" + RefusedPrefix + "%'")));
                // The day's first error starts the file's ERRORCOLLECTION, the next is added to it
                XmlDocument objDayDoc = new XmlDocument();
                objDayDoc.Load(strDayFile);
                XmlNodeList objEntries = objDayDoc.SelectNodes("/ERRORCOLLECTION/LOGDATETIME/MESSAGE");
                Assert.Equal(2, objEntries.Count);
                Assert.Equal(strFirst, objEntries[0].InnerText);
                Assert.Equal(strSecond, objEntries[1].InnerText);
            }
            finally
            {
                File.Delete(strDayFile);
            }
        }

        [Fact]
        public void LogErrorClosesItsConnectionOnceTheErrorIsStored()
        {
            string strMessage = "stored " + Guid.NewGuid().ToString("N");
            string strError = new ALError(ErrorCodes.PROCESS_NOT_FOUND, strMessage, ErrorObjectType.PROCESS, "PROCESS", ErrorType.ERROR, null, null).Serialize();
            EngineData.Find("USER", "LOGINNAME", "Admin");
            ALErrorCommon objError = new ALErrorCommon();

            Assert.True(objError.LogError(EngineData.Tenant, strError));

            Assert.Equal("PROCESS_NOT_FOUND", ExceptionLogRow(strMessage)[0]);
            Assert.True(objError.ConnectionObj == null || objError.ConnectionObj.State == ConnectionState.Closed);
        }

        [Fact]
        public void AnExceptionInTheInnerErrorTypesTheEntryAsException()
        {
            string strInner = new ALError(ErrorCodes.PROCESS_NOT_FOUND, "lookup failed", ErrorObjectType.PROCESS, "PROCESS",
                ErrorType.EXCEPTION, new InvalidOperationException("db down"), null).Serialize();
            ALErrorCommon objError = new ALErrorCommon();

            Assert.True(objError.AppendError("PM_GETPROCESS", "Welbeza.ProcessManager", "GetProcess", null, strInner));

            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(objError.ErrorCollectionXML);
            Assert.Equal("EXCEPTION", objDoc.SelectSingleNode("/*/ERROR/ERRORTYPE").InnerText);
        }

        [Fact]
        public void LogErrorWritesTheErrorsFieldsIntoTheTenantsExceptionLog()
        {
            string strMessage = "lookup failed " + Guid.NewGuid().ToString("N");
            string strError = new ALError(ErrorCodes.PROCESS_NOT_FOUND, strMessage, ErrorObjectType.PROCESS, "PROCESS", ErrorType.ERROR, null, null).Serialize();
            // The object manager makes the tenant's tables, EXCEPTIONLOG among them, on its first call
            EngineData.Find("USER", "LOGINNAME", "Admin");

            Assert.True(new ALErrorCommon().LogError(EngineData.Tenant, strError));

            object[] objRow = ExceptionLogRow(strMessage);
            Assert.Equal("PROCESS_NOT_FOUND", objRow[0]);
            Assert.Contains("LogErrorWritesTheErrorsFieldsIntoTheTenantsExceptionLog", (string)objRow[1]);
            Assert.True(Math.Abs((DateTime.Now - (DateTime)objRow[2]).TotalMinutes) < 5);
        }
    }
}
