namespace Welbeza.WebServices
{
    /// <summary>
    /// The XML namespace of every Welbeza web service. The client proxies here and the services of
    /// the ALServices web application both use it, so their SOAP messages match.
    /// </summary>
    public static class WebServiceNamespace
    {
        public const string Value = "http://welbeza.com/webservices/";
    }
}
