/*
 * Holds an actor's name, email, relation and links, and looks up its self and avatar URIs in those
 * links on each read.
 */
using System;
using System.Linq;


namespace Velnelor.Desktop.Client.ResponseModel
{
    public class ActorResponse
    {
        /// <summary>
        /// The copy gets a new Links array that holds the same LinkResponse objects, and a null
        /// Links makes ToArray throw.
        /// </summary>
        public ActorResponse(ActorResponse actorResponse)
        {
            this.Name = actorResponse.Name;
            this.Email = actorResponse.Email;
            this.Rel = actorResponse.Rel;
            this.Links = actorResponse.Links.ToArray();
        }

        public ActorResponse()
        {
        }

        public string Name { get; set; }

        public string Email { get; set; }

        public LinkResponse[] Links { get; set; }

        public Uri SelfUri => Links.GetLink("self");
        public Uri AvatarLink => Links.GetLink("avatar");

        public string Rel { get; set; }
    }

}
