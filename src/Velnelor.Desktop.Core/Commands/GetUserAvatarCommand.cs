/*
 * Command carrying a user link and an avatar link; the constructor takes the user link first, and
 * both remain publicly settable.
 */
using System;
using Velnelor.Desktop.Core.CommandProcessor;

namespace Velnelor.Desktop.Core.Commands;

public class GetUserAvatarCommand : Command
{
    public GetUserAvatarCommand(Uri userLink, Uri avatarLink)
    {
        UserLink = userLink;
        AvatarLink = avatarLink;
    }

    public Uri AvatarLink { get; set; }
    public Uri UserLink { get; set; }
}
