/*
 * Gets credentials either by exchanging an authentication code or by presenting a refresh token.
 */
using Velnelor.Desktop.Client.Exceptions;
using Velnelor.Desktop.Common.Abstractions;

namespace Velnelor.Desktop.Client
{
    public interface IVelnelorApiTokenFacade
    {
        Credentials GetCredentials(string authenticationCode);
        Credentials Refresh(string refreshToken); 
    }
}
