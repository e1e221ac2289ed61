using System;
using System.Xml;
using Xunit;

namespace Welbeza.Tests
{
    public class ALErrorCommonTests
    {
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
    }
}
