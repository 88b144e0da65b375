/*
 * Records a lock's date and type, the actors tied to it, and its links.
 */
namespace Velnelor.Desktop.Client.ResponseModel
{
    using System;

    public class LockResponse
    {
        public DateTime LockDate { get; set; }
        public string LockType { get; set; }
        public ActorResponse[] Actors { get; set; }
        public LinkResponse[] Links { get; set; }
    }
}
