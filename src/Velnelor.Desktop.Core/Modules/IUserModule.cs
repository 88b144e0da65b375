/*
 * Returns an entry Uri and resolves a User from its Uri.
 */
using System;
using Velnelor.Desktop.Common.Model;

namespace Velnelor.Desktop.Core.Modules
{
    public interface IUserModule
    {
        Uri GetEntry();
        User GetUser(Uri userUri);
    }
}
