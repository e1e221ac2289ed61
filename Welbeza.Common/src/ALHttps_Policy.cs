/*
 * Accepts an HTTPS server certificate only when the certificate problem code passed in is zero.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace Welbeza
{
	public class ALHttps_Policy : ICertificatePolicy
	{
		public bool CheckValidationResult ( ServicePoint srvPoint , X509Certificate certificate ,WebRequest request, int certificateProblem )
			{
				return certificateProblem == 0;
			}
	}
}
