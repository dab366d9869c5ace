/*
 * Defines an ICertificatePolicy that accepts a server certificate only when the framework reports
 * no problem, along with an enum that names certificate error codes.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net;

namespace CYVETO.Sys
{
    public class CYVETOCertificatePolicy : System.Net.ICertificatePolicy
    {
        /// <summary>
        /// These are names for codes that CheckValidationResult can receive, but the method shown
        /// compares only against zero and never uses them.
        /// </summary>
        public enum CertificateProblem : long
        {
            CertEXPIRED = 0x800B0101L,//2148204801
            CertVALIDITYPERIODNESTING = 0x800B0102L,//2148204802
            CertROLE = 0x800B0103L,//2148204803
            CertPATHLENCONST = 0x800B0104L,//2148204804
            CertCRITICAL = 0x800B0105L,//2148204805
            CertPURPOSE = 0x800B0106L,//2148204806
            CertISSUERCHAINING = 0x800B0107L,//2148204807
            CertMALFORMED = 0x800B0108L,//2148204808
            CertUNTRUSTEDROOT = 0x800B0109L,//2148204809
            CertCHAINING = 0x800B010AL,//2148204810
            CertREVOKED = 0x800B010CL,//2148204812
            CertUNTRUSTEDTESTROOT = 0x800B010DL,//2148204813
            CertREVOCATION_FAILURE = 0x800B010EL,//2148204814
            CertCN_NO_MATCH = 0x800B010FL,//2148204815
            CertWRONG_USAGE = 0x800B0110L,//2148204816
            CertUNTRUSTEDCA = 0x800B0112L,//2148204818
        }

        public Boolean CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            // Any nonzero problem code, listed here or not, returns false, so the request is
            // refused.
            return certificateProblem == 0;
        }
    }
}
