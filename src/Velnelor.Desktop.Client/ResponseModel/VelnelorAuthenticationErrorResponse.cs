/*
 * Turns a WWW-Authenticate header into an error object that carries the anchor of its error URI,
 * and tells whether that anchor marks a revoked grant.
 */
using System;
using System.Text.RegularExpressions;

namespace Velnelor.Desktop.Client.ResponseModel
{
    public class VelnelorAuthenticationErrorResponse
    {
        public string Error { get; set; }
        public string Error_Description { get; set; }
        public string Error_Uri { get; set; }
        public string ErrorUriType
        {
            get { return Error_Uri; }
        }

        public bool IsRevokedGrant
        {
            get
            {
                return IsErrorUriRevokedGrant(ErrorUriType);
            }
        }

        public static VelnelorAuthenticationErrorResponse Parse(string headerToParse)
        {
            // For Bearer error_uri="errors#RevokedAccessGrant" the group is RevokedAccessGrant.
            // With no match the group is empty, so Error_Uri becomes an empty string rather than
            // null, while Error and Error_Description stay null.
            var anchorSplit = new Regex(".*#(\\S*)\\\"").Match(headerToParse).Groups[1].ToString();
            return new VelnelorAuthenticationErrorResponse() { Error_Uri = anchorSplit };
        }

        public static bool IsErrorUriRevokedGrant(string errorUri)
        {
            if (string.IsNullOrEmpty(errorUri)) return false;
            // The suffix test is case-sensitive, and null or empty input gives false.
            return errorUri.EndsWith("RevokedAccessGrant");
        }
    }
}
