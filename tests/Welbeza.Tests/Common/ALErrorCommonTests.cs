using System;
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
            XmlDocument objTenantDoc = new XmlDocument();
            // The connection string in the tenant XML is stored encrypted, so it is decrypted
            // before use.
            objTenantDoc.Load(ALCommon.GetTenantXMLPath(EngineData.Tenant));
            using (NpgsqlConnection objConnection = new NpgsqlConnection(ALCommon.Decrypt(objTenantDoc.SelectSingleNode("CONFIGURATION/DATABASE/CONNECTIONSTRING").InnerText)))
            using (NpgsqlCommand objCommand = new NpgsqlCommand("SELECT errorcode, methodname, logdatetime FROM exceptionlog WHERE message = @message", objConnection))
            {
                objConnection.Open();
                objCommand.Parameters.AddWithValue("@message", Message);
                using (NpgsqlDataReader objReader = objCommand.ExecuteReader())
                {
                    // The message given is unique to one test run, so exactly one row is expected
                    // and Read must find it.
                    Assert.True(objReader.Read());
                    return new object[] { objReader[0], objReader[1], objReader[2] };
                }
            }
        }

        [Fact]
        public void AnExceptionInTheInnerErrorTypesTheEntryAsException()
        {
            // The inner error carries an exception, and its type is EXCEPTION.
            string strInner = new ALError(ErrorCodes.PROCESS_NOT_FOUND, "lookup failed", ErrorObjectType.PROCESS, "PROCESS",
                ErrorType.EXCEPTION, new InvalidOperationException("db down"), null).Serialize();
            ALErrorCommon objError = new ALErrorCommon();

            Assert.True(objError.AppendError("PM_GETPROCESS", "Welbeza.ProcessManager", "GetProcess", null, strInner));

            XmlDocument objDoc = new XmlDocument();
            objDoc.LoadXml(objError.ErrorCollectionXML);
            // The appended entry takes its ERRORTYPE from the inner error.
            Assert.Equal("EXCEPTION", objDoc.SelectSingleNode("/*/ERROR/ERRORTYPE").InnerText);
        }

        [Fact]
        public void LogErrorWritesTheErrorsFieldsIntoTheTenantsExceptionLog()
        {
            // The GUID makes the message unique, so ExceptionLogRow cannot find a row left by an
            // earlier run.
            string strMessage = "lookup failed " + Guid.NewGuid().ToString("N");
            string strError = new ALError(ErrorCodes.PROCESS_NOT_FOUND, strMessage, ErrorObjectType.PROCESS, "PROCESS", ErrorType.ERROR, null, null).Serialize();
            // The object manager makes the tenant's tables, EXCEPTIONLOG among them, on its first call
            EngineData.Find("USER", "LOGINNAME", "Admin");

            Assert.True(new ALErrorCommon().LogError(EngineData.Tenant, strError));

            object[] objRow = ExceptionLogRow(strMessage);
            Assert.Equal("PROCESS_NOT_FOUND", objRow[0]);
            // The method name recorded is the caller's, so it holds this test's name.
            Assert.Contains("LogErrorWritesTheErrorsFieldsIntoTheTenantsExceptionLog", (string)objRow[1]);
            // The log time must lie within five minutes of now.
            Assert.True(Math.Abs((DateTime.Now - (DateTime)objRow[2]).TotalMinutes) < 5);
        }
    }
}
